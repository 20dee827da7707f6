/*
 * Shows one prize slot in one of three looks. A won prize shows the winner's avatar at full
 * opacity. A prize without a winner is dimmed, grey and locked. When there is no prize, the slot
 * shows a fixed placeholder text. The two-argument Bind chooses among these and hands off to the
 * one-argument Bind when the winner record is complete. The prize background loads through the
 * same cache-then-download path as the history card.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using System.IO;

[RequireComponent(typeof(CanvasGroup))]
public class LotteryWinnerItemView : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro prizeNameText;
    [SerializeField] private ProfileImage playerProfile;
    [SerializeField] private Image prizeImage;
    [SerializeField] private GameObject lockIcon;

    /// <summary>
    /// Controls the opacity of the whole slot: 1 for a won prize and 0.5 for the locked and empty
    /// looks.
    /// </summary>
    private CanvasGroup canvasGroup;

    private void Awake()
    {
        // If no CanvasGroup is found, one is added, so the alpha changes below have a target.
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    public void Bind(LotteryWinnerItemDto winner)
    {
        // A winner counts as complete only with both a user and a prize; anything less shows the
        // empty placeholder.
        if (winner == null || winner.user == null || winner.prize == null)
        {
            SetEmptyState();
            return;
        }
        
        // Each visual setting is restored explicitly, because the same view may have been shown
        // locked or empty before.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }

        if (prizeImage != null)
        {
            prizeImage.color = Color.white;
        }

        if (playerProfile != null)
        {
            playerProfile.gameObject.SetActive(true);
        }

        if (lockIcon != null)
        {
            lockIcon.SetActive(false);
        }

        LotteryWinnerPrizeDto prize = winner.prize;
        // The DTO's user fields are copied into a User so ProfileImage can show the winner's
        // avatar.
        User winnerUser = new User{Avatar = winner.user.avatar, Id = winner.user.id, Username = winner.user.username};

        if (playerProfile != null)
        {
            playerProfile.SetImageByUser(winnerUser);
        }

        if (prizeNameText != null)
        {
            prizeNameText.text = prize != null ? prize.name : string.Empty;
        }

        if (prizeImage != null && prize != null && !string.IsNullOrEmpty(prize.assetBackground))
        {
            // The load starts without being awaited, so Bind returns at once and the sprite
            // appears when loading completes.
            LoadImage(prizeImage, prize.assetBackground);
        }
    }

    public void Bind(LotteryWinnerItemDto winner, LotteryWinnerPrizeDto prize)
    {
        // With a complete winner, that winner's own prize is displayed and the prize argument is
        // not used.
        if (winner != null && winner.user != null && winner.prize != null)
        {
            Bind(winner);
            return;
        }

        // No complete winner and no prize leaves nothing to show, so the slot falls back to the
        // placeholder.
        if (prize == null)
        {
            SetEmptyState();
            return;
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0.5f;
        }

        if (prizeImage != null)
        {
            prizeImage.color = Color.gray;
        }

        if (playerProfile != null)
        {
            playerProfile.gameObject.SetActive(false);
        }

        if (lockIcon != null)
        {
            lockIcon.SetActive(true);
        }

        if (prizeNameText != null)
        {
            prizeNameText.text = prize.name ?? string.Empty;
        }

        if (prizeImage != null && !string.IsNullOrEmpty(prize.assetBackground))
        {
            LoadImage(prizeImage, prize.assetBackground);
        }
    }

    /// <summary>
    /// Matches the locked look except that the prize name is replaced by a fixed text and the prize
    /// image is left as it was.
    /// </summary>
    private void SetEmptyState()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0.5f;
        }

        if (prizeNameText != null)
        {
            prizeNameText.text = "برنده ندارد";
        }

        if (prizeImage != null)
        {
            prizeImage.color = Color.gray;
        }

        if (playerProfile != null)
        {
            playerProfile.gameObject.SetActive(false);
        }

        if (lockIcon != null)
        {
            lockIcon.SetActive(true);
        }
    }
    
    /// <summary>
    /// Uses the same cache lookup, download and cache write as the history card's loader, so both
    /// read and write the same files under the persistent data path.
    /// </summary>
    private async Task LoadImage(Image image, string imagePath)
    {
        if (image == null || string.IsNullOrEmpty(imagePath))
        {
            return;
        }

        string localPath = ResolveCachePath(imagePath);

        if (localPath != null &&
            SelvoroManager.instance != null &&
            SelvoroManager.instance.fileManagerController != null &&
            SelvoroManager.instance.fileManagerController.fileManager != null &&
            SelvoroManager.instance.fileManagerController.fileManager.CheckForExistFile(localPath))
        {
            Sprite spriteFromFile =
            SelvoroManager.instance.fileManagerController.fileManager.GetSpriteFromFile(localPath, 250, 250);
            image.sprite = spriteFromFile;
            return;
        }

        if (SelvoroManager.instance != null && SelvoroManager.instance.appApi != null)
        {
            byte[] imageBytes = await SelvoroManager.instance.appApi.DownloadImageAsync(imagePath);

            if (imageBytes == null || imageBytes.Length == 0)
            {
                SelvoroLog.Error("Failed to load image from path: " + imagePath);
                return;
            }

            Sprite downloadedSprite = Utility.ByteToSprite(imageBytes);
            image.sprite = downloadedSprite;

            if (localPath != null)
            {
                SelvoroManager.instance.fileManagerController.fileManager.SaveByte(localPath, imageBytes);
            }
        }
    }

    /// <summary>
    /// Returns the cache file path only when the resolved path stays inside the persistent data
    /// directory; otherwise, or on a path error, it returns null, which turns off caching for that
    /// image.
    /// </summary>
    private static string ResolveCachePath(string imagePath)
    {
        try
        {
            string baseDir = Application.persistentDataPath;
            string localPath = Path.Combine(baseDir, imagePath);
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? Path.Combine(".", imagePath) : localPath);
            return fullPath.StartsWith(baseFull, StringComparison.Ordinal) ? localPath : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
