/*
 * Tests screen recording, screen sharing and whiteboards, mostly inside a Window.Join() session
 * that the using block disposes at the end of each test. The recorder tests show that a screen and
 * an output file must both be set before startScreenRecord succeeds. The sharing test puts every
 * callback into one list, runs its whole publish, switch, subscribe and unpublish sequence, and
 * then compares the full list in order. The board tests follow a board through getWhiteBoards and
 * getSharedWhiteBoards as it is created, shared, closed, updated and removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    // 屏幕录制、屏幕共享与白板（MScreenRecorder、MScreen、MWhiteBoard）。
    public class ScreenBoardTests
    {
        /// <summary>
        /// Walks through the first and second click of the record button: pick the first enumerated
        /// screen, set rate, frame rate and file, start, then stop.
        /// </summary>
        [Fact]
        public void RecordScreen_FirstScreenStartsThenStops()
        {
            using (Window w = Window.Join())
            {
                // Button_recordscreen, first click
                List<ScreenWindow> windows = MScreenRecorder.getScreenWindows();
                // The expected enumeration puts the desktop first, so index 0 is the entry whose
                // type the next assert checks and which is then recorded.
                Assert.Equal("Desktop,Stand-in Window", string.Join(",", windows.Select(x => x.videodevice.device.name)));
                Assert.Equal(ScreenType.st_desktop, windows[0].type);
                // A return of 0 means success throughout these tests; failures come back as
                // ErrorCode values.
                Assert.Equal(0, w.screenRecorder.setRecordedScreen(windows[0]));
                w.screenRecorder.setVideoBitRate(2457600);
                w.screenRecorder.setVideoFps(15);
                w.screenRecorder.setRecorderFile("D:/screen.mp4");
                // Start succeeds here only because both the screen and the file were set above;
                // the next test shows start failing when either is missing.
                Assert.Equal(0, w.screenRecorder.startScreenRecord());
                Assert.True(w.screenRecorder.isStarted());
                // second click
                Assert.Equal(0, w.screenRecorder.stopScreenRecord());
                // After a stop, isStarted reports false again.
                Assert.False(w.screenRecorder.isStarted());
            }
        }

        /// <summary>
        /// Uses a bare MScreenRecorder with no joined room, so only the recorder's own status rules
        /// are exercised.
        /// </summary>
        [Fact]
        public void ScreenRecorder_ExtrasAndRules()
        {
            MScreenRecorder rec = new MScreenRecorder();
            // Before any setup, both start and stop return Err_Wrong_Status.
            Assert.Equal(ErrorCode.Err_Wrong_Status, rec.startScreenRecord());
            Assert.Equal(ErrorCode.Err_Wrong_Status, rec.stopScreenRecord());
            ScreenWindow unknown = new ScreenWindow();
            unknown.Init();
            unknown.videodevice.device.id = "screen_9";
            // The id "screen_9" matches no window from getScreenWindows, so setRecordedScreen
            // rejects the struct with Err_Not_Found.
            Assert.Equal(ErrorCode.Err_Not_Found, rec.setRecordedScreen(unknown));
            rec.setRecordedScreen(MScreenRecorder.getScreenWindows()[1]);
            // A screen is now selected but no file is set yet, and start still returns
            // Err_Wrong_Status.
            Assert.Equal(ErrorCode.Err_Wrong_Status, rec.startScreenRecord());
            rec.setRecorderFile("screen.mp4");
            Assert.Equal(0, rec.setVideoResolution(1280, 720));
            Assert.Equal(0, rec.setRecordedAudio(RecordAudioType.ra_user_all));
            // Once a file is set, start succeeds; resolution and audio choice are optional extras
            // and are set before it.
            Assert.Equal(0, rec.startScreenRecord());
            Assert.Equal(0, rec.pauseScreenRecord());
            Assert.Equal(0, rec.restoreScreenRecord());
            // Pause followed by restore leaves the recorder in the started state.
            Assert.True(rec.isStarted());
        }

        /// <summary>
        /// Callback results are expected to have arrived by the time the async calls return,
        /// because the event list is only checked at the end without waiting.
        /// </summary>
        [Fact]
        public void ScreenShare_PublishSwitchSubscribeUnpublish()
        {
            using (Window w = Window.Join())
            {
                MScreen mscreen = w.mscreen;
                // Each handler appends one line of text, so the final assert at the bottom checks
                // both which callbacks fired and the order they fired in.
                var events = new List<string>();
                mscreen.onPublishLocalResult += (r, id) => events.Add("published " + id + " " + r);
                mscreen.onPublishScreenNotify += (ref ScreenWindow from) => events.Add("notify " + from.videodevice.device.id);
                mscreen.onUnpublishLocalResult += (r, id) => events.Add("unpublished " + id + " " + r);
                mscreen.onSubscribeResult += (r, id) => events.Add("subscribe " + id + " " + r);
                mscreen.onUnsubscribeResult += (r, id) => events.Add("unsubscribe " + id + " " + r);

                List<ScreenWindow> wins = mscreen.getScreenWindow();
                Assert.Equal("Desktop", wins[0].videodevice.device.name);
                Assert.Equal(0, mscreen.publishScreenAsync(wins[0]));
                // Only one screen can be published at a time; a second publish returns
                // Err_Duplicate_Publish even for a different window.
                Assert.Equal(ErrorCode.Err_Duplicate_Publish, mscreen.publishScreenAsync(wins[1]));
                Assert.True(w.musers.getSelfUser().status.isScreenOn());
                // Switching replaces the published screen instead of adding a second one, and no
                // extra published or notify event is expected for it.
                Assert.Equal(0, mscreen.swithToScreen("window_1"));
                Assert.Equal("window_1", mscreen.getPublishedScreens().Single().videodevice.device.id);
                Assert.Equal(ErrorCode.Err_Not_Found, mscreen.swithToScreen("screen_9"));

                // Subscribing to the screen this user published reports Err_Invalid_Arg and an
                // unknown id reports Err_Not_Found, both through the callback; unsubscribe still
                // reports 0.
                mscreen.subscribeAsync("window_1");
                mscreen.subscribeAsync("nothing");
                mscreen.unsubscribeAsync("window_1");
                Assert.Empty(mscreen.getSubsrcibedScreens());
                // A render can be detached by the render object or by device id, and it can be
                // attached again after a detach.
                Assert.Equal(0, mscreen.attachRender("window_1", w.render2));
                Assert.Equal(0, mscreen.detachRender(w.render2));
                Assert.Equal(0, mscreen.attachRender("window_1", w.render2));
                Assert.Equal(0, mscreen.detachRenderWithDeviceId("window_1"));

                Assert.Equal(0, mscreen.unpublishScreenAsync());
                // A second unpublish returns Err_Wrong_Status and adds no event; the only
                // unpublished event names window_1, the screen active after the switch.
                Assert.Equal(ErrorCode.Err_Wrong_Status, mscreen.unpublishScreenAsync());
                Assert.Empty(mscreen.getPublishedScreens());
                // The desktop's id is screen_0, so the first two events name it; everything after
                // the switch names window_1.
                Assert.Equal(new[] { "published screen_0 0", "notify screen_0", "subscribe window_1 " + ErrorCode.Err_Invalid_Arg,
                    "subscribe nothing " + ErrorCode.Err_Not_Found, "unsubscribe window_1 0", "unpublished window_1 0" }, events);
            }
        }

        [Fact]
        public void CreateBoard_CreatesSharesAndSharesOwnBoardAgain()
        {
            using (Window w = Window.Join())
            {
                // Per the asserts, CreateBoard creates a board owned by test_001, keeps it in g_wb
                // and also shares it.
                w.CreateBoard();
                Whiteboard board = w.mwhite.getWhiteBoards().Single();
                Assert.Equal(w.g_wb.boardId, board.boardId);
                Assert.Equal("test_001", board.ownId);
                Assert.Equal("XXX白板", board.title);
                Assert.Equal(board.boardId, w.mwhite.getSharedWhiteBoards().Single().boardId);

                // The second call adds no board, because _is_exist_whitebaord is still set from
                // the first call.
                w.CreateBoard(); // refused by _is_exist_whitebaord
                Assert.Single(w.mwhite.getWhiteBoards());

                // WhiteBoard_OnCloseBoardNotify
                w.mwhite.closeBoard(board.boardId);
                // closeBoard only unshares: the board stays in getWhiteBoards. The flag is cleared
                // by hand, the way the close-notify handler would, so CreateBoard runs again.
                w._is_exist_whitebaord = false;
                Assert.Empty(w.mwhite.getSharedWhiteBoards());
                // Because the board still exists, CreateBoard shares the same board again instead
                // of adding a second one.
                w.CreateBoard();
                Assert.Single(w.mwhite.getWhiteBoards());
                Assert.Equal(board.boardId, w.mwhite.getSharedWhiteBoards().Single().boardId);
            }
        }

        [Fact]
        public void StopBoard_RemovesEveryBoard()
        {
            using (Window w = Window.Join())
            {
                w.CreateBoard();
                // A board owned by another user is added directly, to show that RemoveWhiteBoard
                // removes every board regardless of owner.
                w.mwhite.createBoard(new Whiteboard { boardId = "other", ownId = "rtsp_user1" });
                w.RemoveWhiteBoard();
                Assert.Empty(w.mwhite.getWhiteBoards());
                // RemoveWhiteBoard also clears the flag, so a later CreateBoard is not refused.
                Assert.False(w._is_exist_whitebaord);
            }
        }

        [Fact]
        public void SetBackground_CapturedFileOnLastBoard()
        {
            using (Window w = Window.Join())
            {
                w.CreateBoard();
                // Button_setBkGroud
                w.render1.enableCapture(true);
                // The path is the application base directory with hello.jpg appended.
                string path_use = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "hello.jpg");
                // Capturing only works while capture is enabled; 100 is the quality argument.
                Assert.Equal(0, w.render1.captureImage(path_use, 100));
                Assert.Equal(0, w.mwhite.setBackground(w.g_wb.boardId, path_use));
                // setBackground with a file path stores that path in the board's filenamebkg.
                Assert.Equal(path_use, w.mwhite.getWhiteBoards().Single().filenamebkg);

                w.render1.enableCapture(false);
                // These are the failure cases: disabled capture gives Err_Wrong_Status, quality 0
                // gives Err_Invalid_Arg and an empty path makes setBackground return -1.
                Assert.Equal(ErrorCode.Err_Wrong_Status, w.render1.captureImage(path_use, 100));
                w.render1.enableCapture(true);
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.render1.captureImage(path_use, 0));
                Assert.Equal(-1, w.mwhite.setBackground(w.g_wb.boardId, ""));
            }
        }

        [Fact]
        public void WhiteboardExtras_UpdateSizeColourDetachAndRules()
        {
            using (Window w = Window.Join())
            {
                MWhiteBoard mwhite = w.mwhite;
                var wb = new Whiteboard { boardId = "b1", ownId = "test_001", title = "一" };
                // Init runs before createBoard. Creating the same boardId a second time returns
                // Err_Invalid_Arg.
                wb.Init();
                Assert.Equal(0, mwhite.createBoard(wb));
                Assert.Equal(ErrorCode.Err_Invalid_Arg, mwhite.createBoard(wb));
                wb.title = "二";
                // updateBoard replaces the stored fields, so the title read back below is the new
                // one.
                Assert.Equal(0, mwhite.updateBoard("b1", wb));
                Assert.Equal(0, mwhite.setWidth("b1", 640));
                Assert.Equal(0, mwhite.setHeight("b1", 480));
                // The colour overload takes four chars and stores them as byte r, g, b, a, so 10,
                // 20, 30, 40 come back as the bytes checked below.
                Assert.Equal(0, mwhite.setBackground("b1", (char)10, (char)20, (char)30, (char)40));
                // attachBoard stores 7 as wndid, and detachBoard resets it to 0.
                Assert.Equal(0, mwhite.attachBoard("b1", 7));
                Whiteboard got = mwhite.getWhiteBoards().Single();
                Assert.Equal("二", got.title);
                Assert.Equal(640u, got.width);
                Assert.Equal(480u, got.height);
                Assert.Equal(7u, got.wndid);
                Assert.Equal(new byte[] { 10, 20, 30, 40 }, new[] { got.clr.r, got.clr.g, got.clr.b, got.clr.a });
                Assert.Equal(0, mwhite.detachBoard("b1"));
                Assert.Equal(0u, mwhite.getWhiteBoards().Single().wndid);

                Assert.Equal(0, mwhite.shareBoard("b1"));
                Assert.Single(mwhite.getSharedWhiteBoards());
                // closeBoard removes a shared board from the shared list but keeps it in the board
                // list.
                Assert.Equal(0, mwhite.closeBoard("b1"));
                Assert.Empty(mwhite.getSharedWhiteBoards());
                mwhite.redrawallannotaiton();
                Assert.Equal(ErrorCode.Err_Not_Found, mwhite.shareBoard("nothing"));
                // An empty boardId is refused, just like a duplicate one.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, mwhite.createBoard(new Whiteboard { boardId = "" }));
            }
        }
    }
}
