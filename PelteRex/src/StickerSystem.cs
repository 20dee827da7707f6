/*
 * Builds one button per configured sticker in Priority order and sends the chosen sticker to the
 * active room. Tapping an enabled sticker creates a StickerAction with the user, chair and room.
 * The action is sent through the socket controller, and the sprite is shown on the local player's
 * chair via GamesChatManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StickerSystem : MonoBehaviour
{
    [Space(20)] [Header("Sticker Panel")] public Button openStickerPanelButton;
    public GameObject stickerInGamePanel;

    public Button closeButton;

    [Space(20)] [Header("Sticker Button To Build")]
    public Transform stickerButtonsParent;

    public Button stickerButton;
    public List<Button> stickerButtons = new List<Button>();

    [Space(20)] public List<Sticker> sticker = new List<Sticker>();

    [Serializable]
    public class Sticker
    {
        public long Id;
        public int IdGameContent;
        public int Priority;
        public string Name;
        public string Adress;
        public Sprite sprite;
        /// <summary>
        /// Only stickers whose State is 1 can be sent; any other value makes the button do nothing.
        /// </summary>
        public byte State = 1;
    }

    [Space(20)] private StickerAction stickerAction;

    public void Awake()
    {
        openStickerPanelButton.onClick.AddListener(OpenStickerPanelButtonClick);
        closeButton.onClick.AddListener(CloseButtonClick);
        // Sorting first means the button order and the index passed to StickerButtonClick both
        // refer to the sorted list.
        sticker = sticker.OrderBy(sticker => sticker.Priority).ToList();

        for (int i = 0; i < sticker.Count; i++)
        {
            GameObject newButton = Instantiate(stickerButton.gameObject, stickerButtonsParent.transform);
            newButton.name = $"Sticker: {sticker[i].Id}:{sticker[i].Name}";
            newButton.transform.SetParent(stickerButtonsParent);
            newButton.transform.localPosition = Vector3.zero;
            newButton.transform.GetChild(0).GetComponent<Image>().sprite = sticker[i].sprite;
            stickerButtons.Add(newButton.GetComponent<Button>());
            // Copying i into a local gives each lambda its own index; capturing i directly would
            // pass the final loop value to every button.
            int index = i;
            stickerButtons.Last().onClick.AddListener(() => StickerButtonClick(index));
            newButton.SetActive(true);
        }
    }

    void Start()
    {
    }

    private void OnEnable()
    {
        // The template button is hidden here, after Awake has cloned it. The clones were activated
        // explicitly, so they stay visible.
        stickerButton.gameObject.SetActive(false);
        stickerInGamePanel.SetActive(false);
    }

    private void Update()
    {
    }

    public void OpenStickerPanelButtonClick()
    {
        stickerInGamePanel.SetActive(true);
    }

    public void CloseButtonClick()
    {
        stickerInGamePanel.SetActive(false);
    }

    /// <summary>
    /// stickerId is a position in the sorted list, not the sticker's Id field.
    /// </summary>
    public void StickerButtonClick(int stickerId)
    {
        SelvoroLog.Log(sticker[stickerId].Name);
        if (sticker[stickerId].State != 1)
        {
            return;
        }

        if (SelvoroManager.Instance.gamesManager.ActiveGame is not null 
            && SelvoroManager.Instance.gamesManager.ActiveGame.room is not null)
        {
            StickerAction action = new StickerAction();
            action.Id = sticker[stickerId].Id;
            action.Name = sticker[stickerId].Name;
            action.IdGameContent = sticker[stickerId].IdGameContent;
            action.IdUser = SelvoroManager.Instance.userData.user.Id;
            // First throws when no present in the room has the current user's id, so the user must
            // have a present entry in the room.
            var present = SelvoroManager.Instance.gamesManager.ActiveGame.room.Presents.Where(x => x.UserId == SelvoroManager.Instance.userData.user.Id).First();
            action.ChairNumber = present.ChairNumber;
            action.IdRoom = SelvoroManager.Instance.gamesManager.ActiveGame.room.Id;
            action.ActionDateTime = DateTime.UtcNow;
            SelvoroManager.Instance.socketController.StickerAction(action, SelvoroManager.Instance.gamesManager.ActiveGame.room);
            if (present.ChairNumber.HasValue)
            {
                var chatManager = FindFirstObjectByType<GamesChatManager>(FindObjectsInactive.Include);
                if (chatManager != null)
                {
                    chatManager.ShowChairSprite(present.ChairNumber.Value, sticker[stickerId].sprite);
                }
            }
        }
        // The panel closes whether or not a room was active, but not when the State check returned
        // early.
        stickerInGamePanel.SetActive(false);
    }
}
