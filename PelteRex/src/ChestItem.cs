/*
 * Holds references to one chest card's image, texts and button, which ChestChoicePanel and
 * ChestShowPanel fill after cloning the sample card; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using SRF;

using Selvoro;

public class ChestItem : MonoBehaviour
{
    public Image chestImage;
    public Text chestNameText;

    public Text winCoinEnterText;

    public Text winLabelText;
    public Text winGemLabelText;
    public Text winCoinLabelText;
    public Text winTicketLabelText;
    public Text winLevelLabelText;
    public Text winRankLabelText;
    public Text loseLabelText;
    public Text loseLevelLabelText;
    public Text loseRankLabelText;

    public Button chestItemButton;


    void Start()
    {

    }
    void Update()
    {
        
    }
}
