using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Social
{
    public sealed class SupportJobTests : SocialSession
    {
        // The support chat's network part as GoftinoManager runs it (no panel of the start's scene holds GoftinoManager):
        // a chat created, a message sent, the messages read back, through the service's addresses as the code writes them.
        [Fact]
        public void C8_the_support_chat_creates_one_chat_sends_and_reads_it_back()
        {
            Boot(Serve());
            PlayToMainMenu();
            Assert.False(Logged("Goftino init skipped"));
            GoftinoNetwork goftino = GoftinoNetwork.Instance;
            bool created = false, sent = false;
            GetChatsDataResponse read = null;
            goftino.StartCoroutine(goftino.GetUserData((ok, _, __) => created = ok));
            Assert.True(EngineHost.RunUntil(() => created, Frames));
            Assert.Equal(goftino.chatId, SelvoroManager.Instance.userData.localData.goftinodata.chatId);
            goftino.StartCoroutine(goftino.SendMessage("help", (ok, _, __) => sent = ok));
            Assert.True(EngineHost.RunUntil(() => sent, Frames));
            goftino.StartCoroutine(goftino.GetAllMessages(50, (ok, _, data) => read = data));
            Assert.True(EngineHost.RunUntil(() => read != null, Frames));
            Assert.Equal("help", read.data.messages.Last().content);
            Assert.Equal(2, read.data.messages.Length);
            Assert.Contains("UserId:[" + Me + "]", read.data.messages[0].content);
        }
    }
}
