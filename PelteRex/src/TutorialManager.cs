/*
 * Scene singleton that survives scene loads and forwards every public call to a TutorialController
 * built in Awake. The controller shares one TutorialState with this manager. Awake keeps the first
 * instance, then initializes the view before the controller. Update polls the controller for input
 * each frame, and OnDestroy lets it clean up.
 */
using UnityEngine;

/// <summary>
/// Main tutorial manager that delegates to specialized systems.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public static TutorialManager Instance { get; private set; }

    [SerializeField] private TutorialConfig config;
    [SerializeField] private TutorialView view;

    private TutorialState state;
    private TutorialController controller;

    private void Awake()
    {
        // A duplicate returns before Initialize, so it never gets a controller. Its Update and
        // OnDestroy then find controller null, which the ?. calls allow for.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        Initialize();
    }

    private void OnDestroy()
    {
        controller?.Cleanup();
    }

    private void Update()
    {
        controller?.ProcessInput();
    }

    private void Initialize()
    {
        state = new TutorialState();
        controller = new TutorialController(config, view, state, this);

        view.Initialize();
        controller.Initialize();
    }

    public void StartTutorial(string id)
    {
        controller.StartTutorial(id);
    }

    public void StartTutorialOnceWhenShown(string id)
    {
        controller.StartTutorialOnceWhenShown(id);
    }

    /// <summary>
    /// False until Awake has created the state, and false while no tutorial runs.
    /// </summary>
    public bool IsTutorialActive => state != null && state.IsActive;

    public void StartTutorial(TutorialData data)
    {
        controller.StartTutorial(data);
    }

    public void NextStep()
    {
        controller.NextStep();
    }

    public void SkipTutorial()
    {
        controller.SkipTutorial();
    }

    public void ClearData()
    {
        controller.ClearData();
    }

    public bool IsTutorialCompleted(string tutorialID)
    {
        return controller.IsTutorialCompleted(tutorialID);
    }
}
