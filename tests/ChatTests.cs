/*
 * Sends public and private chat messages and reads them back through the paged history calls. In
 * getPublicHistoryMessage, the bool picks oldest-first (true) or newest-first (false), the second
 * argument is the start position and the third is the page size. Private history is kept per peer
 * and never shows up in public history.
 */
using System.Linq;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    // 发送消息、公聊记录与私聊（MChat）。
    public class ChatTests
    {
        // ButtonSendPublicMessage_Click：编号在前，如 "0hello 你们好！"
        static void SendPublicMessages(MChat mchat, int count)
        {
            // Each message starts with its index, so order checks can read the index off the text.
            for (int msgindex = 0; msgindex < count; msgindex++)
                Assert.Equal(0, mchat.sendPublicMessage(msgindex.ToString() + "hello 你们好！"));
        }

        [Fact]
        public void SendPublicMessage_LandsWithSender()
        {
            using (Window w = Window.Join())
            {
                SendPublicMessages(w.mchat, 2);
                var list = w.mchat.getPublicHistoryMessage(true, 0, 10);
                Assert.Equal(new[] { "0hello 你们好！", "1hello 你们好！" }, list.Select(m => m.message));
                // Every message comes back tagged with the local user's id and display name.
                Assert.All(list, m => Assert.Equal("test_001", m.fromId));
                Assert.All(list, m => Assert.Equal("用户1", m.fromName));
            }
        }

        [Fact]
        public void PublicHistory_ReturnsEveryMessageInOrder()
        {
            using (Window w = Window.Join())
            {
                SendPublicMessages(w.mchat, 25);
                // Button_getpubchatlist
                var list = w.mchat.getPublicHistoryMessage(true, 0, (uint)w.mchat.all_max_item);
                Assert.Equal(Enumerable.Range(0, 25).Select(i => i + "hello 你们好！"), list.Select(m => m.message));
            }
        }

        [Fact]
        public void PublicHistory_NewestFirstAndShortPages()
        {
            using (Window w = Window.Join())
            {
                SendPublicMessages(w.mchat, 25);
                var newest = w.mchat.getPublicHistoryMessage(false, 0, 3);
                Assert.Equal(new[] { "24hello 你们好！", "23hello 你们好！", "22hello 你们好！" }, newest.Select(m => m.message));
                // A page size larger than the history returns every message, here 25, without
                // failing.
                Assert.Equal(25, w.mchat.getPublicHistoryMessage(false, 0, 100).Count);
                // Starting at 22 with page size 10 returns only the three messages left: 22, 23
                // and 24.
                var tail = w.mchat.getPublicHistoryMessage(true, 22, 10);
                Assert.Equal(new[] { "22hello 你们好！", "23hello 你们好！", "24hello 你们好！" }, tail.Select(m => m.message));
                // 一页多于 20 条：缓冲先加大
                Assert.Equal("24hello 你们好！", w.mchat.getPublicHistoryMessageInner(true, 0, 25)[24].message);
            }
        }

        [Fact]
        public void SendMessage_LongIsCutEmptyRefused()
        {
            using (Window w = Window.Join())
            {
                Assert.Equal(0, w.mchat.sendPublicMessage(new string('a', 1500)));
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.mchat.sendPublicMessage(""));
                // The 1500-character message is stored cut to 1024 characters, and the empty one
                // is refused, so exactly one message is stored.
                Assert.Equal(1024, w.mchat.getPublicHistoryMessage(true, 0, 10).Single().message.Length);
            }
        }

        [Fact]
        public void PrivateChat_KeptPerPair()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                Assert.Equal(0, w.mchat.sendPrivateMessage("只给你", "rtsp_user1"));
                // Sending to an unknown user is refused and is not stored.
                Assert.Equal(ErrorCode.Err_Not_Found, w.mchat.sendPrivateMessage("x", "nobody"));
                var list = w.mchat.getPrivateHistoryMessage("rtsp_user1", true, 0, 10);
                Assert.Equal("只给你", list.Single().message);
                w.mchat.sendPrivateMessage("第二条", "rtsp_user1");
                // Newest-first order puts the second private message ahead of the first.
                Assert.Equal("第二条|只给你", string.Join("|", w.mchat.getPrivateHistoryMessage("rtsp_user1", false, 0, 10).Select(m => m.message)));
                Assert.Empty(w.mchat.getPublicHistoryMessage(true, 0, 10));
            }
        }
    }
}
