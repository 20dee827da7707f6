using System.Collections.Generic;
using Xunit;

namespace Program.Tests.BoardGames
{
    // G14's rules on the device (MafiaLogic, as MafiaServerManager runs them through MafiaLogicInterface):
    // a night's shots, what each shooter reports, and the dead the next day reports.
    public sealed class MafiaRulesTests
    {
        // Roles in seat order (the logic's debug order): four citizens, a doctor, a mafia who holds the gun, a
        // sniper. Days pass without votes, each inquiry passes (all alive vote), until the night of the given day.
        static MafiaLogic AtNight(int day)
        {
            var logic = new MafiaLogic(new List<Mafia_Player.PlayerRole>
            {
                Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen,
                Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Doctor, Mafia_Player.PlayerRole.Mafia, Mafia_Player.PlayerRole.Sniper
            }, true);
            for (int i = 0; i < 1000 && !(logic.gameState == MafiaLogic.GameState.Night && logic.Day == day); i++)
                if (logic.gameState == MafiaLogic.GameState.Night) logic.EndNight();
                else if (logic.gameState == MafiaLogic.GameState.Inquiry)
                {
                    foreach (Mafia_Player p in logic.Players) logic.VoteForInquiry(p.Index);
                    Assert.True(logic.GetInquiryResult().IsCurrect);
                    logic.EndInquiry();
                }
                else logic.EndPlayerTurn((byte)logic.turn);
            Assert.Equal((MafiaLogic.GameState.Night, (byte)day), (logic.gameState, logic.Day));
            return logic;
        }

        [Fact]
        public void A_plain_mafia_shot_names_its_target_and_the_next_day_reports_the_nights_dead()
        {
            // After the two inquiries the town may hold, a night is followed by the day at once.
            MafiaLogic logic = AtNight(3);
            NightActionResult shot = logic.SubmitNightTarget(5, 1);
            Assert.True(shot.IsActDone);
            Assert.Equal(NightEffect.Killed, shot.Effect);
            Assert.Equal(new List<byte> { 1 }, shot.TargetsIndex);
            Assert.True(logic.EndNight());
            Assert.Equal(MafiaLogic.GameState.DayTalking, logic.gameState);
            Assert.Equal(Mafia_Player.PlayerHealthState.Dead, logic.Players[1].HealthState);
            Assert.Equal(new List<byte> { 1 }, logic.GetDeadPlayersAtNight());
        }

        [Fact]
        public void A_healed_target_survives_and_a_sniper_who_shoots_a_citizen_dies_and_his_cancel_says_so()
        {
            MafiaLogic logic = AtNight(1);
            NightActionResult first = logic.SubmitNightTarget(6, 2);
            NightActionResult cancel = logic.CancelNightTarget(6, 2);
            Assert.True(first.IsActDone);
            Assert.Equal(NightEffect.KilledBySniper, cancel.Effect);
            logic.SubmitNightTarget(6, 3);
            logic.SubmitNightTarget(5, 0);
            logic.SubmitNightTarget(4, 0);
            logic.EndNight();
            Assert.Equal(Mafia_Player.PlayerHealthState.Alive, logic.Players[0].HealthState);
            Assert.Equal(Mafia_Player.PlayerHealthState.Alive, logic.Players[2].HealthState);
            Assert.Equal(new List<byte> { 6 }, logic.GetDeadPlayersAtNight());
        }

        // Ends turns (an inquiry passes with every vote) until the condition holds.
        static void PlayUntil(MafiaLogic logic, System.Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++)
                if (logic.gameState == MafiaLogic.GameState.Night) logic.EndNight();
                else if (logic.gameState == MafiaLogic.GameState.Inquiry)
                {
                    foreach (Mafia_Player p in logic.Players) logic.VoteForInquiry(p.Index);
                    logic.GetInquiryResult();
                    logic.EndInquiry();
                }
                else logic.EndPlayerTurn((byte)logic.turn);
            Assert.True(done());
        }

        [Fact]
        public void A_day_vote_accuses_at_half_the_town_the_final_vote_executes_by_majority_and_the_town_wins_with_the_last_mafia()
        {
            // Four citizens and a mafia (seat 4).
            var logic = new MafiaLogic(new List<Mafia_Player.PlayerRole>
            {
                Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen,
                Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Mafia
            }, true);
            Mafia_Player mafia = logic.Players[4];
            for (int day = 1; day <= 2; day++)
            {
                PlayUntil(logic, () => logic.gameState == MafiaLogic.GameState.Vote && logic.turn == 4);
                Assert.Equal((byte)day, logic.Day);
                // Two of five alive accuse; a cancelled vote takes the accusation back.
                logic.VotingToPlayers(0);
                Assert.False(mafia.IsPlayerAccused);
                logic.VotingToPlayers(1);
                Assert.True(mafia.IsPlayerAccused);
                Assert.True(logic.CancelVote(1));
                Assert.False(mafia.IsPlayerAccused);
                logic.VotingToPlayers(1);
                PlayUntil(logic, () => logic.gameState == MafiaLogic.GameState.FinalVote);
                Assert.Equal(4, logic.turn);
                // The final vote needs a majority of the four others: two votes on day 1 leave him alive, three on day 2 take him.
                for (byte voter = 0; voter <= day; voter++) logic.VotingToPlayers(voter);
                PlayUntil(logic, () => logic.gameState != MafiaLogic.GameState.FinalVote);
                if (day == 1)
                {
                    Assert.Equal(MafiaLogic.GameState.Night, logic.gameState);
                    Assert.Equal(Mafia_Player.PlayerHealthState.Alive, mafia.HealthState);
                }
            }
            Assert.Equal(MafiaLogic.GameState.Execution, logic.gameState);
            logic.EndPlayerTurn(4);
            Assert.Equal(Mafia_Player.PlayerHealthState.Dead, mafia.HealthState);
            Assert.Equal((MafiaLogic.GameState.FinishGame, MafiaLogic.GameTeams.Good), (logic.gameState, logic.FinishGame));
        }

        [Fact]
        public void The_mafia_wins_when_its_shot_leaves_the_town_no_larger_than_itself()
        {
            MafiaLogic logic = new MafiaLogic(new List<Mafia_Player.PlayerRole>
            {
                Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Citizen, Mafia_Player.PlayerRole.Mafia
            }, true);
            PlayUntil(logic, () => logic.gameState == MafiaLogic.GameState.Night && logic.Day >= logic.dayAccessToTarget);
            Assert.True(logic.SubmitNightTarget(2, 0).IsActDone);
            Assert.Equal(MafiaLogic.GameTeams.None, logic.FinishGame);
            logic.EndNight();
            Assert.Equal((MafiaLogic.GameState.FinishGame, MafiaLogic.GameTeams.Bad), (logic.gameState, logic.FinishGame));
        }
    }
}
