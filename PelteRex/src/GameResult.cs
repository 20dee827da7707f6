/*
 * Serializable record of one player's result in a room: chair, rank, level, score, outcome state
 * and prizes earned. The constructor sets up the prize list empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameResult
{
        /// <summary>
        /// Stored as a byte; None is 0, which is the default state of a new result.
        /// </summary>
        public enum State : byte
        {
                None ,
                Win=1,
                Lose=2,
                Draw=3
        }
        public long Id;
        public long RoomId;
        public int? UserId;
        public byte? ChairNumber;
        public int? Rank;//رتبه کاربر  1-N
        public int? Level;
        public long? Score;//امتیاز کاربر
        public GameResult.State GameState;
        public DateTime? InsertDateTime;
        public int? GameId;
        public int? StandingPriority;
        public bool IsLottery;
        public List<PrizeGameResult> prizeGameResults;
        
        public GameResult()
        {
                prizeGameResults = new();
        }
}
