using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plain class, not a MonoBehaviour. The owner must assign UIRootObject and mainCam.
/// </summary>
[Serializable]
public class SceneManage {
	public GameObject UIRootObject;
	public string SocialNetworkSceneName = "Social Network";
	[HideInInspector]
	public Camera mainCam;
	AsyncOperation _SceneAsync;

	/// <summary>
	/// Any scene other than the social one counts as a game scene, and the camera moves into it.
	/// Loading the social scene instead unloads the last loaded scene.
	/// </summary>
	public async void loadScene (string SceneName, LoadSceneMode sceneMode) {
		if (SceneName != SocialNetworkSceneName) {
			MediaStreamController.PrepareForGameSceneLoad();
			// The social UI is hidden while a game runs, as on the async path (this scene loads only the next frame).
			UIRootObject.SetActive(false);
		}

		SceneManager.LoadScene(SceneName, sceneMode);
		// The scene loads only the next frame: waits for it, so that the camera can move into it.
		while (!SceneManager.GetSceneByName(SceneName).isLoaded) {
			await UniTask.Yield();
		}
		Scene s = SceneManager.GetSceneByName(SceneName);

		if (s.IsValid()) {
			if (SceneName != SocialNetworkSceneName) {
				MediaStreamController.PrepareForGameSceneLoad();
				if (mainCam != null)
					SceneManager.MoveGameObjectToScene(mainCam.gameObject, s);
				MediaStreamController.NotifyGameSceneActivated();
			} else {//This block executed when you come back to your source scene 
				UnloadLastScene();
			}
		}
	}

	public async UniTask loadSceneAsync (string SceneName, LoadSceneMode mode) {
		if (SceneName != SocialNetworkSceneName)
			MediaStreamController.PrepareForGameSceneLoad();

		AsyncOperation nScene = SceneManager.LoadSceneAsync(SceneName, mode);
		// Polls each frame until loading finishes, so the lookup below sees the finished scene.
		while (!nScene.isDone) {
			await UniTask.Yield();
		}
		Scene s = SceneManager.GetSceneByName(SceneName);

		if (s.IsValid()) {
			if (SceneName != SocialNetworkSceneName) {
				MediaStreamController.PrepareForGameSceneLoad();
				
				// The social UI is hidden while a game runs and shown again on return.
				UIRootObject.SetActive(false);

				if (mainCam != null)
					SceneManager.MoveGameObjectToScene(mainCam.gameObject, s);
				MediaStreamController.NotifyGameSceneActivated();

			} else {//This block executed when you come back to your source scene 
				UIRootObject.SetActive(true);

				UnloadLastScene();
			}
		}
	}

	public void UnloadLastScene () {
		// Takes the last loaded scene to be the game. The camera moves back to scene 0 first so
		// the unload does not destroy it.
		Scene s = SceneManager.GetSceneAt(SceneManager.sceneCount-1);

		SceneManager.MoveGameObjectToScene(mainCam.gameObject, SceneManager.GetSceneAt(0));
		SceneManager.UnloadSceneAsync(s);
		
		// The main menu comes back only when the social scene is active.
		if (SceneManager.GetActiveScene().name == SocialNetworkSceneName)
		{
            UIRootObject.SetActive(true);
			SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20,true,1);
		}
	}
}
