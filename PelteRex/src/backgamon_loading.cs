/*
 * Shows the game's loading screen: a slider fills one step per 0.3 s, and then the turn panel or
 * the game panel is revealed. Meanwhile the game icon is loaded from a cached file or downloaded
 * and cached.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class backgamon_loading : MonoBehaviour
{
	public Slider loading;
	public GameObject Sticker_Btn;
	public GameObject Chat_Btn;
	public Image icon;
	void Start()
    {
		GetGameIcon(icon);
		AnalyticsManager.LogEvent($"{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:Loading:Start", null);
		Sticker_Btn.SetActive(false);
		Chat_Btn.SetActive(false);
        StartCoroutine(LoadingGame());
    }
	public IEnumerator LoadingGame()
    {
		loading.value = 0;
        // With a maxValue of 10 this loop takes about 3 seconds.
        while(loading.maxValue != loading.value)
        {
			loading.value += 1;
			yield return new WaitForSeconds(0.3f);
		}

		if (loading.maxValue == loading.value)
		{
			// Players see the turn panel, and chat and stickers are shown only online. Viewers go
			// straight to the game panel.
			if (!backgamon_manager.head.Veiwer)
			{
				backgamon_manager.head.panel_turn.gameObject.SetActive(true);
				backgamon_manager.head.panel_turn.StartCircleRotation();
				if(backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
				{
					Sticker_Btn.SetActive(true);
					Chat_Btn.SetActive(true);
				}
				else
				{
					Sticker_Btn.SetActive(false);
					Chat_Btn.SetActive(false);
				}
			}
			else
			{
				backgamon_manager.head.Panel_game.gameObject.SetActive(true);
			}

			AnalyticsManager.LogEvent($"{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:Loading:End", null);
			gameObject.SetActive(false);
		}
	}

	private async void GetGameIcon(Image gameImageIcon)
	{
		string iconId = SelvoroManager.Instance.gamesManager.ActiveGame.Icon;
		if (!string.IsNullOrEmpty(iconId))
		{
			// The cache file is named by the icon id under persistentDataPath.
			string path = Application.persistentDataPath + "\\\\" + iconId;

			if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
			{
				if (gameImageIcon != null)
				{
					gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);
				}
			}
			else
			{
				byte[] imageBytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(iconId, new CancellationToken());

				if (imageBytes != null)
				{
					// After the await the component may have been destroyed. Unity then compares
					// it equal to null, so the method stops.
					if (this == null)
					{
						return;
					}

					Sprite sprite = Utility.ByteToSprite(imageBytes);
					if (sprite != null)
					{

						if (gameImageIcon != null)
						{
							gameImageIcon.sprite = sprite;
						}
						// The bytes are cached only when they decoded into a sprite, so later
						// loads read the file instead of downloading.
						SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, imageBytes);
					}
				}
			}
		}
	}
}
