/*
 * Fills one past-lottery card with its title, ticket total, start and end dates, an optional game
 * icon and five prize slots with their winners. Bind writes the text fields first. When the
 * lottery targets a single game, it awaits the icon load and only then calls BuildWinners.
 * BuildWinners clears the old slots, pairs each prize with a winner through FindWinnerForPrize and
 * animates the slots in. OnEnable replays a random entrance animation over whatever slots the
 * container already holds. Images come from a file cache under the persistent data path when
 * present; otherwise they are downloaded and written to that cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class LotteryHistoryItemView : MonoBehaviour
{
    [Header("Lottery UI")]
    [SerializeField] private RTLTextMeshPro titleText;
    [SerializeField] private RTLTextMeshPro ticketCountText;
    [SerializeField] private RTLTextMeshPro startDateText;
    [SerializeField] private RTLTextMeshPro endDateText;
    [Header("Winners UI")]
    [SerializeField] private Transform winnersContainer;
    [SerializeField] private LotteryWinnerItemView firstWinnerItemPrefab;
    [SerializeField] private LotteryWinnerItemView winnerItemPrefab;
    /// <summary>
    /// This winner view is an existing child of the container that is reused for the fifth slot
    /// rather than instantiated, so ClearWinners leaves it in place.
    /// </summary>
    [SerializeField] private LotteryWinnerItemView fifthWinnerItem;
    [SerializeField] private Image gameIcon;

    private void OnEnable()
    {
        if (winnersContainer == null || winnersContainer.childCount == 0) return;

        // Random.Range with int arguments excludes the upper bound, so animType is 0, 1 or 2, one
        // per switch case.
        int animType = UnityEngine.Random.Range(0, 3);
        float duration = 0.4f;
        float delayPerItem = 0.1f;

        for (int i = 0; i < winnersContainer.childCount; i++)
        {
            Transform child = winnersContainer.GetChild(i);

            // Killing running tweens first keeps a previous entrance animation from competing with
            // the new one on the same transform.
            child.DOKill();

            switch (animType)
            {
                case 0:
                    child.localScale = Vector3.zero;
                    // Each child starts i * 0.1 seconds later, so with five slots the last one
                    // begins at 0.4 s and settles at 0.8 s.
                    child.DOScale(Vector3.one, duration)
                        .SetEase(Ease.OutBack)
                        .SetDelay(i * delayPerItem);
                    break;

                case 1:
                    child.localScale = Vector3.one;
                    Vector3 targetPos = child.localPosition;
                    child.localPosition = new Vector3(targetPos.x, targetPos.y - 50f, targetPos.z);
                    child.DOLocalMoveY(targetPos.y, duration)
                        .SetEase(Ease.OutBack)
                        .SetDelay(i * delayPerItem);
                    break;

                case 2:
                    child.localScale = Vector3.zero;
                    child.localRotation = Quaternion.Euler(0, 0, 45f);
                    child.DOScale(Vector3.one, duration).SetEase(Ease.OutBack).SetDelay(i * delayPerItem);
                    child.DORotate(Vector3.zero, duration, RotateMode.Fast).SetEase(Ease.OutBack).SetDelay(i * delayPerItem);
                    break;
            }
        }
    }

    /// <summary>
    /// Because this is async void, callers fire it and move on. The winners are built only after
    /// any icon load finishes, so with a slow download the slots appear later than the text. A null
    /// lottery leaves the card untouched.
    /// </summary>
    public async void Bind(LotteryHistoryDto lottery)
    {
        if (lottery == null)
        {
            return;
        }

        if (titleText != null)
        {
            titleText.text = lottery.title ?? string.Empty;
        }

        if (ticketCountText != null)
        {
            ticketCountText.text = lottery.ticketsTotal.ToString();
        }

        if (startDateText != null)
        {
            startDateText.text = FormatDate(lottery.startDateTime);
        }

        if (endDateText != null)
        {
            endDateText.text = FormatDate(lottery.endDateTime);
        }
        if (gameIcon != null)
        {
            // The icon shows only for single-game lotteries; for a multi-game lottery it is hidden
            // and nothing is loaded.
            bool isSingleGame = lottery.IsMultiGameLottery() == false;
            gameIcon.gameObject.SetActive(isSingleGame);

            if (isSingleGame && SelvoroManager.instance != null && SelvoroManager.instance.userData != null && SelvoroManager.instance.userData.ServerGames != null)
            {
                int? gameId = lottery.GetSingleGameId();
                // The lottery's game id is looked up in the user's server game list; a missing id
                // or no match gives null and leads to the warning below.
                Game selectedGame = gameId.HasValue ? SelvoroManager.instance.userData.ServerGames.FirstOrDefault(g => g.Id == gameId.Value) : null;

                if (selectedGame != null && !string.IsNullOrEmpty(selectedGame.Icon))
                {
                    await LoadImage(gameIcon, selectedGame.Icon);
                }
                else
                {
                    SelvoroLog.Warning($"[LotteryHistoryItemView] Game icon not found for Game ID: {gameId}");
                }
            }
        }
        BuildWinners(lottery.prizes, lottery.winners);
    }

    /// <summary>
    /// The loop always walks five slots, however many prizes arrived. Slots 0 to 3 are fresh
    /// instances and slot 4 is the reused fifthWinnerItem. A slot with no prize at its index is
    /// still created but deactivated, so with three prizes slots 3 and 4 are hidden.
    /// </summary>
    private void BuildWinners(LotteryHistoryPrizeItemDto[] prizes, LotteryWinnerItemDto[] winners)
    {
        ClearWinners();

        for (int i = 0; i < 5; i++)
        {
            var prize = prizes != null && i < prizes.Length ? prizes[i] : null;
            var prizeData = prize?.prize;
            var winner = FindWinnerForPrize(winners, prizeData, i);

            LotteryWinnerItemView winnerView;
            if (i == 4)
            {
                winnerView = fifthWinnerItem;
                if (winnerView != null)
                {
                    // Moving it to the last sibling keeps the fifth slot after the four just
                    // instantiated in layout order.
                    winnerView.transform.SetAsLastSibling();
                }
            }
            else
            {
                // Slot 0 uses the dedicated first-place prefab when one is assigned; every other
                // slot uses the common prefab.
                var prefl = i == 0 && firstWinnerItemPrefab != null ? firstWinnerItemPrefab : winnerItemPrefab;
                if (prefl == null)
                {
                    SelvoroLog.Warning($"[LotteryHistoryItemView] Winner prefab is missing for slot {i}.");
                    continue;
                }

                winnerView = Instantiate(prefl, winnersContainer);
            }

            if (winnerView == null)
            {
                continue;
            }

            winnerView.gameObject.SetActive(prizeData != null);

            if (prizeData != null)
            {
                winnerView.Bind(winner, prizeData);

                winnerView.transform.DOKill();
                winnerView.transform.localScale = Vector3.zero;

                winnerView.transform.DOScale(Vector3.one, 0.4f)
                    .SetEase(Ease.OutBack)
                    .SetDelay(i * 0.1f);
            }

        }

        // Forcing the canvas and the container layout to update now lets the card's size reflect
        // the new slots in this frame rather than after the next layout pass.
        Canvas.ForceUpdateCanvases();

        RectTransform containerRect = winnersContainer != null
            ? winnersContainer.GetComponent<RectTransform>()
            : null;

        if (containerRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(containerRect);
        }
    }

    /// <summary>
    /// First looks for the winner whose prize id equals this prize's id, then falls back to the
    /// winner at the same index, and returns null when neither has a user. A null result makes the
    /// slot show the prize as locked. Example: for prize id 7 and winners holding prizes 9 and 7,
    /// the second winner is chosen even for slot 0.
    /// </summary>
    private LotteryWinnerItemDto FindWinnerForPrize(
        LotteryWinnerItemDto[] winners,
        LotteryWinnerPrizeDto prize,
        int prizeIndex)
    {
        if (winners == null || winners.Length == 0)
        {
            return null;
        }

        if (prize != null)
        {
            var matchedWinner = winners.FirstOrDefault(winner =>
                winner != null &&
                winner.user != null &&
                winner.prize != null &&
                winner.prize.id == prize.id);

            if (matchedWinner != null)
            {
                return matchedWinner;
            }
        }

        if (prizeIndex >= 0 && prizeIndex < winners.Length)
        {
            var positionalWinner = winners[prizeIndex];
            if (positionalWinner != null && positionalWinner.user != null)
            {
                return positionalWinner;
            }
        }

        return null;
    }

    private void ClearWinners()
    {
        // Every child except the reused fifth slot is destroyed; that one only has its tweens
        // stopped so BuildWinners can bind it again.
        for (int i = winnersContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = winnersContainer.GetChild(i);

            if (fifthWinnerItem != null && child == fifthWinnerItem.transform)
            {
                child.DOKill();
            }
            else
            {
                child.DOKill();
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Null or empty input gives an empty string, a parsable value is converted to local time and
    /// shown as year/month/day, and an unparsable value is returned exactly as received.
    /// </summary>
    private string FormatDate(string rawDate)
    {
        if (string.IsNullOrEmpty(rawDate))
        {
            return string.Empty;
        }

        if (DateTime.TryParse(rawDate, out DateTime parsedDate))
        {
            return parsedDate.ToLocalTime().ToString("yyyy/MM/dd");
        }

        return rawDate;
    }
    
    /// <summary>
    /// Tries the file cache first and reads a 250 by 250 sprite from it. Otherwise it downloads the
    /// bytes, sets the sprite and saves the bytes to the cache path. A null cache path skips both
    /// the cache read and the save. An empty download is logged and leaves the current sprite
    /// unchanged.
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
    /// Joins imagePath to the persistent data directory and returns that path only when its
    /// normalized form stays inside that directory; otherwise, or when path handling throws, it
    /// returns null. Appending a separator to the base stops a sibling folder with the same name
    /// prefix from matching. Example: "icons/a.png" resolves inside and is returned, while
    /// "../a.png" resolves outside and gives null.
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
