/*
 * Tests outgoing users, server-side recording and engine-level calls. Results arrive through
 * callbacks that fill local lists, and each list is compared after the calls that trigger it.
 * Handlers are attached to the objects returned by instance() and removed in finally blocks, so
 * they do not outlive the test even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    // 外部接入用户（AVDOutgoing）、服务器录制（AVDRecord）与引擎的其余调用。
    public class ServerTests
    {
        [Fact]
        public void OutgoingUser_JoinsListsAndIsDestroyed()
        {
            using (Window w = Window.Join())
            {
                // created and destroyed collect result codes in call order; joined and listed
                // collect user ids.
                var created = new List<int>();
                var destroyed = new List<int>();
                var joined = new List<string>();
                var listed = new List<string>();
                onCreateOutgoingUser onCreate = (callId, result, roomId, userid, address) => created.Add(result);
                onDestoryOutgoingUser onDestroy = (callId, result, roomId, userid, address) => destroyed.Add(result);
                onGetOutgoingUsers onGet = (callId, result, roomId, users, n) =>
                {
                    for (int i = 0; i < n; i++)
                        listed.Add(((User)Marshal.PtrToStructure(users + i * Marshal.SizeOf(typeof(User)), typeof(User))).userId);
                };
                MUserManager.D_onUserJoinNotify onJoin = (ref User u) => joined.Add(u.userId);
                AVDOutgoing outgoing = AVDOutgoing.instance();
                outgoing.onCreateOutgoingUser += onCreate;
                outgoing.onDestoryOutgoingUser += onDestroy;
                outgoing.onGetOutgoingUsers += onGet;
                w.musers.onUserJoinNotify += onJoin;
                try
                {
                    // Inviting twice yields results 0 then Err_User_DuplicateJoin, and the join
                    // notify fires only once.
                    w.RtspInvite();
                    w.RtspInvite();
                    outgoing.getOutgoingUsers(w.roomId);
                    Assert.Equal(new[] { 0, ErrorCode.Err_User_DuplicateJoin }, created);
                    Assert.Equal(new[] { "rtsp_user1" }, joined);
                    Assert.Equal(new[] { "rtsp_user1" }, listed);

                    // Destroying twice yields 0 then Err_Not_Found, and the user is no longer in
                    // the room.
                    outgoing.destoryOutgoingUser(w.roomId, "rtsp_user1", "");
                    outgoing.destoryOutgoingUser(w.roomId, "rtsp_user1", "");
                    Assert.Equal(new[] { 0, ErrorCode.Err_Not_Found }, destroyed);
                    Assert.False(w.musers.hasUser("rtsp_user1"));
                    w.rtsp_user.userId = null;

                    User u = new User { userId = "rtsp_2", userName = new byte[32] };
                    // A new Guid in "N" form names no existing room, so the create callback
                    // reports Err_Room_None.
                    outgoing.createOutgoingUser(Guid.NewGuid().ToString("N"), ref u, "rtsp://x", "", "", "");
                    Assert.Equal(ErrorCode.Err_Room_None, created.Last());
                }
                finally
                {
                    outgoing.onCreateOutgoingUser -= onCreate;
                    outgoing.onDestoryOutgoingUser -= onDestroy;
                    outgoing.onGetOutgoingUsers -= onGet;
                }
            }
        }

        // ButtonCancelRoom_Click 与 Video_onSubscribeResult 的 svrrec 分支（m_test_svrrec 关闭）
        [Fact]
        public void ServerRecord_CreateStopInfoListDelete()
        {
            // The sequence creates a record for the invited user's camera, stops it, lists it and
            // deletes it twice, checking the callback order.
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                AVDRecord rec = AVDRecord.instance();
                RecordInfo currec = new RecordInfo();
                var events = new List<string>();
                // currec is overwritten only when creation succeeds, so it ends up carrying the
                // server's id and status.
                onCreateUserRecord onCreate = (uint callId, int result, ref RecordInfo info) => { if (0 == result) currec = info; events.Add("create " + result); };
                // A successful stop immediately asks for the record's info, which is why an info
                // event sits between stop and list in the expected sequence.
                onStopRecord onStop = (callId, result, recordId) => { events.Add("stop " + result); if (0 == result) rec.getRecordInfo(recordId); };
                onRecordInfo onInfo = (uint callId, int result, ref RecordInfo info) => events.Add("info " + info.status);
                // Only the first RecordInfo in items is read, which is enough because the expected
                // total is 1.
                onRecordInfos onInfos = (callId, result, total, begin, items, n) => events.Add("list " + total + " " + ((RecordInfo)Marshal.PtrToStructure(items, typeof(RecordInfo))).id);
                onDeleteRecord onDelete = (callId, result, recordId) => events.Add("delete " + result);
                rec.onCreateUserRecord += onCreate;
                rec.onStopRecord += onStop;
                rec.onRecordInfo += onInfo;
                rec.onRecordInfos += onInfos;
                rec.onDeleteRecord += onDelete;
                try
                {
                    // getOwnerId maps the camera device id to its owning user, so the record
                    // targets rtsp_user1.
                    currec.initUserInfo(w.roomId, w.mvideo.getOwnerId("rtsp_user1_rtsp"));
                    currec.fileType = MediaFileType.mt_mp4;
                    currec.name = Utils.StrToUtf8ByteArray("rec_" + w.roomId + "_rtsp_user1", 64, true);
                    Assert.Equal(0, rec.createUserRecord(ref currec));
                    Assert.True(currec.isValid());
                    // A valid record in recording state here means the create callback had already
                    // filled currec before createUserRecord returned.
                    Assert.Equal(RecordStatus.rs_recording, currec.status);

                    rec.stopRecord(currec.id);
                    rec.findRecordInfos(0, 100, w.roomId);
                    rec.deleteRecord(currec.id);
                    rec.deleteRecord(currec.id);
                    // After a stop the record reports rs_availble. The second delete of the same
                    // id fails with Err_Not_Found.
                    Assert.Equal(new[] { "create 0", "stop 0", "info rs_availble", "list 1 " + currec.id, "delete 0", "delete " + ErrorCode.Err_Not_Found }, events);

                    RecordInfo nobody = new RecordInfo();
                    nobody.initUserInfo(w.roomId, "nobody");
                    // A user that is not in the room makes creation fail through the callback with
                    // Err_Not_Found, not through the return value.
                    rec.createUserRecord(ref nobody);
                    Assert.Equal("create " + ErrorCode.Err_Not_Found, events.Last());
                }
                finally
                {
                    rec.onCreateUserRecord -= onCreate;
                    rec.onStopRecord -= onStop;
                    rec.onRecordInfo -= onInfo;
                    rec.onRecordInfos -= onInfos;
                    rec.onDeleteRecord -= onDelete;
                }
            }
        }

        [Fact]
        public void EngineExtras_VersionFunctionsAndAppRoomId()
        {
            // Engine-level calls need no joined room.
            AVDEngine engine = Window.Engine();
            Assert.NotEmpty(engine.getVersion());
            Assert.Equal("no such room", engine.getErrorMessage(ErrorCode.Err_Room_None));
            engine.setProxy(ProxyType.PROXY_SOCKS5, "127.0.0.1", 1080, "u", "p");
            // getFunctions reports every ft_all bit, so combined flags pass hasFunction, while a
            // flag value the engine does not report fails it.
            Assert.Equal((int)FunctionType.ft_all, engine.getFunctions());
            Assert.True(engine.hasFunction(FunctionType.ft_chat | FunctionType.ft_video));
            Assert.False(engine.hasFunction((FunctionType)0x08000000));
            engine.setOption(EngineOption.eo_audio_aec_Enable, "1");
            // An option value set as a string reads back unchanged.
            Assert.Equal("1", engine.getOption(EngineOption.eo_audio_aec_Enable));

            string appRoomId = Guid.NewGuid().ToString("N");
            string roomId = Guid.NewGuid().ToString("N");
            var found = new List<string>();
            onGetRoomResult handler = (uint callId, int result, ref RoomInfo room) => found.Add(result + " " + room.roomId);
            engine.onGetRoomResult += handler;
            try
            {
                // A room scheduled under a fresh app room id can then be found by that id alone;
                // exactly one callback is expected, carrying result 0 and the scheduled roomId.
                engine.scheduleRoomAsync("testroom", "", appRoomId, roomId, "demo_host", "", "", "demo_host", 4);
                engine.getRoomByAppRoomIdAsync(appRoomId);
                Assert.Equal(new[] { "0 " + roomId }, found);
            }
            finally { engine.onGetRoomResult -= handler; }
        }
    }
}
