using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Saves a PNG of the current screen on a key press or a three-finger touch.
/// </summary>
public class ScreenshotHandler : MonoBehaviour
{
    [Header("Screenshot Settings")]
    [Tooltip("نام پوشه برای ذخیره")]
    public string folderName = "SelvoroScreenshots";

    [Tooltip("کلید میانبر")]
    public KeyCode screenshotKey = KeyCode.F12;

    [Tooltip("ضریب بزرگی تصویر")]
    [Range(1, 4)]
    public int superSize = 1;

    
    // کش کردن مسیر نهایی برای افزایش سرعت
    private string cachedSaveDirectory;
    /// <summary>
    /// Blocks a second capture while one is still waiting for the end of the frame.
    /// </summary>
    private bool isCapturing = false;

    void Awake()
    {
        // مسیر را یک بار در بدو تولد کش می‌کنیم
        cachedSaveDirectory = GetSaveDirectory(folderName);
        
        RequestStoragePermission();
    }

    void RequestStoragePermission()
    {
    }

   private string GetSaveDirectory(string folder)
{
    // روی ویندوز ریشه درایو C:\ و در سایر پلتفرم‌ها مسیر داده‌های ماندگار، به همراه نام فولدر
    if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        return Path.Combine("C:\\", folder);
    return Path.Combine(Application.persistentDataPath, folder);
}
    
    private static string GetSaveDirectoryStatic(string folder)
    {
        return Path.Combine("C:\\", folder);
    }

    void Update()
    {
        // بهینه‌سازی: جلوگیری از عکس گرفتن چند باره همزمان
        if (isCapturing) return;
        
        bool keyDown = Input.GetKeyDown(screenshotKey);
      
        // اگر کلید فشرده نشده، چک کنیم که آیا تاچ سه انگشتی فعال است یا خیر همیشه از تاچ شماره یک برسی میشود همزمان شدن تاچ هارا 
        if (!keyDown && Input.touchCount == 3)
        {
            // چک کردن فقط تاچ شماره صفر
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began) 
            {
                keyDown = true;
            }
        }
        
        // اگر کلید فشرده شده باشد
        if (keyDown)
        {
            StartCoroutine(TakeGameScreenshotCoroutine());
        }
    }

    public void TakeGameScreenshot()
    {
        if (!isCapturing)
            StartCoroutine(TakeGameScreenshotCoroutine());
    }

    /// <summary>
    /// عکس گرفتن فقط از بازی (بدون رابط کاربری) - بهینه شده با Coroutine
    /// </summary>
    IEnumerator TakeGameScreenshotCoroutine()
    {
        // Set before the yield so Update and TakeGameScreenshot skip new requests until finally
        // clears it.
        isCapturing = true;
        
        // منتظر ماندن تا پایان فریم فعلی تضمین می‌کند که تصویر کامل شده است
        yield return new WaitForEndOfFrame();

        // استفاده از مسیر کش شده
        string saveDirectory = cachedSaveDirectory;
        string filePath = null;

        try
        {
            if (!Directory.Exists(saveDirectory))
                Directory.CreateDirectory(saveDirectory);

            filePath = GetFilePath(saveDirectory, "Game");

            // استفاده از RGBA (8bit x 4 channels) برای مجموع 32 بیت
            Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            
            // خواندن بافر نمایه 
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            // ReadPixels needs the end of frame so the rendered image is complete.
            tex.Apply();

            byte[] bytes = tex.EncodeToPNG();
            // پاکسازی متریال
            Destroy(tex); 

            File.WriteAllBytes(filePath, bytes);

            SelvoroLog.Log($"<color=green>✓ Game Screenshot Saved:</color> {filePath}");
        }
        catch (System.Exception e)
        {
            SelvoroLog.Error($"<color=red>✗ Screenshot Failed:</color> {e.Message}");
        }
        finally
        {
            // Runs on both success and failure, so a failed write never leaves capture blocked.
            isCapturing = false;
        }
    }

    private string GetFilePath(string dir, string prefix)
    {
        // Second precision; two captures in one second share a name and the later overwrites.
        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        return Path.Combine(dir, $"Selvoro_{prefix}_{timestamp}.png");
    }
    
    void OnDestroy()
    {
        StopAllCoroutines();
        isCapturing = false;
    }
}
