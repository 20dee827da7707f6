/*
 * End-to-end tests that drive the game's own panels against the test server. Each test sets up the
 * server with Serve, sometimes seeds users into server.State, then boots the game with Boot. It
 * presses buttons through their onClick events and steps or runs the engine until a panel shows.
 * It then checks both the client's user data and the records the server stored. Panel and Part
 * find panels and their child controls by type and by field name, and Press clicks and advances
 * one frame. LogOut, OpenProfile and ToCodePanel chain these into the player's menu paths, and
 * every read of server.State happens inside a lock on its Gate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using ProgramStart;
using Program.Tests.Start;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Accounts
{
    // S4-S7: signing in, the first profile, editing it, and the profiles, from the start as the player does.
    public sealed class AccountTests : StartSession
    {
        /// <summary>
        /// Takes the first panel of type T among all of UiManager's panels, whether or not it is
        /// showing; First throws when none exists, so a missing panel type fails the test right
        /// here.
        /// </summary>
        static T Panel<T>() where T : PanelBase => UiManager.Instance.Panels.OfType<T>().First();

        // A serialized field's object in the scene: the panel's child named after the field.
        static T Part<T>(Component panel, string field) where T : Component => panel.transform.Find(field).GetComponent<T>();

        /// <summary>
        /// Read again on every use, so after a sign-in or a new boot it gives the user the game
        /// holds at that moment, not the one from before.
        /// </summary>
        static User Me => SelvoroManager.Instance.userData.user;

        /// <summary>
        /// Reads one field of a stored user while holding the state's lock and deep-clones it, so
        /// the value the assertion looks at is a copy taken inside the lock; the ?. makes it null
        /// when Get gives null, which the tests use to assert that nothing was stored.
        /// </summary>
        JsonNode Stored(int userId, string field) { lock (server.State.Gate) return ServerState.Get(server.State.Users[userId], field)?.DeepClone(); }

        /// <summary>
        /// The engine step after the click lets the frame run, so a Shows check right after Press
        /// sees the result; clicks that start a server request use onClick.Invoke directly and wait
        /// with RunUntil instead.
        /// </summary>
        static void Press(Button button)
        {
            button.onClick.Invoke();
            EngineHost.Step();
        }

        // The player's way from the main menu to the sign-in screen: the menu, its settings item, log out.
        static void LogOut()
        {
            MainMenuPanel menu = Panel<MainMenuPanel>();
            Press(menu.menuButton);
            Press(menu.menuItemSettingButton);
            // Each path step is asserted on its own, so a changed menu fails at the step that
            // broke instead of somewhere later.
            Assert.True(Shows(PanelType.Panel_Setting));
            Press(Panel<PanelSettingApplication>().BtnLogOutAccount);
            Assert.True(Shows(PanelType.PanelLogin11));
        }

        // The player's way from the main menu to the own profile: the menu, then its profile item.
        static void OpenProfile()
        {
            Press(Panel<MainMenuPanel>().menuButton);
            Press(Panel<MainMenuPanel>().menuItemProfileButton);
        }

        // Logged out, the sign-in screen's login button opens the code panel.
        static OtpPanel ToCodePanel()
        {
            // LogOut starts at the main menu, so the caller must already have played to it.
            LogOut();
            Press(Part<Button>(Panel<PanelFirstPanel>(), "btnLogin"));
            Assert.True(Shows(PanelType.PanelGetOtpCode12));
            return Panel<OtpPanel>();
        }

        // A phone number or an e-mail address typed into the code panel, and the code asked for.
        static void AskForCode(OtpPanel otp, string field, string contact)
        {
            Part<InputField>(otp, field).text = contact;
            // No step follows, because the request is answered over later frames; callers wait
            // with RunUntil for the verify panel, or run a fixed number of frames when nothing
            // should change.
            otp.btnVerify.onClick.Invoke();
        }

        /// <summary>
        /// Runs once for a phone number and once for an e-mail; kind is the prefix of the key the
        /// server keeps sent codes under, as in phone:09121234567.
        /// </summary>
        [Theory]
        [InlineData("InputPhone", "09121234567", "phone")]
        [InlineData("InputEmail", "player@example.com", "email")]
        public void S4_signs_in_with_a_one_time_code_names_itself_and_boots_again(string field, string contact, string kind)
        {
            Boot(Serve());
            PlayToMainMenu();
            // The guest account made by the first boot, kept to prove that the code sign-in ends
            // in a different account.
            int guest = Me.Id;
            OtpPanel otp = ToCodePanel();
            Assert.Null(SelvoroManager.Instance.userData.token);
            AskForCode(otp, field, contact);
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelVerifyOtp14), Frames));
            // The extra step after the panel shows gives it a frame to set up before its fields
            // are found and filled.
            EngineHost.Step();
            VerifyOtpCode verify = Panel<VerifyOtpCode>();
            // The code comes from the test server's record of what it sent to this contact, so the
            // test needs no real message.
            Part<InputField>(verify, "inputOtp").text = server.SentCode(kind + ":" + contact).ToString();
            Press(Part<Button>(verify, "btnVerifyOtp"));
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelUserProfilePicChoice203), Frames));
            EngineHost.Step();
            Press(Panel<UserProfilePicChoicePanel>().closeButton);
            Assert.True(Shows(PanelType.PanelProfileUpdateUsername204));
            UserProfileUpdateUsernamePanel name = Panel<UserProfileUpdateUsernamePanel>();
            // Typed with an underscore, the name is stored and shown as otpplayer1, as the
            // assertions below check.
            name.usernameInputField.text = "otp_player1";
            name.setButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelFirstLoading10), Frames));
            PlayToMainMenu();
            Assert.NotEqual(guest, Me.Id);
            Assert.Equal(contact, kind == "phone" ? Me.PhoneNumber : Me.Email);
            Assert.Equal("otpplayer1", Me.Username);
            Assert.Equal("otpplayer1", Stored(Me.Id, "Username")?.ToString());
            // A fresh boot on this device signs in with the new account.
            int id = Me.Id;
            GameStart.Unload();
            // The same server is passed again, so the account made above is still in its state for
            // the new boot to find.
            Boot(server);
            PlayToMainMenu();
            Assert.Equal(id, Me.Id);
            Assert.Equal("otpplayer1", Me.Username);
        }

        [Fact]
        public void S4_an_empty_or_invalid_field_asks_nothing_and_a_wrong_code_signs_no_one_in()
        {
            Boot(Serve());
            PlayToMainMenu();
            // The guest id comes from the token here, because the token is what the loop below
            // watches stay null after each wrong code.
            int guest = SelvoroManager.Instance.userData.token.UserId;
            OtpPanel otp = ToCodePanel();
            // An empty text, a short number and an address without a domain; the field is picked
            // by whether the text holds @, so player@ goes to the e-mail field, and the typed text
            // labels a failed assert.
            foreach (string typed in new[] { "", "0912", "player@" })
            {
                AskForCode(otp, typed.Contains('@') ? "InputEmail" : "InputPhone", typed);
                // A condition that never holds makes RunUntil simply run 30 frames, giving a
                // wrongly accepted request time to change the panel.
                EngineHost.RunUntil(() => false, 30);
                Assert.True(Shows(PanelType.PanelGetOtpCode12), typed);
            }
            // The refused entries must have written the game's error text to the log.
            Assert.True(Logged("خطایی بوجودآمده است."));
            // Typed without its leading zero, the number is still stored under 09121234567, as the
            // SentCode key two lines down shows.
            AskForCode(otp, "InputPhone", "9121234567");
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelVerifyOtp14), Frames));
            EngineHost.Step();
            VerifyOtpCode verify = Panel<VerifyOtpCode>();
            int code = server.SentCode("phone:09121234567");
            // Three wrong codes: the sent code plus one, the code without its first digit, and
            // nothing. A sent 4821 gives 4822 and 821, and 9999 gives 1000 rather than 10000 so
            // the number keeps four digits.
            foreach (string wrong in new[] { (code == 9999 ? 1000 : code + 1).ToString(), code.ToString().Substring(1), "" })
            {
                Part<InputField>(verify, "inputOtp").text = wrong;
                Press(Part<Button>(verify, "btnVerifyOtp"));
                EngineHost.RunUntil(() => false, 30);
                Assert.True(Shows(PanelType.PanelVerifyOtp14), wrong);
                // A wrong code must sign no one in, so the token stays null.
                Assert.Null(SelvoroManager.Instance.userData.token);
            }
            Part<InputField>(verify, "inputOtp").text = code.ToString();
            Press(Part<Button>(verify, "btnVerifyOtp"));
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelUserProfilePicChoice203), Frames));
            // The right code then gives a token for an account other than the first boot's guest.
            Assert.NotEqual(guest, SelvoroManager.Instance.userData.token.UserId);
        }

        [Fact]
        public void S5_a_new_player_picks_avatar_name_and_gender_then_enters_as_guest_and_names_itself()
        {
            Boot(Serve());
            // A fresh server and device boot straight into the first-profile panel (207) instead
            // of the main menu.
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelProfileFirstUpdate207), Frames));
            EngineHost.Step();
            UserProfileFirstUpdatePanel first = Panel<UserProfileFirstUpdatePanel>();
            // The player taps the second avatar until it shows as chosen (its listener comes once the first avatar's download ends).
            Assert.True(EngineHost.RunUntil(() => { first.userProfilePicChoice[1].avatarSelectButton.onClick.Invoke(); return first.userProfilePicChoice[1].selected; }, Frames));
            first.nameInputField.text = "Sara";
            first.setButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => !first.gameObject.activeSelf, Frames));
            PlayToMainMenu();
            int id = Me.Id;
            Assert.Equal("Sara", Stored(id, "Name")?.ToString());
            // Index 1 in userProfilePicChoice is stored as avatars/2.png, so the stored file
            // number is one more than the choice's index.
            Assert.Equal("avatars/2.png", Stored(id, "Avatar")?.ToString());
            Assert.Equal("2", Stored(id, "Gender")?.ToString());

            LogOut();
            Press(Part<Button>(Panel<PanelFirstPanel>(), "btnStartGuest"));
            Assert.True(Shows(PanelType.PanelGuest15));
            // The guest login on the same device gives back the account made above, which the id
            // check below proves.
            Panel<PanelGuest>().guestLoginButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelUserProfilePicChoice203), Frames));
            EngineHost.Step();
            Press(Panel<UserProfilePicChoicePanel>().closeButton);
            UserProfileUpdateUsernamePanel name = Panel<UserProfileUpdateUsernamePanel>();
            name.usernameInputField.text = "sara_2026!";
            // Setting the text already filters it before any request: sara_2026! reads back as
            // sara2026.
            Assert.Equal("sara2026", name.usernameInputField.text);
            name.setButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelFirstLoading10), Frames));
            PlayToMainMenu();
            Assert.Equal(id, Me.Id);
            Assert.Equal("sara2026", Stored(id, "Username")?.ToString());
        }

        [Fact]
        public void S5_a_taken_username_is_refused_and_the_sign_in_goes_on()
        {
            Serve();
            // A second user is seeded with taken1 before the game boots, so the name is already
            // taken when the player asks for it.
            lock (server.State.Gate) server.State.NewUser("other-device")["Username"] = "taken1";
            Boot(server);
            PlayToMainMenu();
            string mine = Me.Username;
            LogOut();
            Press(Part<Button>(Panel<PanelFirstPanel>(), "btnStartGuest"));
            Panel<PanelGuest>().guestLoginButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelUserProfilePicChoice203), Frames));
            EngineHost.Step();
            Press(Panel<UserProfilePicChoicePanel>().closeButton);
            UserProfileUpdateUsernamePanel name = Panel<UserProfileUpdateUsernamePanel>();
            name.usernameInputField.text = "taken1";
            name.setButton.onClick.Invoke();
            // The refusal shows the panel's error text and leaves the stored username unchanged;
            // the two checks after it show the sign-in still goes on to the loading panel.
            Assert.True(EngineHost.RunUntil(() => name.ErrorText.enabled, Frames));
            Assert.Equal(mine, Stored(Me.Id, "Username")?.ToString());
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelFirstLoading10), Frames));
        }

        // A new account keeps its first profile (207) and comes to the referral code panel (208), a frame after it shows.
        static UserProfileReferralCodePanel ToReferralCode()
        {
            // Only a freshly booted new account reaches 207, so the caller must boot a fresh
            // server and must not call PlayToMainMenu first.
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelProfileFirstUpdate207), Frames));
            EngineHost.Step();
            Panel<UserProfileFirstUpdatePanel>().setButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelProfileReferralCode208), Frames));
            EngineHost.Step();
            return Panel<UserProfileReferralCodePanel>();
        }

        [Fact]
        public void S6_a_wrong_or_own_referral_code_a_number_of_another_account_and_a_wrong_code_are_refused()
        {
            Serve();
            // Another account already holds 09350000000, so binding it later must be refused with
            // 1103.
            lock (server.State.Gate) server.State.NewUser("taken-device")["PhoneNumber"] = "09350000000";
            Boot(server);
            UserProfileReferralCodePanel referral = ToReferralCode();
            // Empty and unknown codes expect 2030, and the player's own referral code expects
            // 2031; each is compared with its Persian text from ReferralErrorParser.ToFa.
            foreach (var (code, message) in new[] { ("", 2030), ("NOSUCH1", 2030), (Me.ReferralCode, 2031) })
            {
                // Cleared first so the wait below sees only this attempt's message; otherwise the
                // previous identical 2030 text would pass at once.
                referral.referralCodeMessage.text = "";
                referral.referralCodeInputField.text = code;
                referral.confirmButton.onClick.Invoke();
                Assert.True(EngineHost.RunUntil(() => referral.referralCodeMessage.text != "", Frames), code);
                Assert.Equal(ReferralErrorParser.ToFa(message), referral.referralCodeMessage.text);
                Assert.True(Shows(PanelType.PanelProfileReferralCode208));
            }
            // None of the refused codes may have recorded an invite for the player.
            lock (server.State.Gate) Assert.False(server.State.Invites.ContainsKey(Me.Id));
            referral.cancelButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));

            OpenProfile();
            Press(Panel<UserProfilePanel>().userEditProfileButton);
            Press(Panel<UserProfileEditPanel>().editProfilePhoneNumberButton);
            // The bind panel is taken as UiManager's active panel right after the press, and its
            // controls are then found by name.
            PanelBase bind = UiManager.Instance.ActivePanel;
            Text phoneMessage = Part<Text>(bind, "phoneNumberMessageText"), otpMessage = Part<Text>(bind, "otpMessageText");
            Part<InputField>(bind, "phoneNumberInputField").text = "09350000000";
            Part<Button>(bind, "phoneNumberGetOtpButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => phoneMessage.text == AuthV2Error.ToFa(1103), Frames));
            // No code was sent to the taken number; SentCode gives 0 for a contact that got none,
            // which the waits below rely on with != 0.
            Assert.Equal(0, server.SentCode("phone:09350000000"));
            Part<InputField>(bind, "phoneNumberInputField").text = "09351112244";
            Part<Button>(bind, "phoneNumberGetOtpButton").onClick.Invoke();
            // The player types the code once the panel takes it (the answer to the request has come).
            Assert.True(EngineHost.RunUntil(() => server.SentCode("phone:09351112244") != 0 && Part<Button>(bind, "verifyOtpButton").interactable, Frames));
            int sent = server.SentCode("phone:09351112244");
            // A wrong code made as in S4; it must show 1106, keep the panel open and leave no
            // number stored on either side.
            Part<InputField>(bind, "otpInputField").text = (sent == 9999 ? 1000 : sent + 1).ToString();
            Part<Button>(bind, "verifyOtpButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => otpMessage.text == AuthV2Error.ToFa(1106), Frames));
            Assert.True(bind.gameObject.activeSelf);
            Assert.Null(Stored(Me.Id, "PhoneNumber"));
            Assert.Null(Me.PhoneNumber);
        }

        [Fact]
        public void S6_enters_a_referral_code_edits_the_profile_and_binds_a_phone_and_an_email()
        {
            Serve();
            JsonObject referrer;
            lock (server.State.Gate) referrer = server.State.NewUser("referrer-device");
            Boot(server);
            UserProfileReferralCodePanel referral = ToReferralCode();
            // The referrer's code typed in lower case is still accepted, so the code is matched
            // without regard to case.
            referral.referralCodeInputField.text = referrer["ReferralCode"].ToString().ToLowerInvariant();
            referral.confirmButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(AtMainMenu, Frames));
            // The server records the invite under the new player's id, holding the referrer's id.
            lock (server.State.Gate) Assert.Equal(referrer["Id"].GetValue<int>(), server.State.Invites[Me.Id]["referrerId"].GetValue<int>());

            OpenProfile();
            Assert.True(Shows(PanelType.PanelUserProfile200));
            Press(Panel<UserProfilePanel>().userEditProfileButton);
            Assert.True(Shows(PanelType.PanelUserProfileEdit201));
            UserProfileEditPanel edit = Panel<UserProfileEditPanel>();
            edit.nameInputField.text = "Nima";
            edit.bioInputField.text = "Plays backgammon";
            GameStart.Tap(edit.genderManToggle.gameObject);
            // Dropdown indexes, not values: year 70 gives 1370, month 4 the fifth month and day 9
            // the tenth day, which is 1370-05-10 in the Persian calendar and is stored as
            // 1991-08-01.
            foreach (var (dropdown, value) in new[] { ("yearDropdown", 70), ("monthDropdown", 4), ("dayDropdown", 9) })
                Part<Dropdown>(edit.persianDatePicker, dropdown).value = value;
            edit.editProfileSaveButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Shows(PanelType.PanelUserProfile200), Frames));
            Assert.Equal("Nima", Stored(Me.Id, "Name")?.ToString());
            Assert.Equal("Plays backgammon", Stored(Me.Id, "Description")?.ToString());
            // Tapping the man toggle stores gender 1.
            Assert.Equal("1", Stored(Me.Id, "Gender")?.ToString());
            Assert.Equal(new System.Globalization.PersianCalendar().ToDateTime(1370, 5, 10, 0, 0, 0, 0), Me.BirthDate);
            Assert.StartsWith("1991-08-01", Stored(Me.Id, "BirthDate")?.ToString());

            // Phone and e-mail go the same way; each row names the contact and the edit panel's
            // open button, input field and send button.
            foreach (var (kind, contact, open, field, send) in new[] { ("phone", "09351112233", "editProfilePhoneNumberButton", "phoneNumberInputField", "phoneNumberGetOtpButton"),
                         ("email", "nima@example.com", "editProfileEmailButton", "emailInputField", "emailGetOtpButton") })
            {
                Press(Panel<UserProfilePanel>().userEditProfileButton);
                Press(Part<Button>(edit, open));
                PanelBase bind = UiManager.Instance.ActivePanel;
                GameObject privacy = Part<Transform>(bind, "privacyPanel").gameObject;
                Assert.False(privacy.activeSelf);
                // The privacy text opens a child panel inside the bind panel, and its close button
                // hides it again before the contact is typed.
                Press(Part<Button>(bind, "privacyTextButton"));
                Assert.True(privacy.activeSelf);
                Press(privacy.GetComponent<UserProfilePrivacyPanel>().closeButton);
                Assert.False(privacy.activeSelf);
                Part<InputField>(bind, field).text = contact;
                Part<Button>(bind, send).onClick.Invoke();
                Assert.True(EngineHost.RunUntil(() => server.SentCode(kind + ":" + contact) != 0 && Part<Button>(bind, "verifyOtpButton").interactable, Frames));
                Part<InputField>(bind, "otpInputField").text = server.SentCode(kind + ":" + contact).ToString();
                Part<Button>(bind, "verifyOtpButton").onClick.Invoke();
                // A correct code closes the bind panel, and the new contact must then show in the
                // user data, on the server and in the edit panel's text.
                Assert.True(EngineHost.RunUntil(() => !bind.gameObject.activeSelf, Frames));
                Assert.Equal(contact, kind == "phone" ? Me.PhoneNumber : Me.Email);
                Assert.Equal(contact, Stored(Me.Id, kind == "phone" ? "PhoneNumber" : "Email")?.ToString());
                Assert.Equal(contact, Part<Text>(edit, kind == "phone" ? "editProfileNumberText" : "editProfileEmailText").text);
            }
        }

        /// <summary>
        /// Looks for a request from one user to the other with status 0; after the block, the test
        /// expects no such request to remain.
        /// </summary>
        bool Requested(int from, int to) { lock (server.State.Gate) return server.State.FriendRequests.Any(x => x["fromUserId"].GetValue<int>() == from && x["toUserId"].GetValue<int>() == to && x["status"].GetValue<int>() == 0); }

        bool Blocked(int by, int whom) { lock (server.State.Gate) return server.State.Blocks.Any(b => b["userId"].GetValue<int>() == by && b["targetUserId"].GetValue<int>() == whom); }

        /// <summary>
        /// Compares each conversation's members, sorted, with the two ids sorted, so their order
        /// does not matter; with a equal to b it matches only a conversation whose members are that
        /// id twice.
        /// </summary>
        bool Talks(int a, int b) { lock (server.State.Gate) return server.State.Conversations.Values.Any(c => c["members"].AsArray().Select(m => m.GetValue<int>()).OrderBy(m => m).SequenceEqual(new[] { a, b }.OrderBy(m => m))); }

        [Fact]
        public void S7_the_own_profile_sends_a_message_and_another_players_mini_profile_acts_on_the_friendship()
        {
            Serve();
            JsonObject other;
            lock (server.State.Gate) other = server.State.NewUser("other-device");
            int otherId = other["Id"].GetValue<int>();
            Boot(server);
            PlayToMainMenu();
            OpenProfile();
            Assert.True(Shows(PanelType.PanelUserProfile200));
            UserProfilePanel profile = Panel<UserProfilePanel>();
            Assert.Equal(Me.Username, profile.usernameText.text);
            Assert.Equal(Me.Name, profile.nameText.text);
            profile.sendMessageButtons[0].onClick.Invoke();
            // The own profile's message button must lead to a conversation whose members are the
            // player's id twice.
            Assert.True(EngineHost.RunUntil(() => Talks(Me.Id, Me.Id), Frames));

            // Another player has a conversation with the player: its avatar in the conversation list is tapped.
            long chat = server.State.NextId();
            lock (server.State.Gate) { server.State.Conversations[chat] = new JsonObject { ["Id"] = chat, ["Type"] = "PrivateChat", ["TypeId"] = 1, ["members"] = new JsonArray(otherId, Me.Id), ["read"] = new JsonObject() }; server.State.Messages[chat] = new List<JsonObject>(); }
            ConversationUIItem row = OpenChats(chat);
            Press(row.avatarImage.GetComponent<ProfileImage>().profileImageButton);
            MiniUserProfilePanel mini = MiniUserProfilePanel.Instance;
            // The username check keeps a mini profile still showing older data from passing the
            // wait.
            Assert.True(EngineHost.RunUntil(() => mini.miniProfileCanvas.activeSelf && mini.usernameText.text == other["Username"].ToString(), Frames));
            Assert.True(mini.sendFriendRequest.activeSelf);
            Assert.False(mini.deleteFriendRequest.activeSelf);
            mini.sendRequestButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => mini.deleteFriendRequest.activeSelf, Frames));
            Assert.True(Requested(Me.Id, otherId));
            mini.blockUserButton.onClick.Invoke();
            Button yes = null;
            // The confirm dialog's button is found by its label and kept in yes once it appears.
            Assert.True(EngineHost.RunUntil(() => (yes = DialogButton("بله، مسدود کن")) != null, Frames));
            yes.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => mini.unblockUserButton.gameObject.activeSelf, Frames));
            Assert.True(Blocked(Me.Id, otherId));
            // Blocking also removes the pending friend request.
            Assert.False(Requested(Me.Id, otherId));
            mini.unblockUserButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => mini.sendFriendRequest.activeSelf, Frames));
            Assert.False(Blocked(Me.Id, otherId));
            mini.sendMessageButtons[0].onClick.Invoke();
            // The mini profile's message button closes the mini profile.
            Assert.True(EngineHost.RunUntil(() => !mini.miniProfileCanvas.activeSelf, Frames));
        }
    }
}
