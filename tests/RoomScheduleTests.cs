/*
 * Schedules, looks up and cancels rooms through the singleton engine, collecting each result
 * through a handler that is removed again in finally. Every test uses a fresh 32-hex-digit Guid as
 * the room id, so earlier runs cannot collide with it. The assertions read the result lists right
 * after the calls, so they depend on results being delivered before each call returns.
 */
using System;
using System.Collections.Generic;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    // 申请、获取、取消房间：ButtonScheduleRoom_Click、ButtonGetRoom_Click、ButtonCancelRoom_Click 的调用。
    public class RoomScheduleTests
    {
        static int Schedule(string roomId)
        {
            // Always the same name, topic and other settings; only roomId changes. The last
            // argument, 4, is passed through unchanged.
            return AVDEngine.instance().scheduleRoomAsync("testroom", "回音会议", "1fdfdfd", roomId, "demo_host", "", "1234", "demo_host", 4);
        }

        static AVDEngine Engine()
        {
            // Calling init on every use is harmless, because a running engine returns 0 without
            // calling back again.
            AVDEngine.instance().initAsync("https://avd.example", "key", "secret");
            return AVDEngine.instance();
        }

        [Fact]
        public void ScheduleRoom_NewIdSucceeds_SameIdAgainFails()
        {
            var results = new List<Tuple<int, string>>();
            onScheduleRoomResult handler = (callId, result, id) => results.Add(Tuple.Create(result, id));
            AVDEngine engine = Engine();
            engine.onScheduleRoomResult += handler;
            try
            {
                string roomId = Guid.NewGuid().ToString("N");
                Assert.Equal(0, Schedule(roomId));
                // The second schedule call itself returns 0; the conflict shows up only as
                // Err_Room_InUsed in its result.
                Assert.Equal(0, Schedule(roomId));
                Assert.Equal(Tuple.Create(0, roomId), results[0]);
                Assert.Equal(Tuple.Create(ErrorCode.Err_Room_InUsed, roomId), results[1]);
            }
            finally { engine.onScheduleRoomResult -= handler; }
        }

        [Fact]
        public void GetRoom_CarriesScheduledName_UnknownIdGives404()
        {
            var rooms = new List<Tuple<int, string>>();
            var counts = new List<Tuple<int, uint>>();
            // roomName arrives as bytes and is decoded with Utils.GetUtf8String before comparing.
            onGetRoomResult roomHandler = (uint callId, int result, ref RoomInfo room) => rooms.Add(Tuple.Create(result, Utils.GetUtf8String(room.roomName)));
            onGetUsersCountResult countHandler = (callId, result, count, id) => counts.Add(Tuple.Create(result, count));
            AVDEngine engine = Engine();
            engine.onGetRoomResult += roomHandler;
            engine.onGetUsersCountResult += countHandler;
            try
            {
                string roomId = Guid.NewGuid().ToString("N");
                Schedule(roomId);
                engine.getRoomByRoomIdAsync(roomId);
                engine.getUsersCount(roomId);
                engine.getRoomByRoomIdAsync("no-such-room");
                Assert.Equal(Tuple.Create(0, "testroom"), rooms[0]);
                // A scheduled room that nobody has joined counts 0 users.
                Assert.Equal(Tuple.Create(0, 0u), counts[0]);
                Assert.Equal(ErrorCode.Err_Room_None, rooms[1].Item1);
            }
            finally
            {
                engine.onGetRoomResult -= roomHandler;
                engine.onGetUsersCountResult -= countHandler;
            }
        }

        [Fact]
        public void CancelRoom_RoomCanNoLongerBeGot()
        {
            var cancels = new List<int>();
            var gets = new List<int>();
            onCancelRoomResult cancelHandler = (callId, result, id) => cancels.Add(result);
            onGetRoomResult getHandler = (uint callId, int result, ref RoomInfo room) => gets.Add(result);
            AVDEngine engine = Engine();
            engine.onCancelRoomResult += cancelHandler;
            engine.onGetRoomResult += getHandler;
            try
            {
                string roomId = Guid.NewGuid().ToString("N");
                Schedule(roomId);
                engine.cancelRoomAsync(roomId);
                engine.getRoomByRoomIdAsync(roomId);
                engine.cancelRoomAsync(roomId);
                // The first cancel succeeds; the second finds no room and gets Err_Room_None, the
                // same code a lookup of the cancelled room gets.
                Assert.Equal(new[] { 0, ErrorCode.Err_Room_None }, cancels);
                Assert.Equal(new[] { ErrorCode.Err_Room_None }, gets);
            }
            finally
            {
                engine.onCancelRoomResult -= cancelHandler;
                engine.onGetRoomResult -= getHandler;
            }
        }
    }
}
