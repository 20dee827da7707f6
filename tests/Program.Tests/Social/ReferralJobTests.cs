/*
 * Opens the invite dashboard from the daily reward panel after a second user, created through
 * Peer, has registered with the player's referral code. It waits until the dashboard shows that
 * code and its claim button is enabled, then claims and checks the server wallet and the system
 * clipboard.
 */
using System.Linq;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class ReferralJobTests : SocialSession
    {
        [Fact]
        public void C5_the_invite_dashboard_shows_the_code_claims_an_invite_and_copies_the_code()
        {
            Boot(Serve());
            PlayToMainMenu();
            string code = SelvoroManager.Instance.userData.user.ReferralCode;
            // The peer registers before the dashboard is opened, so the invite already exists when
            // the dashboard loads.
            new Peer(server, "invited", code);
            MainMenuPanel menu = UiManager.Instance.Panels.OfType<MainMenuPanel>().Single();
            menu.dailyRewardButton.onClick.Invoke();
            EngineHost.Step();
            var rewards = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            GameStart.Tap(rewards.inviteFriendButton.gameObject);
            var referral = rewards.inviteFriendPanel.GetComponent<ReferralController>();
            var claim = ButtonOf(referral, "claimButton");
            Assert.True(EngineHost.RunUntil(() => referral.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>(true)
                .Any(t => t.name == "myReferralCodeText" && t.text.Contains(code)) && claim.interactable, Frames));
            // The balance is read just before the claim, so the check below expects exactly this
            // value plus 500, whatever earlier rewards added.
            long coins = Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 1)["Amount"].GetValue<long>());
            claim.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 1)["Amount"].GetValue<long>()) == coins + 500, Frames));
            ButtonOf(referral, "copyCodeButton").onClick.Invoke();
            Assert.Contains(code, GUIUtility.systemCopyBuffer);
        }
    }
}
