/*
 * Shows the paged tutorial for the active game. OnEnable finds the tutorialData entry whose gameId
 * matches the active game, hides every page of every entry, shows page 0 and writes the counter;
 * with no active game the panel closes itself. Each navigation button hides the current page,
 * moves currentPage within 0 to N-1, shows the new page and rewrites the counter. BackButtonClick
 * logs an end event and hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPanel : PanelBase
{
    [Space(15f)] 
    public GameObject tutorialTypeChoicePanel;
    public Button textTutorialButton;
    public Button videoTutorialButton;
    
    [Space(15f)] 
    public Button backButton;
    public Button supportButton;
    
    [Space(15f)] 
    public GameObject bottomPanel;
    [Space(5f)] 
    public Text tutorialCurrentPagetCounter;
    public Text tutorialPageCount;
    public Text tutorialPageCounter;
    [Space(5f)] 
    public Button nextButton;
    public Button prevButton;
    public Button firstButton;
    public Button lastButton;
    
    [Space(15f)] 
    public TutorialData[] tutorialData;
    
    /// <summary>
    /// Holds one game's tutorial: the ordered page objects that are shown one at a time.
    /// </summary>
    [Serializable]
    public class TutorialData
    {
        public int gameId;
        public GameObject[] pageGameObject;
        public string link;
    }

    [Space(10f)] 
    public int selectedGameIndex = 0;
    public int currentPage = 0;
    

    void Awake()
    {
        textTutorialButton.onClick.AddListener(TextTutorialButtonClick);
        videoTutorialButton.onClick.AddListener(VideoTutorialButtonClick);
        backButton.onClick.AddListener(BackButtonClick);
        supportButton.onClick.AddListener(SupportButtonClick);
        
        nextButton.onClick.AddListener(NextButtonClick);
        prevButton.onClick.AddListener(PrevButtonClick);
        firstButton.onClick.AddListener(FirstButtonClick);
        lastButton.onClick.AddListener(LastButtonClick);
    }
    
    void OnEnable()
    {
        tutorialTypeChoicePanel.SetActive(false);
        bottomPanel.SetActive(true);
        
        if (SelvoroManager.Instance.gamesManager.ActiveGame != null)
        {
            // select game tutorial
            for (int i = 0; i < tutorialData.Length; i++)
            {
                // If several entries share a gameId, the last match wins. If none match,
                // selectedGameIndex keeps its previous value, which starts at 0.
                if (SelvoroManager.Instance.gamesManager.ActiveGame.Id == tutorialData[i].gameId)
                {
                    selectedGameIndex = i;
                }

                for (int j = 0; j < tutorialData[i].pageGameObject.Length; j++)
                {
                    tutorialData[i].pageGameObject[j].SetActive(false);
                }
            }

            // at start page index is zero
            currentPage = 0;
            // The selected entry needs at least one page, or this index is out of range.
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(true);
            // The counter is 1-based: index 0 of a 5-page tutorial shows "1/5".
            tutorialPageCounter.text = string.Format("{0}/{1}", currentPage + 1, tutorialData[selectedGameIndex].pageGameObject.Length);
            
            AnalyticsManager.LogEvent("TutorialPanel:" + SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Start");
        }
        else
        {
            // With no active game the panel closes during its own enable.
            BackButtonClick();
        }
    }

    void Start()
    {
    }
    
    void Update()
    {
        
    }
    
    public void TextTutorialButtonClick()
    {
        
    }
    
    public void VideoTutorialButtonClick()
    {
        
    }

    protected override bool AllowHardwareBack => true;

    public override void BackButtonClick()
    {
        // The null-conditional lets this run with no active game; the name then adds nothing to
        // the text, giving "TutorialPanel::End".
        AnalyticsManager.LogEvent("TutorialPanel:" + SelvoroManager.Instance.gamesManager.ActiveGame?.Name + ":End");
        gameObject.SetActive(false);
    }
    
    public void SupportButtonClick()
    {
        
    }
    
    public void NextButtonClick()
    {
       // On the last page nothing changes. With 3 pages and currentPage 2, the guard fails.
       if (currentPage < tutorialData[selectedGameIndex].pageGameObject.Length - 1)
        {
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(false);
            currentPage++;
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(true);
            tutorialPageCounter.text = string.Format("{0}/{1}", currentPage + 1, tutorialData[selectedGameIndex].pageGameObject.Length);
        }
    }
    
    public void PrevButtonClick()
    {
        // On the first page nothing changes.
        if (currentPage > 0)
        {
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(false);
            currentPage--;
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(true);
            tutorialPageCounter.text = string.Format("{0}/{1}", currentPage + 1, tutorialData[selectedGameIndex].pageGameObject.Length);
        }
    }
    
    public void LastButtonClick()
    {
        if (currentPage < tutorialData[selectedGameIndex].pageGameObject.Length - 1)
        {
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(false);
            // Jumps to the final index: with 5 pages currentPage becomes 4 and the counter reads
            // "5/5".
            currentPage = tutorialData[selectedGameIndex].pageGameObject.Length - 1;
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(true);
            tutorialPageCounter.text = string.Format("{0}/{1}", currentPage + 1, tutorialData[selectedGameIndex].pageGameObject.Length);
        }
    }
    
    public void FirstButtonClick()
    {
        // Already on page 0, the click does nothing, so the page is not hidden and shown again.
        if (currentPage > 0)
        {
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(false);
            currentPage = 0;
            tutorialData[selectedGameIndex].pageGameObject[currentPage].SetActive(true);
            tutorialPageCounter.text = string.Format("{0}/{1}", currentPage + 1, tutorialData[selectedGameIndex].pageGameObject.Length);
        }
    }
}
