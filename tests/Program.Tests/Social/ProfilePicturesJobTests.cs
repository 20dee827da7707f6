/*
 * Walks the player's path from the main menu through the profile and its edit page to the picture
 * gallery. It checks three picks against the server state: buying an unowned picture after a price
 * dialog, equipping an owned picture with no dialog, and being refused a priced picture once the
 * balance is spent. The gallery closes after each equip and is reopened from the same edit panel
 * each time.
 */
using System.Linq;
using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class ProfilePicturesJobTests : SocialSession
    {
        // The player's way to the gallery: the menu's profile picture, the profile's picture, the edit page's picture.
        [Fact]
        public void C9_the_gallery_buys_a_picture_and_equips_pictures()
        {
            Boot(Serve());
            PlayToMainMenu();
            UiManager.Instance.Panels.OfType<MainMenuPanel>().Single().menuItemProfileButton_InProfileImage.onClick.Invoke();
            Assert.True(Shows(PanelType.PanelUserProfile200));
            // A frame passes before the newly shown panel is cast and its button used.
            EngineHost.Step();
            ((UserProfilePanel)UiManager.Instance.ActivePanel).editProfileImageButton.onClick.Invoke();
            Assert.True(Shows(PanelType.PanelUserProfileEdit201));
            EngineHost.Step();
            var edit = (UserProfileEditPanel)UiManager.Instance.ActivePanel;
            edit.editProfileImageButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelUserProfilePicChoice203), Frames));
            var gallery = UiManager.Instance.ActivePanel.GetComponentInChildren<ProfilePicturesListView>();
            ProfilePicturesItemView fifth = null;
            // Item 5 starts unowned, which is what makes the confirm below ask for a price.
            Assert.True(EngineHost.RunUntil(() => (fifth = gallery.GetComponentsInChildren<ProfilePicturesItemView>().FirstOrDefault(v => v.ItemId == 5)) != null, Frames));
            Assert.False(fifth.IsOwned);
            EngineHost.Step();
            ButtonOf(fifth, "selectButton").onClick.Invoke();
            ButtonOf(gallery, "confirmButton").onClick.Invoke();
            // The price (10 gems) is asked first.
            Assert.True(EngineHost.RunUntil(() => DialogButton("بله") != null, Frames));
            DialogButton("بله").onClick.Invoke();
            // The server's avatar is checked first, then the client's copy of the user, so both
            // sides must agree on the new picture.
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Users[Me]["Avatar"]?.ToString()) == "avatars/5.png", Frames));
            Assert.True(EngineHost.RunUntil(() => SelvoroManager.Instance.userData.user.Avatar == "avatars/5.png", Frames));
            // The purchase leaves the wallet with IdMainUnit 2 at 0, which is why the third pick
            // below must be refused on balance.
            Assert.Equal(0, Locked(s => s.Wallets[Me].First(w => w["IdMainUnit"].GetValue<int>() == 2)["Amount"].GetValue<long>()));

            // The gallery closed on the equip; opened again, an owned picture is equipped at once, with no price asked.
            Assert.True(EngineHost.RunUntil(() => !gallery.gameObject.activeInHierarchy, Frames));
            edit.editProfileImageButton.onClick.Invoke();
            ProfilePicturesItemView second = null;
            var pictures = Object.FindFirstObjectByType<ProfilePicturesController>();
            EngineHost.Step();
            // The wait also needs IsBusy to be false, so the item is read only after the
            // controller has finished its work on the reopened gallery.
            Assert.True(EngineHost.RunUntil(() => !pictures.IsBusy
                && (second = gallery.GetComponentsInChildren<ProfilePicturesItemView>().FirstOrDefault(v => v.ItemId == 2 && v.IsOwned)) != null, Frames));
            ButtonOf(second, "selectButton").onClick.Invoke();
            // No dialog is answered here: confirming an owned picture goes straight to the server.
            ButtonOf(gallery, "confirmButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.Users[Me]["Avatar"]?.ToString()) == "avatars/2.png", Frames));

            // With its gems spent, another priced picture is refused for the balance, and the player is told so.
            Assert.True(EngineHost.RunUntil(() => !gallery.gameObject.activeInHierarchy, Frames));
            GameStart.Tap(edit.editProfileImageButton.gameObject);
            ProfilePicturesItemView sixth = null;
            Assert.True(EngineHost.RunUntil(() => !pictures.IsBusy && (sixth = gallery.GetComponentsInChildren<ProfilePicturesItemView>().FirstOrDefault(v => v.ItemId == 6)) != null, Frames));
            GameStart.Tap(ButtonOf(sixth, "selectButton").gameObject);
            GameStart.Tap(ButtonOf(gallery, "confirmButton").gameObject);
            UnityEngine.UI.Button yes = null;
            // Its price is asked once the dialog has come up.
            Assert.True(EngineHost.RunUntil(() => (yes = DialogButton("بله")) != null && !yes.GetComponentInParent<DialogPopup>().IsAnimating, Frames));
            GameStart.Tap(yes.gameObject);
            Assert.True(EngineHost.RunUntil(() => Toasted("موجودی کافی نیست."), Frames));
        }
    }
}
