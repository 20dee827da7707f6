using System.Linq;
using System.Text.Json.Nodes;
using ProgramStart;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class FriendsJobTests : SocialSession
    {
        static FriendListItemView Row(Component page, string username) => page.GetComponentsInChildren<FriendListItemView>()
            .FirstOrDefault(r => r.GetComponentsInChildren<RTLTMPro.RTLTextMeshPro>(true).Any(t => t.name == "usernameText" && t.text == username));

        static Button Shown(FriendListItemView row, string button) => row == null ? null
            : row.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == button && b.interactable);

        // The older lists' row (a FriendInfo or a UserInfo) whose name label shows the username.
        static T Older<T>(Component tab, string username) where T : Component => tab.GetComponentsInChildren<T>()
            .FirstOrDefault(r => r.GetComponentsInChildren<Text>(true).Any(t => t.name == "txtUserName" && t.text == username));

        static bool Starred(FriendListItemView row) => row != null && row.GetComponentsInChildren<Transform>(true).First(t => t.name == "favoriteFillIcon").gameObject.activeSelf;

        [Fact]
        public void C3_search_add_accept_and_favourite_a_friend_with_failures_shown_and_rolled_back()
        {
            Boot(Serve());
            var peer = new Peer(server, "peer");
            var other = new Peer(server, "other");
            var blocker = new Peer(server, "blocker");
            PlayToMainMenu();
            other.Call("POST", "/api/v2/friends/requests", new JsonObject { ["targetUserId"] = Me });
            blocker.Call("POST", "/api/v2/friends/blocks", new JsonObject { ["targetUserId"] = Me });
            // The bottom bar's people button, then the side bar's find-friends tab.
            GameObject.Find("Canvas/BottomPanel/BtnPeopel").GetComponent<Button>().onClick.Invoke();
            Assert.True(Shows(PanelType.People));
            var people = (PanelPeopel)UiManager.Instance.ActivePanel;
            ButtonOf(people, "BtnFindFriends").onClick.Invoke();
            EngineHost.Step();
            FriendPageManager friends = people.GetComponentsInChildren<FriendPageManager>().Single();
            var search = friends.GetComponentsInChildren<TMPro.TMP_InputField>(true).First(i => i.name == "searchInput");

            // Search and add: the request is in the other user's list.
            search.text = "user";
            Button add = null;
            Assert.True(EngineHost.RunUntil(() => (add = Shown(Row(friends, "user" + peer.Id), "addFriendButton")) != null, Frames));
            add.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Toasted("درخواست دوستی ارسال شد."), Frames));
            Assert.Equal(Me, peer.Call("GET", "/api/v2/friends/requests/incoming?size=20")["items"][0]["user"]["userId"].GetValue<int>());
            // Adding a user who blocked the player fails, and shows so.
            Assert.True(EngineHost.RunUntil(() => (add = Shown(Row(friends, "user" + blocker.Id), "addFriendButton")) != null, Frames));
            add.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Toasted("ارسال درخواست انجام نشد.") && add.interactable, Frames));

            // The requests tab lists the incoming request; the find-friends page's request panel accepts it.
            ButtonOf(people, "BtnRequests").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Older<UserInfo>(people, "user" + other.Id) != null, Frames));
            ButtonOf(people, "BtnFindFriends").onClick.Invoke();
            ButtonOf(people, "BtnRequestPanel").onClick.Invoke();
            var requests = people.GetComponentsInChildren<IncomingRequestsPageManager>().Single();
            Button accept = null;
            Assert.True(EngineHost.RunUntil(() => (accept = Shown(Row(requests, "user" + other.Id), "acceptButton")) != null, Frames));
            // The request panel lists its own rows alone: the main page's rows and search are hidden with the main page.
            Assert.DoesNotContain(GameStart.Screen().Split('\n'), l => l.Contains("/friendsContentParent/") || l.EndsWith("/searchInput"));
            accept.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => other.Call("GET", "/api/v2/friends?size=20")["items"].AsArray().Count == 1, Frames));

            // The friends tab lists the new friend. Favourite the friend on the find-friends page; then, once the friend has gone,
            // the favourite fails and is rolled back.
            ButtonOf(people, "BtnFriends").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Older<FriendInfo>(people, "user" + other.Id) != null, Frames));
            ButtonOf(people, "BtnFindFriends").onClick.Invoke();
            FriendListItemView row = null;
            // The search's rows give way to the friends list.
            Assert.True(EngineHost.RunUntil(() => friends.GetComponentsInChildren<FriendListItemView>().Length == 1 && (row = Row(friends, "user" + other.Id)) != null, Frames));
            Shown(row, "favoriteButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Starred(row = Row(friends, "user" + other.Id)) && Shown(row, "favoriteButton") != null, Frames));
            Assert.True(Locked(s => s.FriendFlags[Me + ":" + other.Id]["isFavorite"].GetValue<bool>()));
            other.Call("DELETE", "/api/v2/friends/" + Me);
            Shown(row, "favoriteButton").onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Toasted("عملیات انجام نشد.") && Shown(row, "favoriteButton") != null, Frames));
            Assert.True(Starred(row));
        }

        // A searched player's mini profile opens the full profile: a stranger's offers the request; once the request the player
        // received is accepted there, a friend's shows its mute, and no request.
        [Fact]
        public void C3_the_mini_profile_opens_a_strangers_and_then_a_friends_full_profile()
        {
            Boot(Serve());
            var other = new Peer(server, "other");
            PlayToMainMenu();
            MiniUserProfilePanel mini = null;
            void Mini()
            {
                GameStart.Tap(GameStart.Find("Canvas/BottomPanel/BtnPeopel"));
                GameStart.Tap(GameStart.Find("Canvas/People/Side/BtnFindFriends"));
                EngineHost.Step();
                GameStart.Find("Canvas/People/FriendPageManager/mainPanel/searchInput").GetComponent<TMPro.TMP_InputField>().text = "user" + other.Id;
                FriendListItemView row = null;
                Assert.True(EngineHost.RunUntil(() => (row = Row(GameStart.Find("Canvas/People").transform, "user" + other.Id)) != null, Frames));
                GameStart.Tap(row.GetComponentInChildren<ProfileImage>().profileImageButton.gameObject);
                Assert.True(EngineHost.RunUntil(() => (mini = MiniUserProfilePanel.Instance) && mini.miniProfileCanvas.activeSelf && mini.usernameText.text == "user" + other.Id, Frames));
            }
            // The full profile on screen with the player's name, showing the one part and not the other.
            bool Full(string shown, string hidden) => Shows(PanelType.PanelViewProfile) && GameStart.Find("Canvas/PanelViewProfile/txtUserName")?.GetComponent<Text>().text == "user" + other.Id
                && GameStart.Find("Canvas/PanelViewProfile/" + shown) != null && GameStart.Find("Canvas/PanelViewProfile/" + hidden) == null;
            Mini();
            // A stranger's lists the send-request button alone of its state's groups, and its menu's items once its menu button opens it.
            Button[] hidden = { mini.acceptRequestButton, mini.igonreRequestButton, mini.deleteRequestButton, mini.userEditProfileButton, mini.reportUserButton, mini.blockUserButton };
            Assert.True(EngineHost.RunUntil(() => mini.sendRequestButton.gameObject.activeInHierarchy, Frames));
            Assert.DoesNotContain(hidden, b => b.gameObject.activeInHierarchy);
            GameStart.Tap(mini.menuButton.gameObject);
            Assert.True(mini.reportUserButton.gameObject.activeInHierarchy && mini.blockUserButton.gameObject.activeInHierarchy);
            // It shows the player's picture; its close hides what it shows.
            Assert.True(mini.userProfileImage.gameObject.activeInHierarchy);
            GameStart.Tap(mini.closeButton.gameObject);
            Assert.False(mini.usernameText.gameObject.activeInHierarchy || mini.closeButton.gameObject.activeInHierarchy || mini.userProfileImage.gameObject.activeInHierarchy);
            Mini();
            GameStart.Tap(mini.fullProfileButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => Full("panelRequestToFriend/btnRequest", "muteImage"), Frames));
            // The full profile's picture is its own; the main menu's is too, the player's, whose tap opens no profile.
            Assert.NotNull(GameStart.Find("Canvas/PanelViewProfile/profileImage/profileImageButton"));

            other.Call("POST", "/api/v2/friends/requests", new JsonObject { ["targetUserId"] = Me });
            GameStart.Tap(GameStart.Find("Canvas/PanelViewProfile/BtnGoBack"));
            GameStart.Tap(GameStart.Find("Canvas/BottomPanel/BtnGames"));
            Assert.True(EngineHost.RunUntil(() => GameStart.Find("Canvas/PanelMainMenu20/profileImage/profileImageButton") != null, Frames));
            GameStart.Tap(GameStart.Find("Canvas/PanelMainMenu20/profileImage/profileImageButton"));
            Assert.False(EngineHost.RunUntil(() => mini.miniProfileCanvas.activeSelf, 30));
            Mini();
            Assert.True(EngineHost.RunUntil(() => mini.acceptFriendRequest.activeSelf, Frames));
            GameStart.Tap(mini.acceptRequestButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => mini.areFriends.activeSelf, Frames));
            GameStart.Tap(mini.fullProfileButton.gameObject);
            Assert.True(EngineHost.RunUntil(() => Full("muteImage", "panelRequestToFriend"), Frames));
        }

        // Cancel a sent request, reject a received one; mute and report a friend from the mini profile its avatar opens.
        [Fact]
        public void C3_cancel_and_reject_requests_then_mute_and_report_a_friend()
        {
            Boot(Serve());
            var target = new Peer(server, "target");
            var asker = new Peer(server, "asker");
            var friend = new Peer(server, "friend");
            PlayToMainMenu();
            asker.Call("POST", "/api/v2/friends/requests", new JsonObject { ["targetUserId"] = Me });
            friend.Call("POST", "/api/v2/friends/requests", new JsonObject { ["targetUserId"] = Me });
            Locked(s => s.FriendRequests.Last()["status"] = 1);
            Locked(s => s.Users[friend.Id]["UserLevel"] = 7);
            GameObject.Find("Canvas/BottomPanel/BtnPeopel").GetComponent<Button>().onClick.Invoke();
            var people = (PanelPeopel)UiManager.Instance.ActivePanel;

            ButtonOf(people, "BtnFindFriends").onClick.Invoke();
            ButtonOf(people, "BtnRequestPanel").onClick.Invoke();
            var requests = people.GetComponentsInChildren<IncomingRequestsPageManager>().Single();
            Button button = null;
            Assert.True(EngineHost.RunUntil(() => (button = Shown(Row(requests, "user" + asker.Id), "rejectButton")) != null, Frames));
            button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Locked(s => s.FriendRequests.Any(x => x["fromUserId"].GetValue<int>() == asker.Id && x["status"].GetValue<int>() == 2)), Frames));

            ButtonOf(people, "BtnBack").onClick.Invoke();
            EngineHost.Step();
            FriendPageManager friends = people.GetComponentsInChildren<FriendPageManager>().Single();
            var search = friends.GetComponentsInChildren<TMPro.TMP_InputField>(true).First(i => i.name == "searchInput");
            search.text = "user" + target.Id;
            Assert.True(EngineHost.RunUntil(() => (button = Shown(Row(friends, "user" + target.Id), "addFriendButton")) != null, Frames));
            button.onClick.Invoke();
            // The sent request's row keeps its add button, spent; searched again, it offers the cancel.
            Assert.True(EngineHost.RunUntil(() => Toasted("درخواست دوستی ارسال شد."), Frames));
            search.text = "user";
            Assert.True(EngineHost.RunUntil(() => (button = Shown(Row(friends, "user" + target.Id), "cancelFriendRequestButton")) != null, Frames));
            button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Toasted("درخواست دوستی لغو شد.") && Locked(s => !s.FriendRequests.Any(x => x["fromUserId"].GetValue<int>() == Me)), Frames));

            // The friends tab's row: its avatar opens the friend's mini profile.
            ButtonOf(people, "BtnFriends").onClick.Invoke();
            FriendInfo row = null;
            Assert.True(EngineHost.RunUntil(() => (row = Older<FriendInfo>(people, "user" + friend.Id)) != null, Frames));
            row.GetComponentInChildren<ProfileImage>(true).profileImageButton.onClick.Invoke();
            MiniUserProfilePanel mini = MiniUserProfilePanel.Instance;
            // The profile shows the friendship once loaded: mute offered, unmute not.
            Assert.True(EngineHost.RunUntil(() => mini.miniProfileCanvas.activeSelf && mini.areFriends.activeSelf
                && mini.MuteUserButton.gameObject.activeSelf && !mini.UnMuteUserButton.gameObject.activeSelf, Frames));
            // It shows the friend's level, not the player's.
            Assert.Equal("7", mini.userLevelText.text);
            mini.menuButton.onClick.Invoke();
            mini.MuteUserButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => mini.UnMuteUserButton.gameObject.activeSelf && !mini.MuteUserButton.gameObject.activeSelf
                && Locked(s => s.FriendFlags.TryGetValue(Me + ":" + friend.Id, out var f) && f["isMuted"]?.GetValue<bool>() == true), Frames));
            mini.menuButton.onClick.Invoke();
            mini.reportUserButton.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => Toasted("گزارش شما ثبت شد.")
                && Locked(s => s.Reports.Any(r => r["userId"].GetValue<int>() == Me && r["targetUserId"]?.GetValue<int>() == friend.Id)), Frames));
        }
    }
}
