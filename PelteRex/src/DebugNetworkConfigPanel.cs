/*
 * Builds a debug screen that lists every environment in a NetworkConfigAsset as a button, shows
 * the active environment's Web API and socket URLs, and lets the user append a new environment
 * typed into input fields. Start wires the listeners and creates the buttons before the first
 * RefreshView, because highlighting walks the serverButtons list that CreateButtons fills.
 * Selecting or adding an environment writes ActiveEnvironmentIndex on the shared asset.
 * RefreshView then reads it back through ActiveEnvironment, which may reset an out-of-range index
 * to 0. serverButtons is kept in the same order as networkConfig.Environments, so a list position
 * doubles as an environment index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugNetworkConfigPanel : MonoBehaviour
{
    [Header("Network Config")]
    public NetworkConfigAsset networkConfig;

    [Header("Server Buttons")]
    public Transform buttonsContainer;
    /// <summary>
    /// Instantiated once per environment and must carry a Button component; its label is looked up
    /// as a TMP_Text or, failing that, a legacy Text in its children.
    /// </summary>
    public GameObject buttonPrefab;

    [Header("Display")]
    public Text currentServerText;
    public Text webApiText;
    public Text socketText;

    [Header("Data Buttons")]
    public Button clearAllDataButton;

    [Header("Add Environment Input Fields")]
    public InputField environmentNameInputField;

    [Space(10)]
    public InputField webApiServerAddressInputField;
    public InputField webApiServerPortInputField;

    [Space(10)]
    public InputField socketServerAddressInputField;
    public InputField socketServerPortInputField;

    [Space(10)]
    public InputField assetServerAddressInputField;
    public InputField assetServerPortInputField;

    [Space(10)]
    public InputField analyticsServerAddressInputField;
    public InputField analyticsServerPortInputField;

    [Header("Add Environment Button")]
    public Button addEnvironmentButton;

    [Header("Colors")]
    public Color selectedColor = Color.green;
    public Color normalColor = Color.white;

    /// <summary>
    /// Parallel to networkConfig.Environments: entry i is the button that selects environment i.
    /// CreateButtons rebuilds it wholesale.
    /// </summary>
    private List<Button> serverButtons = new List<Button>();

    void Start()
    {
        CreateButtons();
        SetupDataButtons();
        SetupAddEnvironment();
        RefreshView();
    }

    void CreateButtons()
    {
        // Old buttons are removed before new ones are added so the container mirrors the list
        // after an environment is appended; Unity's Destroy takes effect at the end of the frame.
        foreach (Transform child in buttonsContainer)
            Destroy(child.gameObject);

        serverButtons.Clear();

        for (int i = 0; i < networkConfig.Environments.Count; i++)
        {
            // Copy of the loop counter for the closure below. A C# for-loop variable is shared
            // across iterations, so capturing i directly would make every button select index
            // Environments.Count.
            int index = i;
            ServerEnvironmentConfig env = networkConfig.Environments[i];

            GameObject buttonGO = Instantiate(buttonPrefab, buttonsContainer);
            Button btn = buttonGO.GetComponent<Button>();

            // Prefers TextMeshPro and falls back to legacy UI Text; if neither exists the button
            // keeps the prefab's label.
            TMP_Text tmp = buttonGO.GetComponentInChildren<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = env.Name;
            }
            else
            {
                Text uiText = buttonGO.GetComponentInChildren<Text>();
                if (uiText != null)
                    uiText.text = env.Name;
            }

            btn.onClick.AddListener(() => SelectServer(index));
            serverButtons.Add(btn);
        }
    }

    void SelectServer(int index)
    {
        // The index comes from a button built over the current list, so it was in range when that
        // button was created.
        networkConfig.ActiveEnvironmentIndex = index;
        RefreshView();
        SelvoroLog.Log("Server: " + networkConfig.ActiveEnvironment.Name);
    }

    void RefreshView()
    {
        // The getter returns null for a null or empty list and otherwise resets a bad index to 0,
        // so the highlight step below sees the corrected index.
        var activeEnvironment = networkConfig.ActiveEnvironment;
        if (activeEnvironment == null)
        {
            if (currentServerText != null)
                currentServerText.text = "No environment";

            if (socketText != null)
                socketText.text = "INVALID: no socket endpoint";

            // This early exit leaves webApiText and the button colours as they were.
            return;
        }

        if (currentServerText != null)
            currentServerText.text = activeEnvironment.Name;

        if (webApiText != null)
            webApiText.text = activeEnvironment.WebApi != null
                ? activeEnvironment.WebApi.FullUrl
                : "INVALID: WebApi endpoint is missing";

        if (socketText != null)
        {
            if (activeEnvironment.Socket == null)
            {
                socketText.text = "INVALID: socket endpoint is missing";
            }
            else if (!ServerEndpoint.TryBuildWebSocketUrl(activeEnvironment.Socket.FullUrl, "Echo", out string socketUrl, out string socketError))
            {
                socketText.text = "INVALID: " + socketError;
            }
            else
            {
                socketText.text = socketUrl;
            }
        }

        // Runs after the ActiveEnvironment read above, so an index that was reset to 0 is the one
        // highlighted.
        HighlightButton(networkConfig.ActiveEnvironmentIndex);
    }

    void HighlightButton(int selectedIndex)
    {
        for (int i = 0; i < serverButtons.Count; i++)
        {
            // Buttons without an Image are skipped; an index outside 0..Count-1 leaves every
            // button in normalColor.
            Image img = serverButtons[i].GetComponent<Image>();
            if (img != null)
                img.color = (i == selectedIndex) ? selectedColor : normalColor;
        }
    }

    void SetupDataButtons()
    {
        if (clearAllDataButton != null)
            clearAllDataButton.onClick.AddListener(ClearDebugData);
    }

    /// <summary>
    /// Only logs a warning; no stored data is touched.
    /// </summary>
    void ClearDebugData()
    {
        SelvoroLog.Warning("[DebugNetworkConfigPanel] Clear data is disabled in release builds.");
    }

    void SetupAddEnvironment()
    {
        if (addEnvironmentButton != null)
            addEnvironmentButton.onClick.AddListener(AddNewEnvironment);
    }

    void AddNewEnvironment()
    {
        // The name is trimmed, so "  Dev  " is stored as "Dev"; a missing or blank field stops
        // here.
        string envName = environmentNameInputField != null ? environmentNameInputField.text.Trim() : "";

        if (string.IsNullOrEmpty(envName))
        {
            SelvoroLog.Warning("Environment name cannot be empty!");
            return;
        }

        // The duplicate check ignores case, so "local" is rejected when "Local" exists, whereas
        // SetEnvironment in the asset matches names case-sensitively.
        foreach (var env in networkConfig.Environments)
        {
            if (env.Name.Equals(envName, System.StringComparison.OrdinalIgnoreCase))
            {
                SelvoroLog.Warning("Environment '" + envName + "' already exists!");
                return;
            }
        }

        // Each endpoint takes the trimmed address and port text. An unassigned field yields an
        // empty string, except the analytics address, which falls back to the default analytics
        // address. An analytics field that exists but is blank leaves the address empty until
        // InitializeDefaults runs.
        var newEnv = new ServerEnvironmentConfig
        {
            Name = envName,
            Color = GetRandomColor(),
            WebApi = new ServerEndpoint
            {
                Address = webApiServerAddressInputField != null ? webApiServerAddressInputField.text.Trim() : "",
                Port = webApiServerPortInputField != null ? webApiServerPortInputField.text.Trim() : ""
            },
            Socket = new ServerEndpoint
            {
                Address = socketServerAddressInputField != null ? socketServerAddressInputField.text.Trim() : "",
                Port = socketServerPortInputField != null ? socketServerPortInputField.text.Trim() : ""
            },
            Asset = new ServerEndpoint
            {
                Address = assetServerAddressInputField != null ? assetServerAddressInputField.text.Trim() : "",
                Port = assetServerPortInputField != null ? assetServerPortInputField.text.Trim() : ""
            },
            Analytics = new ServerEndpoint
            {
                Address = analyticsServerAddressInputField != null
                    ? analyticsServerAddressInputField.text.Trim()
                    : "https://analytics-api.example",
                Port = analyticsServerPortInputField != null ? analyticsServerPortInputField.text.Trim() : ""
            }
        };

        if (networkConfig.Environments == null)
            networkConfig.Environments = new List<ServerEnvironmentConfig>();

        networkConfig.Environments.Add(newEnv);
        SelvoroLog.Log("New environment '" + envName + "' added!");

        // Buttons are rebuilt before selection so the new environment's button exists when
        // HighlightButton runs.
        CreateButtons();

        // The new entry was appended, so it sits at Count - 1; e.g. three defaults plus one added
        // gives index 3.
        int newIndex = networkConfig.Environments.Count - 1;
        SelectServer(newIndex);

        // Fields are cleared only on success; an empty or duplicate name returns earlier and keeps
        // the typed values.
        ClearInputFields();
    }

    void ClearInputFields()
    {
        if (environmentNameInputField != null) environmentNameInputField.text = "";

        if (webApiServerAddressInputField != null) webApiServerAddressInputField.text = "";
        if (webApiServerPortInputField != null) webApiServerPortInputField.text = "";

        if (socketServerAddressInputField != null) socketServerAddressInputField.text = "";
        if (socketServerPortInputField != null) socketServerPortInputField.text = "";

        if (assetServerAddressInputField != null) assetServerAddressInputField.text = "";
        if (assetServerPortInputField != null) assetServerPortInputField.text = "";

        if (analyticsServerAddressInputField != null) analyticsServerAddressInputField.text = "";
        if (analyticsServerPortInputField != null) analyticsServerPortInputField.text = "";
    }

    Color GetRandomColor()
    {
        Color[] colors = { Color.red, Color.blue, Color.magenta, new Color(1f, 0.5f, 0f),
                           new Color(0.5f, 0f, 0.5f), Color.cyan, Color.yellow };
        // Unity's integer Random.Range excludes the upper bound, so the index runs from 0 to 6 and
        // any of the seven colours can be picked.
        return colors[Random.Range(0, colors.Length)];
    }
}
