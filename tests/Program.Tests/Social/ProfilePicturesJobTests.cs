using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class ProfilePicturesJobTests : SocialSession
    {
        [Fact]
        public void C9_the_gallery_equips_an_owned_picture()
        {
            Boot(Serve());
            PlayToMainMenu();
            UiManager.Instance.ShowPanel(PanelType.PanelUserProfilePicChoice203);
            var gallery = UiManager.Instance.ActivePanel.GetComponentInChildren<ProfilePicturesListView>();
            ProfilePicturesItemView second = null;
            Assert.True(EngineHost.RunUntil(() => (second = gallery.GetComponentsInChildren<ProfilePicturesItemView>().FirstOrDefault(v => v.ItemId == 2)) != null, Frames));
            EngineHost.Step();
            ButtonOf(second, "selectButton").onClick.Invoke();
            ButtonOf(gallery, "confirmButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Users[Me]["Avatar"]?.ToString()) == "avatars/2.png", Frames));
            Assert.True(EngineHost.RunUntil(() => SelvoroManager.Instance.userData.user.Avatar == "avatars/2.png", Frames));
        }
    }
}
