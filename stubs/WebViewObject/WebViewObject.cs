// Stand-in for the unity-webview plugin's WebViewObject: no browser. Init marks the view initialized;
// LoadURL records the URL and raises the started and loaded callbacks on the next frame; scripts given to
// EvaluateJS are recorded, not run.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> onStarted, onLoaded;
    bool initialized;

    public string Url { get; private set; }
    public bool Visibility { get; private set; }
    public int MarginLeft { get; private set; }
    public int MarginTop { get; private set; }
    public int MarginRight { get; private set; }
    public int MarginBottom { get; private set; }
    public int TextZoom { get; private set; } = 100;
    public List<string> EvaluatedScripts { get; } = new List<string>();

    public void Init(Action<string> cb = null, Action<string> err = null, Action<string> httpErr = null, Action<string> ld = null,
        Action<string> started = null, Action<string> hooked = null, Action<string> cookies = null,
        int androidForceDarkMode = 0, bool enableWKWebView = true)
    {
        onStarted = started;
        onLoaded = ld;
        initialized = true;
    }

    public bool IsInitialized() => initialized;

    public void SetMargins(int left, int top, int right, int bottom)
    {
        MarginLeft = left; MarginTop = top; MarginRight = right; MarginBottom = bottom;
    }

    public void SetTextZoom(int textZoom) { TextZoom = textZoom; }
    public void SetVisibility(bool v) { Visibility = v; }

    public void LoadURL(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        Url = url;
        EngineHost.Post(() =>
        {
            if (this == null || Url != url) return;
            onStarted?.Invoke(url);
            onLoaded?.Invoke(url);
        });
    }

    public void EvaluateJS(string js) { EvaluatedScripts.Add(js); }
}
