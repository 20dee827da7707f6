using SRDebugger;
using SRDebugger.Services;
using SRF.Service;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SelvoroConfigPanel : MonoBehaviour
{
    public Button selvoroStartButton;
    // Start is called before the first frame update
    private void Start()
    {
        selvoroStartButton.onClick.AddListener(SelvoroStartButtonClick);
    }

    // Update is called once per frame
    private void Update()
    {

    }



    /// <summary>
    /// Starts SRDebugger, then reloads a scene chosen by index.
    /// </summary>
    public void SelvoroStartButtonClick()
    {
        SRServiceManager.RegisterAssembly<IDebugService>();
        SRServiceManager.GetService<IConsoleService>();
        SRDebug.Init();

        // loadedSceneCount is used as a build index, so with one scene loaded this loads build
        // index 1.
        SceneManager.LoadScene(SceneManager.loadedSceneCount);
    }
}
