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
    }
}
