// The program's start: the host's part for the first scene on the engine stand-in. It sets the engine's
// paths, loads the settings assets (plain JSON in Settings/), runs the [RuntimeInitializeOnLoadMethod]
// methods in Unity's order, creates the first scene's objects, wires the references a scene would hold
// and runs the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UObject = UnityEngine.Object;

namespace ProgramStart
{
    public static partial class GameStart
    {
        static readonly Assembly game = typeof(SelvoroManager).Assembly, engine = typeof(UObject).Assembly;
        static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();
        static readonly List<GameObject> roots = new List<GameObject>();
        static GameObject prefabs;

        // The panels the game's UiManager shows by PanelType, each with the class that shows it (then the classes of the
        // parts it holds, each on a child object: "Type:Class,Part").
        const string PanelTable = "PanelFirstLoading10:PanelFirstLoadingLoadGameData PanelLogin11:PanelFirstPanel "
            + "PanelGetOtpCode12:OtpPanel PanelPrivacyAndSecurity13:PanelPrivacyAndSecurity PanelVerifyOtp14:VerifyOtpCode "
            + "PanelGuest15:PanelGuest PanelMainMenu20:MainMenuPanel,LotteryListDisplay PanelGameInfo21:PanelGameInfo PanelContact22:ContactPanel "
            + "PopupRateUs23:RateUsPopup PanelTutorial80:TutorialPanel PanelRoom100:RoomPanel PanelRoomConfig102:RoomConfigPanel "
            + "PanelPresentRoom103:PresentRoomPanel,VoiceStatusIndicator,MyVoiceBridge PanelPresentList104:PresentListPanel PanelRunningGame110:RunningGamePanel "
            + "PanelEnterRunningGame111:PanelEnterRunningGame PanelQuickMatch130:PanelQuickMatch PanelUserProfile200:UserProfilePanel "
            + "PanelUserProfileEdit201:UserProfileEditPanel PanelUserProfilePicChoice203:UserProfilePicChoicePanel,ProfilePicturesListView "
            + "PanelProfileUpdateUsername204:UserProfileUpdateUsernamePanel PanelProfileUpdatePhoneNumber205:UserProfileUpdatePhoneNumberPanel "
            + "PanelProfileUpdateEmail206:UserProfileUpdateEmailPanel PanelProfileFirstUpdate207:UserProfileFirstUpdatePanel "
            + "PanelProfileReferralCode208:UserProfileReferralCodePanel People:PanelPeopel PanelViewProfile:PanelViewProfile "
            + "Help:PanelSupport PanelContact:ContactPanel Panel_Setting:PanelSettingApplication Panel_SoundSetting:PanelSoundSetting "
            + "Panel_LanguageSetting:PanelLanguageSetting Store:PanelStore Achivement:PanelAchivement PanelListTicket:PanelTicketList "
            + "PanelCreateTicket:PanelCreateTicket MiniProfile:MiniUserProfilePanel PanelEditProfile:UserProfileEditPanel "
            + "PanelCreateRoom101:RoomConfigPanel ChatRoom:SocialUIManager,StickerController";

        // The games' scenes, loaded by name (the catalog's game name): each scene's root objects, one per class, as
        // "SceneName:Class,Class"; the classes' references are wired as the first scene's are.
        static readonly string[] SceneTable =
        {
            "Dooz:TikTokToeManager,TikTokToeLoading,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "Backgammon:backgamon_manager,backgamon_dicemanager,backgamon_NutCreator,backgamon_loading,backgamon_network,backgamon_Douve,backgamon_TestDice,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "Mensch:MenschManager,MenschLoading,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "Hokm:HokmeManager,HokmeNetwork,HokmeLoading,HokmeTable,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "SnakesAndLadders:SnakeAndLaddersManager,SnakeAndLaddersLoading,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "Mafia:MafiaUIGameManager,Mafia_Loading,MafiaUISoundManager,GamesTimer,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "Uno:uno_manager,uno_network,uno_loading,uno_table,MenuInGamePanel,GamesChatManager,SelvoroPanelInGamesNetwork,StickerSystem,Sticker_Manager,GamesChatReport",
            "Bedel:BeDelManager,BedelTable,BedelRotationPlayersCard,MenuInGamePanel",
            "Spades:SpadesManager,SpadesTable,SpadesStarterPlayer,MenuInGamePanel",
            "Shelem:ShelemUIManager,ShelemNetwork,ShelemUILoading,GamesTimer,MenuInGamePanel",
        };

        // What a scene object holds beyond its own class: "Class.field:Class,Class" puts those components on the object in
        // that field of the scene's Class, one made where the field is empty (the object of a prefab field is kept with the
        // prefabs, and its copies hold them too); a list holds one object a class ("Class*count": so many).
        static readonly string[] HeldTable =
        {
            "PanelGameIcons.mainMenuGameIconButtonPrefab:MainMenuGameIconButton", "PresentRoomPanel.PresentItem:PresentItem",
            "RoomItem.SeatPlayerItemPrefab:SeatPlayerItem", "PanelGameChoice.gamePrefab:UnityEngine.UI.Button,GameInfoPrefab",
            "ChatPageController.myMessagePrefab:UIKit.Samples.ChatCell", "ChatPageController.otherMessagePrefab:UIKit.Samples.ChatCell",
            "ChatPageController.profileImage:ProfileImage", "ChatPageController.scrollToBottomButton:UnityEngine.UI.Button",
            "ConversationUIItem.avatarImage:ProfileImage", "MiniUserProfilePanel.userProfileImage:ProfileImage", "FriendListItemView.avatarImage:ProfileImage", "IncomingRequestsPageManager.requestRowPrefab:FriendListItemView",
            "PanelPeopel.ChildPanels:PanelListFriends,PanelListRequestFriend,FriendPageManager", "FriendPageManager.requestPanel:IncomingRequestsPageManager",
            "PanelListFriends.friendPrefab:FriendInfo", "PanelListRequestFriend.friendRequestPrefab:UserInfo", "FriendInfo.profileImage:ProfileImage",
            "FriendInfo.userStatus:UserStatus", "UserInfo.profileImage:ProfileImage", "UserInfo.userStatus:UserStatus",
            "MainMenuPanel.inboxPanel:InboxViewController", "InboxViewController.inboxItemPrefab:InboxItemUI",
            "DailyRewardPanel.dailyCalenderPanel:DailyCalendarPanelController", "DailyRewardPanel.miningCoinPanel:CoinMiningView",
            "DailyRewardPanel.inviteFriendPanel:ReferralController", "DailyCalendarPanelController.blocks:DailyCalendarDayBlockView*14",
            "MainMenuPanel.shopPanel:SimpleShopManager", "SimpleShopManager.shopItemPrefab:ItemManager",
            "MainMenuPanel.coinLabelText:CurrencyTargetUI", "MainMenuPanel.diamondLabelText:CurrencyTargetUI", "MainMenuPanel.ticketLabelText:CurrencyTargetUI",
            "MainMenuPanel.dailyRewardPanel:DailyRewardPanel", "DailyRewardPanel.videoAdsPanel:VideoAdsPanel",
            "LotteryListDisplay.dotPrefab:UnityEngine.UI.Image",
            "DailyRewardPanel.luckyWheelPanel:LuckySpinnerPanel", "MainMenuPanel.dailyRewardButton:DailyRewardsAttentionIndicator",
            "DailyRewardPanel.socialChannelPanel:SocialMediaRewardController,SocialMediaRewardListView", "SocialMediaRewardListView.itemPrefab:SocialMediaRewardItemView",
            "GamesChatManager.chatscene:UIKit.Samples.ChatScene", "ChatScene.myMessagePrefab:UIKit.Samples.ChatCell", "ChatScene.otherMessagePrefab:UIKit.Samples.ChatCell",
            "Sticker_Manager.PlayersStickerMessage:StickerMessage*2",
            "MainMenuPanel.supportPanel:GoftinoManager", "ReportBugPanel.reportBugCategoryButton:ReportBugCategoryButton",
            "ReportBugPanel.reportBugCategoryDescriptionButton:ReportBugCategoryDescriptionButton", "UiManager.postCommentPanel:PostCommentPanel",
            "StickerController.packPrefab:StickerGridSlot,UnityEngine.UI.Image", "StickerController.stickerPrefab:StickerGridSlot,UnityEngine.UI.Image",
            // Each panel that opens a chest chooser or a chest view holds its own, shown over it.
            "RoomPanel.chestChoicePanel:ChestChoicePanel", "RoomConfigPanel.chestChoicePanel:ChestChoicePanel",
            "PanelQuickMatch.chestShowPanel:ChestShowPanel", "PresentRoomPanel.chestShowPanel:ChestShowPanel",
        };

        // The objects the code shows and hides as one (a group), each holding its parts: "Class.group:part,part" (or
        // "Class.field.group:..." for a group of a class the component's field holds).
        static readonly string[] GroupTable =
        {
            "MiniUserProfilePanel.menuPanel:backMenuButton,reportUserButton,unfriendUserButton,blockUserButton,unblockUserButton,MuteUserButton,UnMuteUserButton",
            "MiniUserProfilePanel.userEditProfile:userEditProfileButton", "MiniUserProfilePanel.acceptFriendRequest:acceptRequestButton,igonreRequestButton",
            "MiniUserProfilePanel.sendFriendRequest:sendRequestButton", "MiniUserProfilePanel.deleteFriendRequest:deleteRequestButton",
            "UserProfilePanel.userEditProfile:userEditProfileButton", "UserProfilePanel.acceptFriendRequest:acceptRequestButton,igonreRequestButton",
            "UserProfilePanel.sendFriendRequest:sendRequestButton", "UserProfilePanel.deleteFriendRequest:deleteRequestButton",
            "UserProfilePanel.userProfileMenuPanel:menuBackgroundCloseButton,menuItemEditProfileButton,menuItemSettingButton,menuItemReportButton,menuItemRemoveButton,"
                + "menuItemBlockButton,menuItemUnBlockButton,menuItemMuteButton,menuItemUnmuteButton,menuItemFavoriteButton,menuItemUnfavoriteButton",
            "FriendPageManager.emptyListObject:emptyListText", "FriendPageManager.summaryRequestCountObject:summaryRequestCountText",
            "FriendPageManager.mainPanel:friendsContentParent,searchInput,emptyListObject,summaryRequestCountObject",
            "FriendListItemView.friendRequestPart:acceptButton,rejectButton", "FriendListItemView.favoriteGroup:favoriteButton,favoriteFillIcon",
            "InboxViewController.emptyStatePanel:emptyStateText", "InboxViewController.inboxListPanel:listContainer", "InboxContentItemUI.textRoot:bodyText", "InboxContentItemUI.linkRoot:linkText,linkButton",
            "InboxContentItemUI.imageRoot:bannerIconImage,bannerButton", "ChatPageController.replyPreviewRoot:replyPreviewText,cancelReplyButton",
            "ChatPageController.scrollToBottomButton:unreadCountText", "ChatCell.replyRoot:replyNameText,replyText,replyButton",
            "MainMenuPanel.mainMenuMenuPanel:menuBackgroundCloseButton,menuItemProfileButton,menuItemProfileButton_InProfileImage,menuItemInboxButton,menuItemStoreButton,"
                + "menuItemContactButton,menuItemSupportButton,menuItemShareButton,menuItemFriendsButton,menuItemSettingButton,menuItemMusicOffButton,menuItemMusicOnButton,"
                + "menuItemSoundOffButton,menuItemSoundOnButton,menuItemReportBugButton,menuItemExitButton,selvoroVersionText",
            "PresentRoomPanel.presentRoomMenuPanel:menuBackgroundCloseButton,menuItemStoreButton,menuItemSupportButton,menuItemPresentListButton,menuItemFillFullBotButton,menuItemRoomConfigButton",
            "MenuInGamePanel.menuInGamePanel:closeMenuPanelButton,reportBugButton,supportButton,settingButton,musicOffButton,musicOnButton,soundOffButton,soundOnButton,exitButton,selvoroVersionText",
            "DailyRewardPanel.luckyWheelPanel:luckyWheelPanelCloseButton", "DailyRewardPanel.socialChannelPanel:socialChannelPanelCloseButton",
            "DailyRewardPanel.videoAdsPanel:videoAdsPanelCloseButton", "DailyRewardPanel.inviteFriendPanel:inviteFriendPanelCloseButton",
            "DailyRewardPanel.dailyCalenderPanel:dailyCalenderCloseButton", "DailyRewardPanel.miningCoinPanel:miningCoinCloseButton",
            "ReportBugPanel.centerPanel01:reportBugCategoryButton,reportBugCategoryButtonParent",
            "ReportBugPanel.centerPanel02:centerPanel02CategoryDescriptionPreviousButton,reportBugCategoryDescriptionButton,reportBugCategoryDescriptionButtonParent",
            "ReportBugPanel.centerPanel03:descriptionInputField,contactInputField,centerPanel03DescriptionPreviousButton,centerPanel03DescriptionSendButton",
            "ReportBugPanel.reportBugSuccessPopUpPanel:reportBugSuccessPopUpPanelDoneButton,reportBugSuccessPopUpPanelSupportButton,reportBugSuccessPopUpPanelCloseButton",
            "ReportBugPanel.reportBugFailPopUpPanel:reportBugFailPopUpPanelRetryButton,reportBugFailPopUpPanelSupportButton,reportBugFailPopUpPanelCloseButton",
            "PostCommentPanel.postCommentSuccessPopUpPanel:postCommentSuccessPopUpPanelDoneButton,postCommentSuccessPopUpPanelSupportButton,postCommentSuccessPopUpPanelCloseButton",
            "PostCommentPanel.postCommentFailPopUpPanel:postCommentFailPopUpPanelRetryButton,postCommentFailPopUpPanelSupportButton,postCommentFailPopUpPanelCloseButton",
            "RateUsPopup.askFeelingPopup:askFeelingYesButton,askFeelingNoButton,askFeelingBackgroundButton",
            "RateUsPopup.moveToMarketPopup:moveToMarketYesButton,moveToMarketLaterButton,moveToMarketNoButton,moveToMarketBackgroundButton",
            "LoadingPopup.cancelButtonObject:cancelButton", "StickerSystem.stickerInGamePanel:closeButton", "TutorialPanel.tutorialTypeChoicePanel:textTutorialButton,videoTutorialButton",
            "TutorialManager.view.dialogBox:characterNameText,dialogText,nextButton",
            "PanelQuickMatch.startWithBotObject:startWithBotButton", "PanelQuickMatch.timerObject:timerCircleAnimator,timerText",
            "PanelQuickMatch.roomLengthTurnTime:roomLengthTurnTimeText", "PanelQuickMatch.roomGameRound:roomGameRoundText",
            "PresentRoomPanel.roomLengthTurnTime:roomLengthTurnTimeText", "PresentRoomPanel.roomGameRound:roomGameRoundText",
            "RoomItem.roomLengthTurnTime:roomLengthTurnTimeText", "RoomItem.roomGameRound:roomGameRoundText", "RoomItem.roomLevel:roomLevelText",
            "PanelGameInfo.lottorySection:showLottoryPanelButton,playLottoryButton", "PanelGameInfo.userGuiderPanel:userGuiderPanelCloseButton",
            "MafiaUITargetResultPanel.popularBoard:bodyText,icon,iconRectTransform", "MafiaUITargetResultPanel.inquiryGetVoteBoard:inquiryVotersCount,inquirybodyText", "MafiaUITargetResultPanel.inquiryResultBoard:mafiaDeadCountText,citizanDeadCountText",
            "ShelemUIPlayer.bidObject:bidText", "backgamon_player.Douve:DouveText",
            "backgamon_Douve.Panel_Applicant:Panel_Applicant_btn_0,Panel_Applicant_btn_1,Coefficient_text_Applicant", "backgamon_Douve.Panel_Answerer:Coefficient_text_Answerer",
            "backgamon_Douve.Douve_btn:Coefficient_btn_text",
            "PresentItem.seatEmptyBackImage:isSeatPresentButton,addBotButton", "PresentItem.seatBackImage:isSeatPresentFalseButton,removeBotButton",
            "ShelemUIFinishGame.panel:board,animator,firstWinnerProfile,secondWinnerProfile,firstLoserProfile,secondLoserProfile,firstWinnerName,secondWinnerName,firstLoserName,secondLoserName",
        };

        // A part of its owner (an avatar, a row's counter, a date picker) is its own, made inside it; another class's reference is the scene's one.
        const string OwnParts = "ProfileImage UserGem UserCoin UserStar UserAge PersianDatePicker";

        // The game's static fields that hold for one launch only (Class.field).
        const string LaunchGuards = "SelvoroAttributionAutoInstall.attempted PanelFirstLoadingLoadGameData.attributionSyncedUserId";

        // A scene component's inspector values (its lists' entries), as JSON: "Class:{...}".
        static readonly string[] SceneData =
        {
            "SimpleShopManager:{\"categories\":[{\"name\":\"Coins\",\"categoryId\":1},{\"name\":\"Gems\",\"categoryId\":2}]}",
            "VideoAdsPanel:{\"videoAdsElements\":[{},{},{},{},{}]}",
            "ChestChoicePanel:{\"chestImage\":[null]}",
            "StickerSystem:{\"sticker\":[{\"Id\":1,\"Name\":\"Hello\",\"Priority\":1}]}",
            "CurrencyAnimationManager:{\"currencyItems\":[{\"currencyType\":0},{\"currencyType\":1},{\"currencyType\":2}]}",
            // The per-game help pages, by the catalog's online game ids (stubs/GameServer/Seed.cs): three blank pages a game.
            "TutorialPanel:{\"tutorialData\":[" + string.Join(",", new[] { 1, 3, 5, 7, 9, 11, 13, 15, 25, 33 }
                .Select(id => "{\"gameId\":" + id + ",\"pageGameObject\":[null,null,null]}")) + "]}",
            // The wheel's eight slots, each landing in its eighth of a turn.
            "LuckySpinnerPanel:{\"luckySpinnerElement\":[" + string.Join(",", Enumerable.Range(0, 8).Select(i => $"{{\"minAngel\":{i * 45 + 5},\"maxAngel\":{i * 45 + 40}}}")) + "],"
                + "\"animationTimeMin\":1,\"animationTimeMax\":2,\"roundCountAnimatioanMin\":2,\"roundCountAnimatioanMax\":4}",
        };

        /// <summary>The engine's paths (the player's data under dataFolder), the Resources root and the settings assets.</summary>
        public static void Configure(string dataFolder)
        {
            string shipped = AppContext.BaseDirectory;
            Application.SetPaths(Path.Combine(dataFolder, "persistent"), Path.Combine(shipped, "StreamingAssets"), shipped);
            Resources.Root = Path.Combine(shipped, "Resources");
            assets.Clear();
            foreach (string file in Directory.GetFiles(Path.Combine(shipped, "Settings"), "*.json"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                Type type = game.GetTypes().Concat(typeof(PelteRex.Domain.Attribution.AttributionConfig).Assembly.GetTypes()).First(t => typeof(ScriptableObject).IsAssignableFrom(t)
                    && (t.Name == name || t.GetCustomAttribute<CreateAssetMenuAttribute>()?.fileName == name));
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                asset.name = name;
                assets[type] = asset;
            }
            // The string tables ship as JSON (Localization/<table>.json: each locale's code, then its keys and texts).
            foreach (string file in Directory.GetFiles(Path.Combine(shipped, "Localization"), "*.json"))
                foreach (var locale in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file)))
                {
                    var table = new UnityEngine.Localization.Tables.StringTable(Path.GetFileNameWithoutExtension(file), new UnityEngine.Localization.LocaleIdentifier(locale.Key));
                    foreach (var entry in locale.Value) table.AddEntry(entry.Key, entry.Value);
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable(table);
                }
            // No art ships: each sound and track the database lists gets a blank one-second clip named after its type.
            foreach (SoundItem item in Asset<SoundDatabase>()?.Sounds ?? new List<SoundItem>()) item.clip ??= AudioClip.Create(item.type.ToString(), 44100, 1, 44100, false);
            foreach (MusicItem item in Asset<SoundDatabase>()?.Music ?? new List<MusicItem>()) item.clip ??= AudioClip.Create(item.type.ToString(), 44100, 1, 44100, false);
        }

        public static T Asset<T>() where T : ScriptableObject => (T)assets.GetValueOrDefault(typeof(T));

        /// <summary>Runs the initializers and creates, wires and wakes the first scene's objects.</summary>
        public static void BuildFirstScene(Action<NetworkConfigAsset> adjustNetwork = null)
        {
            EngineHost.Install();
            adjustNetwork?.Invoke(Asset<NetworkConfigAsset>());
            // The support chat's service (Goftino) answers from the game server's stand-in: its host is pointed there.
            UnityEngine.Networking.UnityWebRequest.HostRedirects["api.goftino.com"] = Asset<NetworkConfigAsset>().FullWebApiUrl;
            // Each start is a launch: the once-a-launch guards start clear, as after Unity's domain reload, and so does the ad SDK.
            foreach (string[] guard in LaunchGuards.Split(' ').Select(g => g.Split('.')))
            {
                FieldInfo f = game.GetTypes().First(t => t.Name == guard[0]).GetField(guard[1], BindingFlags.Static | BindingFlags.NonPublic);
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            AdiveryUnity.Adivery.Reset();
            RunInitializers(false);
            roots.Clear();
            prefabs = new GameObject("[Prefabs]");
            prefabs.SetActive(false);
            Root("Main Camera", typeof(Camera)).tag = "MainCamera";
            Root("EventSystem", typeof(EventSystem));
            foreach (Type t in new[] { typeof(AnalyticsManager), typeof(AdiveryManager), typeof(SelvoroManager), typeof(SoundManager), typeof(PopupSoundManager),
                typeof(PopupManager), typeof(SocketBootstrap), typeof(NetworkConnectionCheck), typeof(InboxRedDotManager), typeof(InboxBannerAutoShower), typeof(GoftinoNetwork),
                typeof(TutorialManager), typeof(FriendController), typeof(SelvoroInGameConsole), typeof(ReportBugPanel),
                typeof(MediaStreamController) })
                Root(t.Name, t);
            Root("CurrencyAnimationManager", typeof(RectTransform), typeof(CurrencyIconPool), typeof(CurrencyAnimationManager));
            GameObject canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UiManager));
            // The bottom navigation bar: the scene's way to the store, people and chat panels.
            Add(Child(canvas.transform, nameof(BottomPanel)), typeof(BottomPanel));
            var panels = new List<PanelBase>();
            foreach (string[] entry in PanelTable.Split(' ').Select(e => e.Split(':')))
            {
                var go = new GameObject(entry[0], typeof(RectTransform));
                go.SetActive(false);
                go.transform.SetParent(canvas.transform, false);
                string[] classes = entry[1].Split(',');
                var panel = (PanelBase)Add(go, game.GetType(classes[0], true));
                foreach (string part in classes.Skip(1)) Add(Child(go.transform, part), game.GetType(part, true));
                panel.typePanel = Enum.Parse<PanelType>(entry[0]);
                // The panel's shared back button calls its BackButtonClick, as the scene's OnClick holds it.
                panel.BtnGoBack.onClick.AddListener(panel.BackButtonClick);
                panels.Add(panel);
            }
            UiManager ui = canvas.GetComponent<UiManager>();
            ui.Panels = panels.ToArray();
            ui.FirstShowingPanel = PanelType.PanelFirstLoading10;
            ShapeMainMenu(ui.Panels.OfType<MainMenuPanel>().First());
            // The room config's items each hold their parts (the fields named after the item: its dropdown, toggle, slider, button,
            // texts), so an item hidden hides them; the difficulty list holds the grades the scene lists (offline reads it while hidden).
            foreach (RoomConfigPanel config in ui.Panels.OfType<RoomConfigPanel>())
            {
                foreach (FieldInfo item in typeof(RoomConfigPanel).GetFields().Where(f => f.FieldType == typeof(GameObject) && f.Name.EndsWith("Item")))
                    Nest(config, item.Name, (GameObject)item.GetValue(config));
                config.difficultyGradeItemDropdown.options.AddRange(new[] { "1", "2", "3" }.Select(g => new UnityEngine.UI.Dropdown.OptionData(g)));
            }
            roots.Select(r => r.GetComponent<SelvoroManager>()).First(m => m).SceneManage.UIRootObject = canvas;
            // The first scene is the social one the game comes back to (SceneManage.UnloadLastScene shows the menu then).
            UnityEngine.SceneManagement.SceneManager.NameFirstScene(roots.Select(r => r.GetComponent<SelvoroManager>()).First(m => m).SceneManage.SocialNetworkSceneName);
            // The direct-message socket events' handler, a scene object beside the chat panel it hands them to.
            Root(nameof(SocketChatManager), typeof(SocketChatManager));
            // The referral dashboard (whose code the main menu's share item sends), hidden in the main menu's social tab.
            GameObject referral = Child(ui.Panels.OfType<MainMenuPanel>().First().socialPanel.transform.GetChild(0), "Referral");
            referral.SetActive(false);
            Add(referral, typeof(ReferralController));
            ShapeLottery(canvas.transform);
            // The game's result is the social screen's: it shows over the menu once a game hands its result on and the player is back.
            var result = (GameResultPopup)Add(Child(canvas.transform, nameof(GameResultPopup)), typeof(GameResultPopup));
            var queue = new Queue<Component>(roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)));
            WireAll(queue);
            // The grid's tile: its button opens the game's info card (ButtonClick), as the prefab's OnClick holds it.
            Clicked(prefabs.GetComponentInChildren<MainMenuGameIconButton>(true).button.gameObject, "ButtonClick");
            ShapeFirstProfile(ui.Panels.OfType<UserProfileFirstUpdatePanel>().First());
            // The rewards' red dot rechecks when the rewards hub closes: its hub field holds the main menu's hub.
            MainMenuPanel menu = ui.Panels.OfType<MainMenuPanel>().First();
            BoardGameScenes.Set(menu.dailyRewardButton.GetComponent<DailyRewardsAttentionIndicator>(), "dailyRewardsPanel", menu.dailyRewardPanel);
            // The rewards hub's tab toggles are one group, as the main menu's tabs are.
            DailyRewardPanel rewards = menu.dailyRewardPanel.GetComponent<DailyRewardPanel>();
            var rewardTabs = rewards.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            foreach (UnityEngine.UI.Toggle tab in new[] { rewards.luckyWheelButton, rewards.videoAdsButton, rewards.socialChannelButton, rewards.inviteFriendButton, rewards.dailyCalenderButton, rewards.miningCoinButton })
                tab.group = rewardTabs;
            // The wallet's coin, gem and ticket labels each hold their counter (the label itself), where that currency's flights land.
            foreach (CurrencyAnimationItem item in BoardGameScenes.Get<List<CurrencyAnimationItem>>(roots.Select(r => r.GetComponent<CurrencyAnimationManager>()).First(m => m), "currencyItems"))
            {
                UnityEngine.UI.Text label = new[] { menu.coinLabelText, menu.diamondLabelText, menu.ticketLabelText }[(int)item.currencyType];
                (item.targetUI, item.targetUIController) = (label.rectTransform, label.GetComponent<CurrencyTargetUI>());
                BoardGameScenes.Set(item.targetUIController, "currencyText", label);
            }
            // The rate-us panel's two prompts (each holding its buttons: GroupTable) stay hidden until it asks.
            foreach (RateUsPopup rate in ui.Panels.OfType<RateUsPopup>())
            {
                rate.askFeelingPopup.SetActive(false);
                rate.moveToMarketPopup.SetActive(false);
            }
            // The settings hub opens the help panel (its ShowPanelHelp, which no code calls) from its one button without a listener,
            // ask-question, as the scene's OnClick holds it.
            foreach (PanelSettingApplication hub in ui.Panels.OfType<PanelSettingApplication>()) hub.BtnAskQuestion.onClick.AddListener(hub.ShowPanelHelp);
            // The feedback form is a prefab: the rate-us prompt's "no" puts a copy on screen.
            ui.postCommentPanel.transform.SetParent(prefabs.transform, false);
            // The bug report (kept across the games' scenes) stays hidden until asked, its pages and buttons within it.
            ReportBugPanel bug = roots.Select(r => r.GetComponent<ReportBugPanel>()).First(m => m);
            Inside(bug, bug.ReportPanelBug);
            bug.ReportPanelBug.SetActive(false);
            // The support tab's send button calls the support chat's send with no text of its own, as the scene's OnClick holds it.
            GoftinoManager support = ui.Panels.OfType<MainMenuPanel>().First().supportPanel.GetComponent<GoftinoManager>();
            support.send_btn.onClick.AddListener(() => support.SendMessageToGoftino());
            // The result popup's four views and its close button stay hidden until a result comes.
            ShapeResultPopup(result);
            foreach (GameObject view in new[] { result.gameResultWinPopup, result.gameResultLosePopup, result.gameResultLotteryWinPopup, result.gameResultLotteryLosePopup, result.closeButton.gameObject }) view.SetActive(false);
            ShapeDialog(roots.Select(r => r.GetComponent<PopupManager>()).First(m => m).context.DialogPrefab);
            // The tutorials ship as CSV files (Tutorials/<id>.csv), listed in the tutorial manager's config.
            var tutorials = BoardGameScenes.Get<TutorialConfig>(roots.Select(r => r.GetComponent<TutorialManager>()).First(m => m), "config");
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Tutorials"), "*.csv"))
                tutorials.tutorialFiles.Add(new TutorialConfig.TutorialFile { tutorialID = Path.GetFileNameWithoutExtension(file), csvFile = new TextAsset(File.ReadAllText(file)) });
            ShapeSendMessage(ui.Panels);
            // The mini profile's parts sit inside the object its show and close show and hide.
            foreach (MiniUserProfilePanel mini in ui.Panels.OfType<MiniUserProfilePanel>()) Inside(mini, mini.miniProfileCanvas);
            ShapePeople(ui.Panels.OfType<PanelPeopel>().First());
            ShapeStickers(ui.Panels.OfType<SocialUIManager>().First());
            // The chat page opens on its conversation list: the message panel is hidden until a conversation opens. A bubble's
            // action panel is placed in the canvas's space, a child of the canvas active as the scene loads (its Awake hides it then).
            ChatPageController chatPage = ui.Panels.OfType<SocialUIManager>().First().chatPageController;
            chatPage.panelMessage.SetActive(false);
            chatPage.actionPanel.transform.SetParent(canvas.transform, false);
            // The binding panels' privacy text: a panel of its own that only closes, hidden until its button shows it.
            foreach (PanelBase bind in ui.Panels.Where(p => p is UserProfileUpdatePhoneNumberPanel || p is UserProfileUpdateEmailPanel))
                Add(BoardGameScenes.Get<GameObject>(bind, "privacyPanel"), typeof(UserProfilePrivacyPanel)).gameObject.SetActive(false);
            Group(roots);
            foreach (GameObject root in roots) root.SetActive(true);
            RunInitializers(true);
            UnityEngine.SceneManagement.SceneManager.SceneBuilder = BuildScene;
        }

        /// <summary>Creates, wires and wakes a game scene's root objects as it loads (none for a scene the table lacks).</summary>
        public static void BuildScene(string name)
        {
            string[] entry = SceneTable.Select(e => e.Split(':')).FirstOrDefault(e => e[0] == name);
            if (entry == null) { Debug.LogWarning("[Start] no scene " + name); return; }
            roots.RemoveAll(r => !r);
            // Every game scene holds the timed play events' sender (GamePlayTimedAnalytics: "attach ... inside the Game scene").
            var made = (entry[1] + ",GamePlayTimedAnalytics").Split(',').Select(t => Root(t, game.GetType(t, true))).ToList();
            if (name == "Backgammon") BackgammonScene.Shape(made);
            // What the scene holds beyond its roots' own fields (seats, prefabs, rows): a "Shape<SceneName>" method, where one is written.
            typeof(GameStart).GetMethod("Shape" + name, BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, new object[] { made });
            var queue = new Queue<Component>(made.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)));
            WireAll(queue);
            // The seats' sticker bubbles, each on its chair.
            foreach (Sticker_Manager seats in made.Select(r => r.GetComponent<Sticker_Manager>()).Where(s => s))
                for (int i = 0; i < seats.PlayersStickerMessage.Count; i++) seats.PlayersStickerMessage[i].MyPlayerIndex = i;
            // The sticker panel's button template holds its icon.
            foreach (StickerSystem stickers in made.Select(r => r.GetComponent<StickerSystem>()).Where(s => s))
                if (stickers.stickerButton.transform.childCount == 0) Child(stickers.stickerButton.transform, "Icon").AddComponent<UnityEngine.UI.Image>();
            // The room chat's bubbles are chat cells holding their ChatInAllGames (its avatar the cell's) with a report button that
            // opens the report menu for that message (ReportMessage); the menu's report button sends it, as the scene's OnClick holds them.
            foreach (UIKit.Samples.ChatScene chat in made.SelectMany(r => r.GetComponentsInChildren<UIKit.Samples.ChatScene>(true)))
                foreach (UIKit.Samples.ChatCell cell in new[] { chat.myMessagePrefab, chat.otherMessagePrefab })
                {
                    var bubble = cell.gameObject.AddComponent<ChatInAllGames>();
                    (bubble.cell, bubble.profile) = (cell, cell.profileImage);
                    Clicked(Child(cell.transform, "reportButton"), nameof(ChatInAllGames.ReportMessage));
                }
            foreach (GamesChatReport report in made.Select(r => r.GetComponent<GamesChatReport>()).Where(r => r))
                Child(report.Parent.transform, "reportButton").AddComponent<UnityEngine.UI.Button>().onClick.AddListener(report.ReportSelectedMessage);
            BoardGameScenes.Shape(name, made);
            Group(made);
            foreach (GameObject root in made) root.SetActive(true);
        }

        /// <summary>Unloads the games' scenes and destroys every object (the scene's and those the code made), then runs frames
        /// for two seconds, and until the attribution hub's shutdown has ended, so that the awaits still pending from that scene
        /// (e.g. the inbox banners' 1.5 s delay, the hub's last flush) end before the next start.</summary>
        public static void Unload()
        {
            // The teardown runs on the loop's context as the frames do (the test framework may call it on another): what the
            // destroyed objects' async methods post, errors included, goes to the loop and not to the thread pool.
            var caller = System.Threading.SynchronizationContext.Current;
            EngineHost.Install();
            // The games' scenes go too: the next start begins with its first scene alone.
            for (int i = UnityEngine.SceneManagement.SceneManager.sceneCount - 1; i > 0; i--)
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i));
            foreach (Transform t in UObject.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t && t.parent == null) UObject.DestroyImmediate(t.gameObject);
            float until = Time.realtimeSinceStartup + 2f;
            EngineHost.RunUntil(() => Time.realtimeSinceStartup > until && !PelteRex.Domain.Attribution.SelvoroTracker.IsInitialized);
            System.Threading.SynchronizationContext.SetSynchronizationContext(caller);
        }

        static void RunInitializers(bool afterSceneLoad)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && (x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad).OrderBy(x => x.a.loadType);
            foreach ((MethodInfo m, _) in methods) m.Invoke(null, null);
        }

        // A root object, inactive until the scene is wired.
        static GameObject Root(string name, params Type[] types)
        {
            var go = new GameObject(name, types.Where(typeof(Transform).IsAssignableFrom).ToArray());
            go.SetActive(false);
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) Add(go, t);
            roots.Add(go);
            return go;
        }

        static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (!go.GetComponent(r.m_Type0)) go.AddComponent(r.m_Type0);
            return go.GetComponent(type) ?? Given(go.AddComponent(type));
        }

        // Fills the null serialized fields of the project's own types as a scene holds them: an asset from the
        // settings, the scene's component of that type, a prefab (a GameObject holding the component) for a
        // prefab field, else a child object holding the component; [Serializable] classes are wired within.
        // What the objects hold (HeldTable) comes first, so that a reference by type finds it; then each is wired.
        static void WireAll(Queue<Component> queue)
        {
            foreach (Component c in queue.ToList()) Wire(c, c, queue, 0, true);
            while (queue.Count > 0) { Component c = queue.Dequeue(); Wire(c, c, queue, 0); }
        }

        static void Wire(object target, Component owner, Queue<Component> queue, int depth, bool holdOnly = false)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    string held = HeldTable.FirstOrDefault(e => e.StartsWith(t.Name + "." + f.Name + ":"));
                    if (held != null) { Hold(target, f, held.Split(':')[1], owner, queue); continue; }
                    if (holdOnly) continue;
                    // A scene's sprite list holds its art, one per entry the code indexes (chests, tiers, avatars): blank sprites.
                    if (f.FieldType == typeof(Sprite[]) && f.GetValue(target) is Sprite[] { Length: 0 })
                        f.SetValue(target, Enumerable.Range(0, 10).Select(_ => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.one / 2)).ToArray());
                    if (f.FieldType.Assembly == engine) continue;
                    object value = f.GetValue(target);
                    Type type = f.FieldType;
                    if (typeof(ScriptableObject).IsAssignableFrom(type))
                    { if (!(value as UObject)) f.SetValue(target, Asset(type)); }
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !(value as UObject))
                        f.SetValue(target, Reference(type, f.Name, owner, queue));
                    else if (value != null && depth < 3 && type.IsClass && type.IsSerializable && !type.IsArray && !type.IsGenericType && type != typeof(string))
                        Wire(value, owner, queue, depth + 1);
                    else if (value is System.Collections.IList list && depth < 3)
                        foreach (object e in list)
                            if (e != null && !(e is UObject) && !(e is string) && e.GetType().IsClass && e.GetType().IsSerializable) Wire(e, owner, queue, depth + 1);
                }
        }

        static void Hold(object target, FieldInfo f, string names, Component owner, Queue<Component> queue)
        {
            object value = f.GetValue(target);
            Type[] types = names.Split(',').SelectMany(n => Enumerable.Repeat(n.Split('*')[0], n.Contains('*') ? int.Parse(n.Split('*')[1]) : 1))
                .Select(n => game.GetType(n) ?? engine.GetType(n, true)).ToArray();
            if (value is System.Collections.IList list)
            {
                if (list.Count == 0)
                    foreach (Type type in types)
                    {
                        GameObject one = Holding(null, f.Name, new[] { type }, owner, queue);
                        list.Add(f.FieldType.GetGenericArguments()[0] == typeof(GameObject) ? one : one.GetComponent(type));
                    }
                return;
            }
            // The object in the field, unless the field's type is a base of the held class: then one of that class takes its place.
            GameObject go = value as GameObject ? (GameObject)value : value as Component
                && (types[0].IsInstanceOfType(value) || !f.FieldType.IsAssignableFrom(types[0])) ? ((Component)value).gameObject : null;
            bool made = !go;
            go = Holding(go, f.Name, types, owner, queue);
            if (made) f.SetValue(target, f.FieldType == typeof(GameObject) ? go : go.GetComponent(f.FieldType));
        }

        // The object (one made where there is none) with the classes added. A prefab field (named so, or after the class its
        // object holds) keeps its object with the prefabs; a panel made here is inactive until the code shows it.
        static GameObject Holding(GameObject go, string field, Type[] types, Component owner, Queue<Component> queue)
        {
            bool prefab = field.ToLowerInvariant().Contains("prefab") || field == types[0].Name;
            if (!go)
            {
                go = new GameObject(prefab ? types[0].Name : field, typeof(RectTransform));
                go.transform.SetParent(owner.transform, false);
                if (field.EndsWith("Panel") || field.EndsWith("Panels")) go.SetActive(false);
            }
            if (prefab) go.transform.SetParent(prefabs.transform, false);
            foreach (Type type in types.Where(type => !go.GetComponent(type)))
                if (Add(go, type) is MonoBehaviour component) queue.Enqueue(component);
            return go;
        }

        // Gives a component its inspector values from SceneData, then the engine's placeholders within them.
        static Component Given(Component c)
        {
            string json = SceneData.FirstOrDefault(e => e.StartsWith(c.GetType().Name + ":"));
            if (json == null) return c;
            JsonUtility.FromJsonOverwrite(json = json.Substring(c.GetType().Name.Length + 1), c);
            Sized(c, Newtonsoft.Json.Linq.JObject.Parse(json));
            engine.GetType("UnityEngine.Placeholders").GetMethod("FillGiven", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { c });
            return c;
        }

        // The engine's JsonUtility takes no asset references: a list of assets gets as many (blank) entries as given, in the
        // given lists' entries too.
        static void Sized(object target, Newtonsoft.Json.Linq.JObject json)
        {
            foreach (Newtonsoft.Json.Linq.JProperty p in json.Properties())
                if (target.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is { FieldType: { IsArray: true } t } f
                    && p.Value is Newtonsoft.Json.Linq.JArray items)
                    if (typeof(UObject).IsAssignableFrom(t.GetElementType())) f.SetValue(target, Array.CreateInstance(t.GetElementType(), items.Count));
                    else if (f.GetValue(target) is Array entries)
                        for (int i = 0; i < entries.Length; i++)
                            if (items[i] is Newtonsoft.Json.Linq.JObject entry && entries.GetValue(i) != null) Sized(entries.GetValue(i), entry);
        }

        // What the main menu's scene objects hold without art: each tab toggle its three graphics (the icon is the
        // third) and each tab panel its content with the CanvasGroup that is faded; the overlays its buttons open are
        // hidden; the games tab holds the game grid, and the game choice lists whose tiles open a game's rooms.
        static void ShapeMainMenu(MainMenuPanel menu)
        {
            menu.dailyRewardPanel.SetActive(false);
            menu.inboxPanel.SetActive(false);
            // The support tab (whose chat starts as it shows) is hidden until its toggle shows it; the tabs' toggles are one group.
            menu.supportPanel.SetActive(false);
            var tabs = menu.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            foreach (UnityEngine.UI.Toggle tab in new[] { menu.leaderBoardButton, menu.socialButton, menu.gameButton, menu.shopButton, menu.supportButton }) tab.group = tabs;
            foreach (FieldInfo f in typeof(MainMenuPanel).GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.GetValue(menu) is UnityEngine.UI.Toggle toggle)
                    while (toggle.transform.childCount < 3) Child(toggle.transform, "Graphic" + toggle.transform.childCount);
                else if (f.GetValue(menu) is GameObject tab && f.Name.EndsWith("Panel") && tab.transform.childCount == 0)
                    Child(tab.transform, "Content").AddComponent<CanvasGroup>();
            menu.gamePanel.transform.GetChild(0).gameObject.AddComponent<PanelGameIcons>();
            Add(Child(menu.gamePanel.transform.GetChild(0), nameof(PanelGameChoice)), typeof(PanelGameChoice));
        }

        // The first profile's starter avatars as its scene lists them: the four free pictures, each a button with its
        // image and its picture.
        static void ShapeFirstProfile(UserProfileFirstUpdatePanel first)
        {
            for (int i = 1; first.userProfilePicChoice.Count < 4; i++)
            {
                GameObject avatar = Child(first.transform, "Avatar" + i);
                first.userProfilePicChoice.Add(new UserProfileFirstUpdatePanel.UserProfilePicChoice
                {
                    avatarPath = "avatars/" + i + ".png", avatarSelectButton = avatar.AddComponent<UnityEngine.UI.Button>(),
                    avatarSelectButtonImage = avatar.AddComponent<UnityEngine.UI.Image>(), avatarImageSprite = Child(avatar.transform, "Picture").AddComponent<UnityEngine.UI.Image>()
                });
            }
        }

        // The lottery event's detail: an overlay of the canvas, hidden until the banner carousel, the game info or an inbox banner
        // opens it; its tabs' panels hold the leaderboard and the history.
        static void ShapeLottery(Transform canvas)
        {
            GameObject lottery = Child(canvas, "LotteryEvent");
            lottery.SetActive(false);
            var controller = (LotteryEventController)Add(lottery, typeof(LotteryEventController));
            // The single-game key's button starts the event's quick match, a multi-game key's opens its game's card, as the
            // scene's OnClick holds them.
            foreach ((string key, UnityEngine.Events.UnityAction press) in new (string, UnityEngine.Events.UnityAction)[] { ("singleGameConnectKey", controller.OpenGamePanel),
                ("snake", controller.OpenSnakeGamePanel), ("mench", controller.OpenMenchGamePanel), ("dooz", controller.OpenDoozGamePanel),
                ("hokm", controller.OpenHokmGamePanel), ("backgammoon", controller.OpenBackgammoonGamePanel), ("uno", controller.OpenUnoGamePanel) })
                BoardGameScenes.Get<GameObject>(controller, key).AddComponent<UnityEngine.UI.Button>().onClick.AddListener(press);
            var tabs = (LotteryPanelTabs)Add(lottery, typeof(LotteryPanelTabs));
            // Each tab's button and panel are named after the tab (the placeholders were all "button" and "panel").
            foreach (string name in new[] { "lotteryTab", "leaderboardTab", "historyTab" })
            {
                var tab = BoardGameScenes.Get<LotteryPanelTabs.Tab>(tabs, name);
                tab.button.name = name;
                tab.panel.name = name + "Panel";
            }
            foreach ((string tab, Type part) in new[] { ("leaderboardTab", typeof(LotteryLeaderboardController)), ("historyTab", typeof(LotteryHistoryManager)) })
                Add(BoardGameScenes.Get<LotteryPanelTabs.Tab>(tabs, tab).panel, part);
        }

        // What the dialog prefab holds without art: each of its three buttons inside the object it shows, its label inside it.
        static void ShapeDialog(DialogPopup dialog)
        {
            for (int i = 1; i <= 3; i++)
            {
                Transform button = dialog.transform.Find("button" + i);
                button.SetParent(dialog.transform.Find("button" + i + "Object"), false);
                dialog.transform.Find("button" + i + "Text").SetParent(button, false);
            }
        }

        // Each result view holds its texts and its animator, whose controller goes through the states the popup's code names
        // by its "state" parameter (1 the fade-in, 2 its speed-up, 3 the fade-out; the fade-in and its speed-up end in the idle
        // state), at its "speed" parameter's pace; the states are named as the popup's code names them (the lose view's as the
        // win view's, the lottery lose view's as the lottery win view's).
        static void ShapeResultPopup(GameResultPopup popup)
        {
            foreach ((string view, string states) in new[] { ("Win", "Win"), ("Lose", "Win"), ("LotteryWin", "LotteryWin"), ("LotteryLose", "LotteryWin") })
            {
                var root = BoardGameScenes.Get<GameObject>(popup, "gameResult" + view + "Popup");
                Nest(popup, char.ToLower(view[0]) + view.Substring(1) + "Popup", root);
                var animator = BoardGameScenes.Get<Animator>(popup, "gameResult" + view + "PopupAnaimator");
                animator.transform.SetParent(root.transform, false);
                string state = "GameResult" + states + "PopupAnimation";
                var controller = animator.gameObject.AddComponent<BoardGameScenes.Controller>();
                (controller.parameter, controller.pace) = ("state", "speed");
                controller.states = new[] { "", state + "FadeIn", state + "FastForward", state + "FadeOut" };
                controller.next = new Dictionary<string, string> { [state + "FadeIn"] = state + "Idle", [state + "FastForward"] = state + "Idle" };
            }
        }

        // The owner's components whose (public) fields are named after a part (start with its name) sit inside that part's object.
        static void Nest(object owner, string part, GameObject into)
        {
            foreach (FieldInfo f in owner.GetType().GetFields().Where(f => f.Name.StartsWith(part) && typeof(Component).IsAssignableFrom(f.FieldType)))
                ((Component)f.GetValue(owner)).transform.SetParent(into.transform, false);
        }

        // The owner's other parts (its children) sit inside the object it shows and hides.
        static void Inside(Component owner, GameObject into)
        {
            foreach (Transform part in owner.transform.Cast<Transform>().Where(t => t.gameObject != into).ToList()) part.SetParent(into.transform, false);
        }

        // Each group (GroupTable) holds its parts, in the scene's objects and the prefabs.
        static void Group(IEnumerable<GameObject> made)
        {
            List<MonoBehaviour> components = made.Append(prefabs).SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
            foreach (string[] e in GroupTable.Select(e => e.Split(':')))
            {
                string[] path = e[0].Split('.');
                foreach (object owner in components.Where(c => c.GetType().Name == path[0]).Select(c => path.Skip(1).SkipLast(1).Aggregate((object)c, BoardGameScenes.Get<object>)))
                    foreach (string part in e[1].Split(',')) Part(owner, part).SetParent(Part(owner, path.Last()), false);
            }
        }

        static Transform Part(object owner, string field) => BoardGameScenes.Get<object>(owner, field) switch { GameObject go => go.transform, var part => ((Component)part).transform };

        // The profiles' send-message button, which their scene lists.
        static void ShapeSendMessage(PanelBase[] panels)
        {
            foreach (PanelBase panel in panels)
                if (panel.GetType().GetField("sendMessageButtons")?.GetValue(panel) is UnityEngine.UI.Button[] { Length: 0 })
                    panel.GetType().GetField("sendMessageButtons").SetValue(panel, new[] { Child(panel.transform, "sendMessageButton").AddComponent<UnityEngine.UI.Button>() });
        }

        // The people panel's side bar: its three tabs' buttons, each showing its tab (named after its class) as the scene's
        // OnClick holds it. The find-friends page's requests button opens its request panel, whose back button returns to the page.
        static void ShapePeople(PanelPeopel people)
        {
            var side = BoardGameScenes.Get<GameObject>(people, "Side");
            foreach ((string tab, UnityEngine.Events.UnityAction show) in new (string, UnityEngine.Events.UnityAction)[]
                { ("BtnFriends", people.ShowPanelListFriends), ("BtnRequests", people.ShowPanelListRequestFriends), ("BtnFindFriends", people.ShowPanelFindFriends) })
                Child(side.transform, tab).AddComponent<UnityEngine.UI.Button>().onClick.AddListener(show);
            foreach (GameObject tab in BoardGameScenes.Get<List<GameObject>>(people, "ChildPanels"))
                tab.name = tab.GetComponent<MonoBehaviour>().GetType().Name;
            FriendPageManager page = people.GetComponentInChildren<FriendPageManager>(true);
            Child(BoardGameScenes.Get<GameObject>(page, "mainPanel").transform, "BtnRequestPanel").AddComponent<UnityEngine.UI.Button>().onClick.AddListener(page.OpenRequestPanel);
            Child(BoardGameScenes.Get<GameObject>(page, "requestPanel").transform, "BtnBack").AddComponent<UnityEngine.UI.Button>().onClick.AddListener(page.OpenMainPanel);
        }

        // The chat's sticker button and the sticker sheet's close button: the picker's OpenPanel and ClosePanel, which nothing
        // in the code calls, are the scene's OnClick ("Sheet shown by OpenPanel and hidden by ClosePanel").
        static void ShapeStickers(SocialUIManager chats)
        {
            StickerController picker = chats.GetComponentInChildren<StickerController>(true);
            var sheet = BoardGameScenes.Get<GameObject>(picker, "stickerPanel");
            Child(chats.chatPageController.panelMessage.transform, "stickerButton").AddComponent<UnityEngine.UI.Button>().onClick.AddListener(picker.OpenPanel);
            Child(sheet.transform, "closeButton").AddComponent<UnityEngine.UI.Button>().onClick.AddListener(picker.ClosePanel);
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static ScriptableObject Asset(Type type) => assets.GetValueOrDefault(type);

        static Component Reference(Type type, string field, Component owner, Queue<Component> queue)
        {
            bool own = OwnParts.Split(' ').Contains(type.Name);
            Component found = own ? null : roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(type.IsInstanceOfType);
            if (found) return found;
            bool prefab = field.ToLowerInvariant().Contains("prefab");
            var go = new GameObject(prefab ? type.Name : field, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(prefab ? prefabs.transform : owner.transform, false);
            Component made = Add(go, type);
            // Part of its owner, a panel or a prefab it is active; one that a manager shows is inactive until the code shows it.
            go.SetActive(prefab || own || owner.GetComponentInParent<PanelBase>(true) || owner.transform.root == prefabs.transform);
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) queue.Enqueue(mb);
            return made;
        }
    }
}
