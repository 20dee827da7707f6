/*
 * Static lookups over the chest data held in SelvoroManager.Instance.userData, plus two display
 * helpers. The three chest methods chain together: a game leads to its ChestGame links, the links
 * lead to Chest records, and the chests lead to ChestDetail records. Each of them returns null on
 * null input and does not remove duplicates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;


public class Helper   
{
    public static List<ChestGame> GetChestGameListFromGame(Game game)
    {
        if (game == null)
        {
            return null;
        }
        List<ChestGame> chestGames = new List<ChestGame>();
        for (int i = 0; i < SelvoroManager.Instance.userData.chestGame.Count; i++)
        {
            // A link is kept only if its GameId equals game.Id and its ChestId is set. Links with
            // a null GameId are skipped before the comparison.
            if (SelvoroManager.Instance.userData.chestGame[i].GameId != null)
            {
                if (SelvoroManager.Instance.userData.chestGame[i].GameId == game.Id)
                {
                    if (SelvoroManager.Instance.userData.chestGame[i].ChestId != null)
                    {
                        chestGames.Add(SelvoroManager.Instance.userData.chestGame[i]);
                    }
                }
            }
        }

        return chestGames;
    }
    public static List<Chest> GetChestListFromChestGameList(List<ChestGame> chestGame)
    {
        if (chestGame == null)
        {
            return null;
        }

        List<Chest> chests = new List<Chest>();
        // Because of the nested loops, a chest is added once per matching link: two links with the
        // same ChestId add that chest twice. The result follows the order of userData.chest, not
        // the order of the input.
        for (int i = 0; i < SelvoroManager.Instance.userData.chest.Count; i++)
        {
            for (int j = 0; j < chestGame.Count; j++)
            {
                if (SelvoroManager.Instance.userData.chest[i].Id == chestGame[j].ChestId)
                {
                    chests.Add(SelvoroManager.Instance.userData.chest[i]);
                }
            }
        }
        return chests;
    }
    public static List<ChestDetail> GetChestDetailListFromChestList(List<Chest> chest)
    {
        if (chest == null)
        {
            return null;
        }
        List<ChestDetail> chestDetails = new List<ChestDetail>();
        // Works the same way as the chest lookup. A detail is added once per chest whose Id
        // matches its IdChest, in the order of userData.chestDetail.
        for (int i = 0; i < SelvoroManager.Instance.userData.chestDetail.Count; i++)
        {
            for (int j = 0; j < chest.Count; j++)
            {
                if (SelvoroManager.Instance.userData.chestDetail[i].IdChest == chest[j].Id)
                {
                    chestDetails.Add(SelvoroManager.Instance.userData.chestDetail[i]);
                }
            }
        }
        return chestDetails;

    }
    public static string GetFarsiGameName(int gameId)
    {
        // Ids come in pairs that share one name: 1 and 2, up through 25 and 26, then 33 and 34.
        // Ids 27 to 32 and any other id return an empty string.
        switch (gameId)
        {
            case 1: return "دوز";
            case 2: return "دوز";
            case 3: return "مار و پله";
            case 4: return "مار و پله";
            case 5: return "منچ";
            case 6: return "منچ";
            case 7: return "تخته نرد";
            case 8: return "تخته نرد";
            case 9: return "حکم";
            case 10: return "حکم";
            case 11: return "شلم";
            case 12: return "شلم";
            case 13: return "اسپید";
            case 14: return "اسپید";
            case 15: return "بی دل";
            case 16: return "بی دل";
            case 17: return "چهاربرگ";
            case 18: return "چهاربرگ";
            case 19: return "ریم";
            case 20: return "ریم";
            case 21: return "21";
            case 22: return "21";
            case 23: return "هفت خبیث";
            case 24: return "هفت خبیث";
            case 25: return "اونو";
            case 26: return "اونو";
            case 33: return "مافیا";
            case 34: return "مافیا";

            default: return "";
        }
    }

    public static string FormatNumber<T>(T number)
    {
        if (number == null)
        {
            return "0";
        }

        // Convert.ToDecimal throws for values it cannot convert, such as non-numeric strings. The
        // format keeps up to 16 decimals and drops trailing zeros in invariant culture, so 12.50
        // gives "12.5" and 3.0 gives "3".
        decimal decimalValue = Convert.ToDecimal(number);
        return decimalValue.ToString("0.################", CultureInfo.InvariantCulture);
    }
}
