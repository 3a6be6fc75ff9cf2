/*
 * Joins, leaves and tears down rooms, and checks room data and user management through a Window
 * helper and the singleton engine. UsersCount asks the engine for a room's head count and reads it
 * through a temporary handler. Leaving, kicking out and uninitializing are each checked by what
 * remains reachable afterwards: counts, exceptions and handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    // 加入、离开房间，关闭窗口，以及房间数据与用户（Room、MUserManager 的公开调用）。
    public class RoomTests
    {
        static uint UsersCount(string roomId)
        {
            // uint.MaxValue stays only if no count result arrives before getUsersCount returns, so
            // a missing callback shows up as that value in the assertions.
            uint count = uint.MaxValue;
            onGetUsersCountResult handler = (callId, result, usersCount, id) => count = usersCount;
            AVDEngine engine = Window.Engine();
            engine.onGetUsersCountResult += handler;
            engine.getUsersCount(roomId);
            engine.onGetUsersCountResult -= handler;
            return count;
        }

        [Fact]
        public void JoinRoom_ListsUserAndLocalDevices()
        {
            using (Window w = Window.Join())
            {
                Assert.Equal(new[] { 0 }, w.joinResults);
                Assert.Equal(new[] { "test_001" }, w.users.Select(u => u.userId));
                Assert.Equal("用户1", Utils.GetUtf8String(w.users[0].userName));
                Assert.Equal("Stand-in Microphone", w.microphones.Single().name);
                Assert.Equal("camera_1,camera_2", string.Join(",", w.cams.Select(c => c.videodevice.device.id)));
                // Capability widths come in camera order: 640, then 1280.
                Assert.Equal(new uint[] { 640, 1280 }, w.capabilities.Select(c => c.width));
                Assert.Empty(w.campubs);
                Assert.Equal(1u, UsersCount(w.roomId));
            }
        }

        [Fact]
        public void JoinRoom_UnscheduledOrTwiceFails()
        {
            using (Window unscheduled = Window.Join(Guid.NewGuid().ToString("N")))
                Assert.Equal(new[] { ErrorCode.Err_Room_None }, unscheduled.joinResults);
            using (Window w = Window.Join())
            {
                w.room.joinAsync("test_001", "用户1", "");
                // joinResults keeps every join result, so the repeated join appends
                // Err_User_DuplicateJoin after the first 0.
                Assert.Equal(new[] { 0, ErrorCode.Err_User_DuplicateJoin }, w.joinResults);
            }
        }

        [Fact]
        public void LeaveRoom_RemovesUserRtspUserAndBoards()
        {
            // Not in a using block, because the test calls Leave itself and then inspects the
            // window.
            Window w = Window.Join();
            w.RtspInvite();
            var wb = new Whiteboard { boardId = "board_1", ownId = "test_001" };
            w.mwhite.createBoard(wb);
            // Two users: the local user plus the invited rtsp_user1.
            Assert.Equal(2u, UsersCount(w.roomId));

            w.Leave();

            Assert.Equal(0u, UsersCount(w.roomId));
            // After leaving, module calls throw instead of returning empty results.
            Assert.Throws<Exception>(() => w.mvideo.getPublishedCameras());
            using (Window again = Window.Join(w.roomId))
                Assert.Empty(again.mwhite.getWhiteBoards());
        }

        [Fact]
        public void CloseWindow_DetachesHandlersAndUninitDestroysRooms()
        {
            Window w = Window.Join();
            var scheduled = new List<int>();
            var uninit = new List<int>();
            onScheduleRoomResult handler = (callId, result, id) => scheduled.Add(result);
            AVDEngine engine = AVDEngine.instance();
            // Adding and removing through two separate wrappers of the same handler still detaches
            // it, because delegate equality compares target and method. The empty scheduled list
            // below depends on this.
            engine.onScheduleRoomResult += new onScheduleRoomResult(handler);
            engine.onUninitResult += uninit.Add;

            // MainWindow_Closed
            engine.onScheduleRoomResult -= new onScheduleRoomResult(handler);
            engine.uninit();

            engine.onUninitResult -= uninit.Add;
            Assert.Equal(new[] { 0 }, uninit);
            Assert.False(engine.isWorking());
            // uninit drops the room's handle to 0, and user-manager calls then throw.
            Assert.Equal(0, w.room.getHandle());
            Assert.Throws<Exception>(() => w.musers.getParticipantsCount());
            Assert.Equal(0u, UsersCount(w.roomId));
            Window.ScheduleRoom();
            Assert.Empty(scheduled);
        }

        [Fact]
        public void RoomData_StatusAppDataKickoutAndInfo()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                Room room = w.room;
                // bytes_sent counts only successful sends: "é" is 2 UTF-8 bytes and "abc" is 3,
                // giving 5. The failed send to nobody adds nothing.
                Assert.Equal(0, room.sendPublicData("é"));
                Assert.Equal(ErrorCode.Err_Not_Found, room.sendPrivateData("x", "nobody"));
                Assert.Equal(0, room.sendPrivateData("abc", "rtsp_user1"));
                Assert.Equal(5, room.getRoomStats().netstats.bytes_sent);

                room.updateAppData("topic", "周会");
                Assert.Equal("周会", room.getAppData("topic"));
                room.updateRoomStatus(RoomStatus.rs_locked);
                Assert.Equal(RoomStatus.rs_locked, room.getRoomStatus());
                room.closeRoom();
                // closeRoom moves the status to rs_closed, replacing the rs_locked set just
                // before.
                Assert.Equal(RoomStatus.rs_closed, room.getRoomStatus());

                Assert.Equal(w.roomId, room.getRoomId());
                Assert.Equal("1fdfdfd", room.getAppRoomId());
                Assert.Equal("testroom", room.getRoomName());
                Assert.Equal("回音会议", room.getRoomTopic());
                Assert.Equal("demo_host", room.getRoomInfo().ownerId);
                Assert.Equal("true", room.getOption(RoomOption.ro_audio_auto_subscribe));

                Assert.Equal(ErrorCode.Err_Not_Found, room.kickoutUser("nobody"));
                Assert.Equal(0, room.kickoutUser("rtsp_user1"));
                Assert.False(w.musers.hasUser("rtsp_user1"));

                // reJoin fires the join result again, so joinResults grows to two zeros and the
                // local user is back.
                Assert.Equal(0, room.reJoin());
                Assert.Equal(new[] { 0, 0 }, w.joinResults);
                Assert.True(w.musers.hasUser("test_001"));
            }
        }

        [Fact]
        public void Users_GetUpdateSelfDataStatusAndOwner()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                MUserManager musers = w.musers;
                Assert.True(musers.hasUser("rtsp_user1"));
                Assert.False(musers.hasUser("nobody"));
                User rtsp = musers.getUser("rtsp_user1");
                Assert.True(rtsp.status.isMicrophoneOn());

                // The name is encoded to a fixed-size UTF-8 byte array, capped at
                // Utils.Max_UserName.
                rtsp.userName = Utils.StrToUtf8ByteArray("门口摄像头", Utils.Max_UserName, true);
                Assert.Equal(0, musers.updateUser(rtsp));
                Assert.Equal("门口摄像头", Utils.GetUtf8String(musers.getUser("rtsp_user1").userName));
                rtsp.userId = "nobody";
                // Once the id is changed to an unknown one, the same struct is refused with
                // Err_Not_Found.
                Assert.Equal(ErrorCode.Err_Not_Found, musers.updateUser(rtsp));

                musers.updateSelfUserData("data-1");
                Assert.Equal("data-1", musers.getSelfUserData());
                musers.updateSelfUserStatus((uint)Status.screen_on);
                User self = musers.getSelfUser();
                Assert.Equal("test_001", self.userId);
                // Only screen_on was passed, yet hasCamera still reports true and the camera stays
                // off, so camera presence is not cleared by this call.
                Assert.True(self.status.isScreenOn() && self.status.hasCamera() && !self.status.isCameraOn());
                Assert.True(musers.isSelfUser(musers.getSelfUserId()));

                Assert.True(musers.isSelfDevice("camera_1"));
                // A device id maps back to its owner's id and name; an unknown device gives an
                // empty id.
                Assert.Equal("rtsp_user1", musers.getOwnerId("rtsp_user1_rtsp"));
                Assert.Equal("门口摄像头", musers.getOwnerName("rtsp_user1_rtsp"));
                Assert.Equal("", musers.getOwnerId("nothing"));
            }
        }
    }
}
