/*
 * Serializable per-device client state: rate-us prompt counters, lottery phone prompt tracking,
 * per-game tutorial flags, chat identifiers, and snapshots of server and client UTC time with
 * their difference.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

[Serializable]
public class LocalData
{
    public bool rateUs;
    public int rateUsLaterCounter;
    public int rateUsGamePlayedCounter;
    public int lotteryPhonePromptDisplayCount;
    public int lotteryPhonePromptResetLotteryId = -1;

    /// <summary>
    /// One entry per game id; nothing here stops duplicates.
    /// </summary>
    public List<GameTutorial> gameTutorial = new();

    [Serializable]
    public class GameTutorial
    {
        public bool seenGameInfoPanelTutorial;
        public int gameId = -1;
    }
    
    public GoftinoData goftinodata;

    [Serializable]
    public class GoftinoData
    {
        public string userId = "";
        public string chatId = "";
    }
    
    public DateTime serverUtcNow;
    public DateTime clientUtcNow;

    /// <summary>
    /// The difference between server and client time.
    /// </summary>
    public TimeSpan timeSpan;

}
