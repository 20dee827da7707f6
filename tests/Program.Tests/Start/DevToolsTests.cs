using ProgramStart;
using UnityEngine;
using Xunit;

namespace Program.Tests.Start
{
    // D1-D2: the developers' tools from the start's console lines (add, set, menu), as the editor's Play Mode runs them.
    public sealed class DevToolsTests : StartSession
    {
        static void Line(string line) => Assert.True(GameStart.DevCommand(line.Split(' ')[0], line));

        [Fact]
        public void D1_D2_the_chat_store_backends_pass_their_self_test_and_the_leaderboard_and_a_pack_purchase_run_from_the_testers()
        {
            Boot(Serve());
            PlayToMainMenu();
            // The chat store's self-test runs as it is added (its Start), through both backends, SQLite then JSON.
            Line("add ChatServiceTester");
            Assert.True(EngineHost.RunUntil(() => Logged("FINAL RESULT"), Frames));
            Assert.True(Logged("TESTING: SQLite") && Logged("TESTING: Json") && Logged("54 passed, ❌ 0 failed"));
            // The leaderboard: fetched, then served from the session's cache for the same account.
            Line("add LeaderboardApiTester");
            Line("menu LeaderboardApiTester Test GET Leaderboard");
            Assert.True(EngineHost.RunUntil(() => Logged("[Leaderboard] GET ok"), Frames));
            Assert.True(Logged("season=yes, games=0, globalSeasonParticipants=1, globalLevelParticipants=1, servedFromCache=False"));
            Line("menu LeaderboardApiTester Test GET Leaderboard");
            Assert.True(EngineHost.RunUntil(() => Logged("servedFromCache=True"), Frames));
            // The inspector's pack and price, set from JSON, are the ones bought.
            Line("add StickerApiTester");
            Line("set StickerApiTester {\"packId\":2,\"expectedPrice\":50}");
            Line("menu StickerApiTester Test POST purchase pack");
            Assert.True(EngineHost.RunUntil(() => Logged("[Sticker] PURCHASE ok: packId=2 alreadyOwned=False pricePaid=50 unit=1"), Frames));
        }
    }
}
