/*
 * Shows one animated icon button per game name, merging a game's online (GameMode 32) and offline
 * (GameMode 2) entries into one GameListForShow record. On enable the panel fades and scales in.
 * LoadGame then takes the game list from user data, the file read or the game API, in that order,
 * and passes it to CreateOnlineGameIcon. That method rebuilds gameListForShow from scratch,
 * destroys the old icons and spawns new ones whose tweens are staggered by position. All tweens
 * use unscaled time, so they still run when the time scale is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

public class PanelGameIcons : MonoBehaviour
{
    [SerializeField] private Transform parentGameIconButton;
    [SerializeField] private GameObject mainMenuGameIconButtonPrefab;
    /// <summary>
    /// Rebuilt on every CreateOnlineGameIcon call; being serialized, the merged records can be
    /// inspected in the editor.
    /// </summary>
    [SerializeField] public List<GameListForShow> gameListForShow = new List<GameListForShow>();

    [SerializeField] private float panelFadeDuration = 0.25f;
    [SerializeField] private float panelScaleDuration = 0.25f;
    [SerializeField] private float iconStagger = 0.06f;
    [SerializeField] private float iconInDuration = 0.22f;
    [SerializeField] private Ease iconInEase = Ease.OutBack;

    private CanvasGroup _panelCanvasGroup;

    /// <summary>
    /// When false, Awake adds no CanvasGroup and OnEnable skips the fade, leaving only the scale
    /// tween.
    /// </summary>
    [SerializeField] private bool useCanvasGroupPanel = true;

    private void Awake()
    {
        if (!useCanvasGroupPanel) return;

        _panelCanvasGroup = GetComponent<CanvasGroup>();
        if (_panelCanvasGroup == null)
            _panelCanvasGroup = gameObject.AddComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        if (_panelCanvasGroup != null)
        {
            // DOKill(true) completes any running tween first, so a quick disable and re-enable
            // cannot leave a stale fade running after alpha is reset to 0.
            _panelCanvasGroup.DOKill(true);
            _panelCanvasGroup.alpha = 0f;
            _panelCanvasGroup.blocksRaycasts = true;
            _panelCanvasGroup.interactable = true;
            _panelCanvasGroup.DOFade(1f, panelFadeDuration).SetUpdate(true);
        }

        transform.DOKill(true);
        // Starting at 98% gives a slight grow-in to full size over panelScaleDuration.
        transform.localScale = Vector3.one * 0.98f;
        transform.DOScale(1f, panelScaleDuration).SetEase(Ease.OutCubic).SetUpdate(true);

        LoadGame();
    }

    private void CreateOnlineGameIcon(List<Game> serverGames)
    {
        DestroyParentChilds(parentGameIconButton);

        // Games with State 0 are dropped. Sorting by Id before the stable sort by Priority keeps
        // games with equal Priority in ascending Id order.
        var onlineGame = serverGames.OrderBy(x => x.Id).ToList()
            .Where(x => (x.GameMode == 32 || x.GameMode == 2) && x.State != 0)
            .OrderBy(x => x.Priority).ToList();

        gameListForShow.Clear();

        // Groups by Name. The first game seen with a name creates the record and supplies its Id,
        // Name, Icon and Banner. Later games with that name fill the online or offline slot and
        // lower State and Priority to the smaller value. For example, an offline "Chess" with
        // State 1, Priority 3 and an online "Chess" with State 2, Priority 5 give one record
        // holding both, with State 1 and Priority 3.
        for (var i = 0; i < onlineGame.Count; i++)
        {
            var index = -1;
            for (var j = 0; j < gameListForShow.Count; j++)
                if (gameListForShow[j].Name == onlineGame[i].Name)
                    index = j;

            if (index >= 0)
            {
                if (onlineGame[i].GameMode == 32)
                    gameListForShow[index].gameOnline = onlineGame[i];
                else if (onlineGame[i].GameMode == 2)
                    gameListForShow[index].gameOffline = onlineGame[i];

                if (onlineGame[i].State < gameListForShow[index].State)
                    gameListForShow[index].State = onlineGame[i].State;

                if (onlineGame[i].Priority < gameListForShow[index].Priority)
                    gameListForShow[index].Priority = onlineGame[i].Priority;
            }

            if (index == -1)
            {
                gameListForShow.Add(new GameListForShow());

                if (onlineGame[i].GameMode == 32)
                    gameListForShow[gameListForShow.Count - 1].gameOnline = onlineGame[i];
                else if (onlineGame[i].GameMode == 2)
                    gameListForShow[gameListForShow.Count - 1].gameOffline = onlineGame[i];

                gameListForShow[gameListForShow.Count - 1].Id = onlineGame[i].Id;
                gameListForShow[gameListForShow.Count - 1].Name = onlineGame[i].Name;
                gameListForShow[gameListForShow.Count - 1].Icon = onlineGame[i].Icon;
                gameListForShow[gameListForShow.Count - 1].Banner = onlineGame[i].Banner;
                gameListForShow[gameListForShow.Count - 1].State = onlineGame[i].State;
                gameListForShow[gameListForShow.Count - 1].Priority = onlineGame[i].Priority;
            }
        }

        // Records keep the order in which each name first appeared, which is ascending Priority.
        for (var i = 0; i < gameListForShow.Count; i++)
        {
            var gameInfo = Instantiate(mainMenuGameIconButtonPrefab, parentGameIconButton, false);
            gameInfo.transform.localScale = Vector3.one;
            gameInfo.transform.localPosition = Vector3.zero;

            var data = gameListForShow[i];
            var combatInfo = gameInfo.GetComponent<MainMenuGameIconButton>();
            combatInfo.SetData(data);

            var cg = gameInfo.GetComponent<CanvasGroup>();
            if (cg == null) cg = gameInfo.AddComponent<CanvasGroup>();

            cg.DOKill(true);
            // Each icon starts invisible, unclickable and at 85% scale, so it cannot be tapped
            // before it appears.
            cg.alpha = 0f;
            cg.blocksRaycasts = false;
            cg.interactable = false;

            gameInfo.transform.DOKill(true);
            gameInfo.transform.localScale = Vector3.one * 0.85f;

            var duration = 0.5f;
            var stagger = 0.1f;
            // Icon i waits i × 0.1 s, so the fourth icon (i = 3) starts at 0.3 s and finishes
            // fading at 0.8 s.
            var delay = i * stagger;

            cg.DOFade(1f, duration)
                .SetDelay(delay)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    // Input is enabled only once the fade finishes; Unity's null comparison is
                    // also true for a destroyed component.
                    if (cg != null)
                    {
                        cg.blocksRaycasts = true;
                        cg.interactable = true;
                    }
                });

            gameInfo.transform.DOScale(1f, duration)
                .SetDelay(delay)
                .SetEase(Ease.OutBack)
                .SetUpdate(true);
        }
    }

    /// <summary>
    /// The user data list is used first when present. Otherwise, a true file read builds icons from
    /// userData.ServerGames as it stands after that read. Only then is the game API awaited; its
    /// result is stored in userData, and icons are built when it is non-null.
    /// </summary>
    private async void LoadGame()
    {
        if (SelvoroManager.Instance.userData.ServerGames != null)
        {
            CreateOnlineGameIcon(SelvoroManager.Instance.userData.ServerGames);
            return;
        }

        if (SelvoroManager.Instance.fileManagerController.GetGameFromFile())
        {
            CreateOnlineGameIcon(SelvoroManager.Instance.userData.ServerGames);
            return;
        }

        SelvoroManager.Instance.userData.ServerGames = await SelvoroManager.Instance.gameApi.GetAllGames();

        if (SelvoroManager.Instance.userData.ServerGames != null)
            CreateOnlineGameIcon(SelvoroManager.Instance.userData.ServerGames);
    }

    public void DestroyParentChilds(Transform parent)
    {
        // Destroy is deferred to the end of the frame, so the child count does not shrink mid-loop
        // and every old icon is removed.
        for (var i = 0; i < parent.childCount; i++) Destroy(parent.GetChild(i).gameObject);
    }
}
