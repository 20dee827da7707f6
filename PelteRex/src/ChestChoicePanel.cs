/*
 * Builds a list of chest cards from a Game and lets the player pick one. InitializePanel derives
 * chest games, then chests, then chest details through Helper. It reads the reward-tier range from
 * the user data and clones chestItemMainSample once per chest, filling each card's labels with
 * reward ranges computed from price and percentages. Each card's button calls
 * ChestItemButtonClick, which checks the chest price against the user's amount for main unit 1. If
 * the chest is affordable, it passes the chest Id to the callback registered through SetCallback
 * and hides the panel; tapping the background hides the panel without calling back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SRF;
using Selvoro;

public class ChestChoicePanel : MonoBehaviour
{
    [Space(20)]
    public ChestItem chestItemMainSample;
    public Transform chestItemParent;
    public List<ChestItem> chestItems;

    [Space(20)]
    public Sprite[] chestImage;

    [Space(20)]
    public List<ChestGame> chestGame;
    public List<Chest> chest;
    public List<ChestDetail> chestDetail;
    public List<ChestDetailsWeight> chestDetailsWeight;

    [Space(20)]
    public Button chestChoicePanelBackgroundButton;
    /// <summary>
    /// Set by SetCallback and receives the chosen chest Id; while it is null, the ?.Invoke in
    /// ChestItemButtonClick does nothing but the panel still hides.
    /// </summary>
    private Action<int> jobCompletedCallback;

    private void Awake()
    {
        // Registered once in Awake, so repeated InitializePanel calls do not add more background
        // listeners.
        chestChoicePanelBackgroundButton.onClick.AddListener(this.ChestChoicePanelBackgroundButtonClick);
    }

    public void InitializePanel(Game game)
    {
        // Each list is built from the one before it (game to chest games, chest games to chests,
        // chests to details), so these three steps must run in this order.
        chestGame.Clear();
        chestGame = Helper.GetChestGameListFromGame(game);
        SelvoroLog.Info($"chestGame:   {Serializer.Serialize(chestGame)}");

        chest.Clear();
        chest = Helper.GetChestListFromChestGameList(chestGame);
        SelvoroLog.Info($"chest:   {Serializer.Serialize(chest)}");

        chestDetail.Clear();
        chestDetail = Helper.GetChestDetailListFromChestList(chest);
        SelvoroLog.Info($"chestDetail:   {Serializer.Serialize(chestDetail)}");




        // Both bounds start at 0, so minRewardTier ends as the lowest tier or 0, whichever is
        // smaller, and maxRewardTier as the highest tier or 0, whichever is larger. Entries with a
        // null RewardTier fail both lifted comparisons and are skipped. Tiers -10, 5, 20 give
        // -10..20, while tiers 5, 20 give 0..20.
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
        SelvoroLog.Info($"min: {minRewardTier}  max: {maxRewardTier}  chestDetailsWeight: {Serializer.Serialize(SelvoroManager.Instance.userData.chestDetailsWeight)}");


        // Removes the previous cards and empties the list, so calling InitializePanel again
        // rebuilds the cards rather than adding to them.
        chestItemParent.transform.DestroyChildren();
        chestItems.Clear();

        decimal minWin , maxWin ;

        for (int i = 0; i < chest.Count; i++)
        {
            GameObject instantiatedChestItem = Instantiate(chestItemMainSample.gameObject, chestItemParent.transform);
            instantiatedChestItem.name = $"ChestId: {chest[i].Id}";
            instantiatedChestItem.transform.SetParent(chestItemParent);
            instantiatedChestItem.transform.localPosition = Vector3.zero;

            ChestItem chestItem = instantiatedChestItem.GetComponent<ChestItem>();
            // Chest Ids are used as 1-based indexes into chestImage: Id 1 takes the first sprite,
            // and every Id must lie between 1 and chestImage.Length.
            chestItem.chestImage.sprite = chestImage[chest[i].Id - 1];
            chestItem.chestNameText.text = chest[i].Name;

            double price = chest[i].Price.GetValueOrDefault();
            double rewardPercent = chest[i].RewardPercent.GetValueOrDefault();
            // The tier range shifts the chest's own reward percent: RewardPercent 50 with tiers
            // -10..20 gives 40 and 70.
            double minRewardPercent = rewardPercent + minRewardTier;
            double maxRewardPercent = rewardPercent + maxRewardTier;

            chestItem.winCoinEnterText.text = price.ToString();

            // Scans every detail for this chest. A detail's IdMainUnit picks which label it fills,
            // and continue moves on to the next detail once one is handled. If several details
            // match the same unit, the last one sets the label.
            for (int j = 0; j < chestDetail.Count; j++)
            {
                if (chest[i].Id == chestDetail[j].IdChest)
                {
                    if (chestDetail[j].state == ChestDetail.State.Win)
                    {

                        if (chestDetail[j].IdMainUnit == 1)
                        {
                            double mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();

                            // Coin range is price × percent/100 × unit percent/100. Price 100,
                            // percents 40 and 70, and unit percent 60 give 24 and 42, shown as "42
                            // - 24" with the larger value first. Math.Round on decimal rounds
                            // halves to the even neighbour.
                            minWin = Math.Round((decimal)(price / 100.0 * minRewardPercent / 100.0 * mainUnitRewardPercent));
                            maxWin = Math.Round((decimal)(price / 100.0 * maxRewardPercent / 100.0 * mainUnitRewardPercent));

                            chestItem.winCoinLabelText.text = $"{maxWin} - {minWin}";
                            continue;

                        }

                        if (chestDetail[j].IdMainUnit == 2)
                        {
                            double mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();

                            // Gems use the same product divided by 10: the example above gives 2.4
                            // and 4.2, which round to 2 and 4 and show as "4 - 2".
                            minWin = Math.Round((decimal)(price / 100.0 * minRewardPercent / 100.0 * mainUnitRewardPercent) / 10);
                            maxWin = Math.Round((decimal)(price / 100.0 * maxRewardPercent / 100.0 * mainUnitRewardPercent) / 10);

                            chestItem.winGemLabelText.text = $"{maxWin} - {minWin}";
                            continue;
                        }

                        if (chestDetail[j].IdMainUnit == 3)
                        {
                            var mainUnitRewardPercent = chestDetail[j].MainUnitRewardPercent.GetValueOrDefault();

                            // The ticket label uses only the chest's own reward percent, with no
                            // tier shift, divided by 10: price 100, percent 50 and unit percent 60
                            // give 3.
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

                            // The rank label shows the detail's unit percent itself, not a product
                            // with the price.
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

                            // The lose rank label likewise shows the raw unit percent of the Lose
                            // detail for main unit 4.
                            chestItem.loseRankLabelText.text = $"{mainUnitRewardPercent}";
                        }
                    }
                }
            }
            // Level ranges are fixed text, the same for every chest.
            chestItem.winLevelLabelText.text = "19-29";
            chestItem.loseLevelLabelText.text = "4-6";





            // Copying i makes each lambda capture its own index; capturing the loop variable
            // directly would give every button the final value chest.Count. The lambda reads the
            // chest field when clicked, not when built.
            int chestIndex = i;
            chestItem.chestItemButton.onClick.AddListener(() => ChestItemButtonClick(chest[chestIndex].Id));
            chestItems.Add(chestItem);
        }
    }

    /// <summary>
    /// Looks up the price in userData.chest, not in the chest list built from the game, and the
    /// user's amount for main unit 1. Both searches stop at the first match, and a match must exist
    /// because the index is used right after each loop.
    /// </summary>
    public void ChestItemButtonClick(int chestId)
    {
        byte i = 0;

        for (i = 0; i < SelvoroManager.Instance.userData.chest.Count; i++)
        {
            if (SelvoroManager.Instance.userData.chest[i].Id == chestId)
            {
                break;
            }
        }

        byte j = 0;

        for (j = 0; j < SelvoroManager.Instance.userData.userMainUnit.Count; j++)
        {
            if (SelvoroManager.Instance.userData.userMainUnit[j].IdMainUnit == 1)
            {
                break;
            }
        }


        // A null Price or Amount makes the lifted comparison false, so the chest counts as
        // unaffordable. The callback runs before the panel hides, so a handler still sees it
        // active.
        if (SelvoroManager.Instance.userData.chest[i].Price <= SelvoroManager.Instance.userData.userMainUnit[j].Amount)
        {
            jobCompletedCallback?.Invoke(chestId);
            gameObject.SetActive(false);


        }
        else
        {
            SelvoroLog.Info("Not enough coins to select this chest.");
        }

    }

    public void SetCallback(Action<int> callback)
    {
        jobCompletedCallback = callback;
    }

    /// <summary>
    /// Hides the panel without invoking the callback, so the caller gets no chest Id.
    /// </summary>
    public void ChestChoicePanelBackgroundButtonClick()
    {
        gameObject.SetActive(false);

    }
}
