/*
 * Shows a support page either by handing Url to the system browser or, through the StartPage
 * coroutine, inside an embedded web view sized to fit rectTransform. StartPage creates the view,
 * waits for it to initialize and sets its margins from the rect's screen corners. It then loads
 * Url directly when it starts with http. Otherwise it copies the page and its side files from
 * streaming assets into the temporary cache and loads the cached HTML.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SupportPanel : MonoBehaviour
{
    public string Url;
    public Text status;
    /// <summary>
    /// Created by StartPage; the loaded callback uses it to run script in the page.
    /// </summary>
    WebViewObject webViewObject;
    [Space(30)]
    public RectTransform rectTransform;
    public Button supportButton;

    void supportButtonClick()
    {
        Application.OpenURL(Url);
    }
    
    void OnDisable()
    {
    }

    IEnumerator StartPage()
    {
        webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();

        // Every callback only logs its message. The loaded callback also runs script that calls
        // back into Unity with the browser user agent, which then reaches the cb logger.
        webViewObject.Init(

            cb: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallFromJS[{0}]", msg));

            },
            err: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallOnError[{0}]", msg));
            },
            httpErr: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallOnHttpError[{0}]", msg));
            },

            started: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallOnStarted[{0}]", msg));
            },
            hooked: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallOnHooked[{0}]", msg));
            },
            cookies: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallOnCookies[{0}]", msg));
            },

            ld: (msg) =>
            {

                SelvoroLog.Log(string.Format("CallOnLoaded[{0}]", msg));
                string js = @"";
                webViewObject.EvaluateJS(js + @"Unity.call('ua=' + navigator.userAgent)");
            },

            enableWKWebView: true, androidForceDarkMode: 0);

        // Margins and loading must wait until the view reports that it is initialized, so the loop
        // yields one frame at a time.
        while (!webViewObject.IsInitialized())
            yield return null;

        // corners[0] is the bottom-left and corners[2] the top-right world corner. Converted to
        // screen pixels, they give the distance to each screen edge. For example, a 1080x1920
        // screen with corners at (40, 200) and (1040, 1700) gives L 40, B 200, R 40, T 220.
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        var bottomLeft = (Vector2)Camera.main.WorldToScreenPoint(corners[0]);
        var topRight = (Vector2)Camera.main.WorldToScreenPoint(corners[2]);
        var w = Screen.width;
        var h = Screen.height;
        var left = (int)(bottomLeft.x);
        var right = (int)(w - topRight.x);
        var bottom = (int)(bottomLeft.y);
        var top = (int)(h - topRight.y);

        SelvoroLog.Log("  L:" + left.ToString() + "  B:" + bottom.ToString() + "  R:" + right.ToString() + "  T:" + top.ToString());
        webViewObject.SetMargins(left,top,right,bottom);
        webViewObject.SetTextZoom(100);  // android only. cf. https://developer.android.com/reference/android/webkit/WebSettings#setTextZoom(int)
        webViewObject.SetVisibility(true);
        if (Url.StartsWith("http"))
        {
            // Only spaces are escaped, as %20; other characters are passed through as they are.
            webViewObject.LoadURL(Url.Replace(" ", "%20") );
        }
        else
        {
            var exts = new string[] { ".jpg", ".js", ".html" }; // should be the same as in the htmlSource
            foreach (var ext in exts)
            {
                // Derives each file name from the page name: help.html gives help.jpg, help.js and
                // help.html. Because .html comes last, the page is loaded only after the other
                // files are copied.
                var url = Url.Replace(".html", ext);
                var src = Path.Combine(Application.streamingAssetsPath, url);
                var dst = Path.Combine(Application.temporaryCachePath, url);
                byte[] result = null;
                // A streaming-assets path that carries a scheme, as on Android, can't be read with
                // File, so it is fetched with UnityWebRequest instead.
                if (src.Contains("://"))
                { // for Android
                    var unityWebRequest = UnityWebRequest.Get(src);
                    yield return unityWebRequest.SendWebRequest();
                    result = unityWebRequest.downloadHandler.data;
                }
                else
                {
                    result = File.ReadAllBytes(src);
                }
                // Overwrites any copy already in the cache.
                File.WriteAllBytes(dst, result);
                if (ext == ".html")
                {
                    webViewObject.LoadURL("file://" + dst.Replace(" ", "%20"));
                    break;
                }
            }
        }
    }
}
