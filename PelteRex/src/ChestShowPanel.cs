/*
 * Shows the card for one chest, taken from the user's chest data, using the same reward-range
 * calculation as ChestChoicePanel. InitializePanel copies every chest whose Id matches and builds
 * their details through Helper. It then takes the reward-tier range from the user's
 * chestDetailsWeight entries and clones the sample card for each match. The cards get no click
 * handler, and the background button only hides the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SRF;
using Selvoro;

public class ChestShowPanel : MonoBehaviour
{
    [Space(20)]
    public ChestItem chestItemMainSample;
    public Transform chestItemParent;
    public List<ChestItem> chestItems;

    [Space(20)]
    public Sprite[] chestImage;

    [Space(20)]
    public List<Chest> chest;
    public List<ChestDetail> chestDetail;
    public List<ChestDetailsWeight> chestDetailsWeight;

    [Space(20)]
    public Button chestChoicePanelBackgroundButton;

    private void Awake()
    {
        chestChoicePanelBackgroundButton.onClick.AddListener(this.ChestChoicePanelBackgroundButtonClick);
    }

    public void InitializePanel(int chestId)
    {
        // Every matching entry is added, so a duplicated Id yields several cards; no match leaves
        // the list empty and builds no card.
        chest.Clear();
        for (int i=0; i<SelvoroManager.Instance.userData.chest.Count; i++)
        {
            if(SelvoroManager.Instance.userData.chest[i].Id== chestId)
            {
                chest.Add(SelvoroManager.Instance.userData.chest[i]);
            }
        }

        chestDetail.Clear();
        // Details come from the filtered list, so only details for the requested chest Id are
        // looked at.
        chestDetail = Helper.GetChestDetailListFromChestList(chest);








        // Both bounds start at 0 and null tiers are skipped: tiers -10, 5, 20 give -10..20, while
        // tiers 5, 20 give 0..20.
        double minRewardTier = 0;
        double maxRewardTier = 0;

        for (int i = 0; i < SelvoroManager.Instance.userData.chestDetailsWeight.Count; i++)
        {
            if (minRewardTier > SelvoroManager.Instance.userData.chestDetailsWeight[i].RewardTier)
            {
                minRewardTier = SelvoroManager.Instance.userData.chestDetailsWeight[i].RewardTier.GetValueOrDefault();
            }

            if (maxRewardTier < SelvoroManager.Instance.userData.chestDetailsWeight[i].RewardTier)
            {
                maxRewardTier = SelvoroManager.Instance.userData.chestDetailsWeight[i].RewardTier.GetValueOrDefault();
            }
        }



        chestItemParent.transform.DestroyChildren();
        chestItems.Clear();

        decimal minWin, maxWin;

        for (int i = 0; i < chest.Count; i++)
        {
            GameObject instantiatedChestItem = Instantiate(chestItemMainSample.gameObject, chestItemParent.transform);
            instantiatedChestItem.name = $"ChestId: {chest[i].Id}";
            instantiatedChestItem.transform.SetParent(chestItemParent);
            instantiatedChestItem.transform.localPosition = Vector3.zero;

            ChestItem chestItem = instantiatedChestItem.GetComponent<ChestItem>();
            // Chest Id is a 1-based index into chestImage, so every Id must lie between 1 and
            // chestImage.Length.
            chestItem.chestImage.sprite = chestImage[chest[i].Id - 1];
            chestItem.chestNameText.text = chest[i].Name;

            double price = chest[i].Price.GetValueOrDefault();
            double rewardPercent = chest[i].RewardPercent.GetValueOrDefault();
            // RewardPercent 50 with tiers -10..20 gives 40 and 70.
            double minRewardPercent = rewardPercent + minRewardTier;
            double maxRewardPercent = rewardPercent + maxRewardTier;

            chestItem.winCoinEnterText.text = price.ToString();

            for (int j = 0; j < chestDetail.Count; j++)
            {
                if (chest[i].Id == chestDetail[j].IdChest)
                {
                    if (chestDetail[j].state == ChestDetail.State.Win)
                    {

                        if (chestDetail[j].IdMainUnit == 1)
                        {
                            double mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();

                            // Price 100, percents 40 and 70, and unit percent 60 give 24 and 42,
                            // shown as "42 - 24".
                            minWin = Math.Round((decimal)(price / 100.0 * minRewardPercent / 100.0 * mainUnitRewardPercent));
                            maxWin = Math.Round((decimal)(price / 100.0 * maxRewardPercent / 100.0 * mainUnitRewardPercent));

                            chestItem.winCoinLabelText.text = $"{maxWin} - {minWin}";
                            continue;

                        }

                        if (chestDetail[j].IdMainUnit == 2)
                        {
                            double mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();

                            // Gems here divide by 50, not by 10 as in ChestChoicePanel, so the two
                            // panels can show different gem ranges for one chest. Products 24 and
                            // 42 become 0.48 and 0.84, which round to 0 and 1 and show as "1 - 0".
                            minWin = Math.Round((decimal)(price / 100.0 * minRewardPercent / 100.0 * mainUnitRewardPercent) / 50);
                            maxWin = Math.Round((decimal)(price / 100.0 * maxRewardPercent / 100.0 * mainUnitRewardPercent) / 50);

                            chestItem.winGemLabelText.text = $"{maxWin} - {minWin}";
                            continue;
                        }

                        if (chestDetail[j].IdMainUnit == 3)
                        {
                            var mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();

                            // The ticket value uses the unshifted reward percent divided by 10:
                            // price 100, percent 50 and unit percent 60 give 3.
                            var minBonus = (price / 100.0 * rewardPercent / 100.0 * mainUnitRewardPercent) / 10;
                            minWin = Math.Round((decimal)(price / 100.0 * minRewardPercent / 100.0 * mainUnitRewardPercent));
                            maxWin = Math.Round((decimal)(price / 100.0 * maxRewardPercent / 100.0 * mainUnitRewardPercent));

                            chestItem.winTicketLabelText.text = $"{Mathf.Round((float)minBonus)}";

                            continue;
                        }

                        if (chestDetail[j].IdMainUnit == 4)
                        {
                            double mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();
                            SelvoroLog.Log($"{chest[i].Name}: {price}  {rewardPercent}  {mainUnitRewardPercent}");

                            var winRank = (price / 100.0 * rewardPercent / 100.0 * mainUnitRewardPercent) / 10;

                            // Shows the detail's unit percent itself, not a product with the
                            // price.
                            chestItem.winRankLabelText.text = $"{mainUnitRewardPercent}";

                            continue;
                        }
                    }
                    if (chestDetail[j].state == ChestDetail.State.Lose)
                    {
                        if (chestDetail[j].IdMainUnit == 4)
                        {
                            double mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();
                            SelvoroLog.Log($"{chest[i].Name}:  {price}  {rewardPercent}  {mainUnitRewardPercent}");

                            var winRank = (price / 100.0 * rewardPercent / 100.0 * mainUnitRewardPercent) / 10;

                            chestItem.loseRankLabelText.text = $"{mainUnitRewardPercent}";
                        }
                    }
                }
            }
            // Fixed level text, the same for every chest.
            chestItem.winLevelLabelText.text = "19-29";
            chestItem.loseLevelLabelText.text = "4-6";


            chestItems.Add(chestItem);
        }
    }

    /// <summary>
    /// Only hides the panel; nothing is cleared, so the cards stay until the next InitializePanel.
    /// </summary>
    public void ChestChoicePanelBackgroundButtonClick()
    {
        gameObject.SetActive(false);

    }
}
