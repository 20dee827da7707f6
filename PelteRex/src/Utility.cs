/*
 * Static helpers for random integers and for splitting an integer into the positions of its set
 * bits. Others convert between image bytes, textures and sprites, normalize digits, and check
 * phone numbers and e-mail addresses. The rest encode the app version as one integer and read a
 * shifted UTC time. The bit helpers share one lazily built table of powers of two. The validators
 * return the accepted, possibly normalized, text or null instead of a bool.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Utility
{
    #region General Method

    public static int RandomNumber(int min = 0, int max = 1)
    {
        // Unity's integer overload excludes max, so the defaults (0, 1) always yield 0.
        return Random.Range(min, max);
    }

    /// <summary>
    /// Shared table where entry i equals 2^i; it is filled with 30 entries on first use and
    /// replaced by every CreateBinaryCode call.
    /// </summary>
    public static List<float> binaryCode;

    /// <summary>
    /// Returns the ascending positions of set bits, or null for null input. For example, 10 takes 8
    /// at index 3 and 2 at index 1, giving [1, 3], while 0 gives an empty list.
    /// </summary>
    public static List<int> BreakBinaryCode(int? value)
    {
        if (value == null)
        {
            return null;
        }
        float v = (float)value;
        List<int> breakList = new List<int>();

        if (binaryCode == null || binaryCode.Count <= 0)
        {
            binaryCode = CreateBinaryCode(30);
        }
        int binaryIndex = binaryCode.Count - 1;
        // Scans from the largest power down and stops as soon as the remainder reaches 0.
        while (v != 0)
        {
            if (v >= binaryCode[binaryIndex])
            {
                breakList.Add(binaryIndex);
                v -= binaryCode[binaryIndex];
            }
            binaryIndex -= 1;
        }
        breakList.Sort();
        return breakList;
    }

    public static List<float> CreateBinaryCode(int count)
    {
        binaryCode = new List<float>();
        for (int i = 0; i < count; i++)
        {
            binaryCode.Add(Mathf.Pow(2, i));
        }
        return binaryCode;
    }

    /// <summary>
    /// Gives the highest set-bit position, e.g. 10 gives 3; null gives 0.
    /// </summary>
    public static int MaxValueFromBinaryList(this int? value)
    {
        List<int> breakList = BreakBinaryCode(value);
        if (breakList != null)
        {
            return breakList.Max();
        }
        return 0;
    }

    /// <summary>
    /// Gives the lowest set-bit position, e.g. 10 gives 1; null gives 0.
    /// </summary>
    public static int MinValueFromBinaryList(int? value)
    {
        List<int> breakList = BreakBinaryCode(value);
        if (breakList != null)
        {
            return breakList.Min();
        }
        return 0;
    }

    public static Texture2D ByteToTexture(this byte[] imageData)
    {
        // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        var texture = new Texture2D(2, 2);

        texture.LoadImage(imageData);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;

        return texture;
    }

    public static Sprite ByteToSprite(this byte[] imageData)
    {
        var texture = new Texture2D(2, 2);

        texture.LoadImage(imageData);

        // Uses the full texture rect with a centered pivot; pixels per unit is left at
        // Sprite.Create's default.
        return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public static Sprite TextureToSprite(Texture2D texture)
    {
        Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
        return sprite;
    }

    /// <summary>
    /// Copies only the sprite's rect out of its possibly shared texture; GetPixels needs that
    /// texture to be readable.
    /// </summary>
    public static Texture2D SpriteToTexture(Sprite sprite)
    {
        var rect = sprite.rect;
        var mainTexture = sprite.texture;

        var t = new Texture2D((int)rect.width, (int)rect.height);
        var pixels2 = mainTexture.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
        t.SetPixels(pixels2);
        t.Apply();
        return t;
    }

    internal static string GetFolderPathFromPath(string path)
    {
        return Path.GetDirectoryName(path);
    }

    /// <summary>
    /// Convert any language number to English digits
    /// </summary>
    /// <param name="inputText">Any number</param>
    /// <returns>English digits number</returns>
    public static string ChangeNumberFormatToEnglish(string inputText)
    {
        CultureInfo c = CultureInfo.GetCultureInfoByIetfLanguageTag("en");
        CultureInfo d = CultureInfo.CurrentCulture;

        // Each of the current culture's ten native digits is replaced with the "en" digit of the
        // same value; cultures that already use ASCII digits leave the text unchanged.
        for (int i = 0; i <= 9; i++)  //0 - 9 
            inputText = inputText.Replace(d.NumberFormat.NativeDigits[i], c.NumberFormat.NativeDigits[i]);

        return inputText;
    }

    /// <summary>
    /// Returns the number normalized to the 11-digit form starting with 09, or null; e.g.
    /// "9123456789" becomes "09123456789".
    /// </summary>
    public static string IsValidPhone(string phone)
    {
        //09123456789             9123456789
        string phoneRegex = "^[0][9][0-9]{9,9}$";
        string persianDigitsRegex = "^[9][0-9]{9,9}$";

        if (phone != null && !string.IsNullOrEmpty(phone))
        {
            phone = Utility.ChangeNumberFormatToEnglish(phone);
            if (Regex.IsMatch(phone, persianDigitsRegex))
            {
                phone = "0" + phone;
                return phone;
            }
            else if (Regex.IsMatch(phone, phoneRegex))
            {
                return phone;
            }
        }
        return null;
    }


    /// <summary>
    /// Returns the address unchanged when it matches the pattern, otherwise null.
    /// </summary>
    public static string IsValidEmail(string email)
    {
        const string emailRegex = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";

        if (email != null && !string.IsNullOrEmpty(email))
        {
            if (Regex.IsMatch(email, emailRegex))
            {
                return email;
            }
        }
        return null;
    }

    #endregion

    #region All data gathering methods

    public static int GetBundleVersion()
    {
        string v = Application.version;
        string[] version = v.Split('.');
        if (version.Length == 3)
        {
            // Packs major.minor.patch as major*1000000 + minor*10000 + patch, e.g. "1.2.3" gives
            // 1020003. Any other number of parts gives -1, and a non-numeric part makes int.Parse
            // throw.
            var bundleversion = int.Parse(version[0]) * 1000000
                                   + int.Parse(version[1]) * 10000
                                   + int.Parse(version[2]);
            return bundleversion;
        }
        else
        {
            return -1;
        }
    }

    #endregion

    public static System.DateTime GetUtcNow()
    {
        System.DateTime serverUtcNow = SelvoroManager.Instance.userData.localData.serverUtcNow;
        System.TimeSpan serverLocalTimeDiff = SelvoroManager.Instance.userData.localData.timeSpan;
        // Takes the device UTC clock and shifts it by the offset stored in the manager's local
        // data.
        System.DateTime utcNow = System.DateTime.UtcNow + SelvoroManager.Instance.userData.localData.timeSpan;
        return utcNow;
    }
}
