/*
 * Drives one room session against the AVD SDK for tests. Join builds the room and its modules in a
 * fixed order, hooks every handler, then starts the asynchronous join. The handlers record what
 * they see in the public lists (joinResults, calls, exported) and buffer exported audio in fs, so
 * tests can check results afterwards. Leave, which Dispose also runs, tears the session down in
 * reverse. It does nothing once room is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dorritix.avd;

namespace AVDTest.Tests
{
    /// <summary>
    /// The room side of MainWindow: its module fields, built in ButtonJoinRoom_Click's order, with
    /// Room_onJoinResult's reads kept for the tests; Leave makes ButtonLeaveRoom_Click's calls.
    /// </summary>
    sealed class Window : IDisposable
    {
        public string roomId;
        public Room room;
        public MUserManager musers;
        public MAudioexport maudioexport;
        public MVideo mvideo;
        public MAudio maudio;
        public MChat mchat;
        public MScreen mscreen;
        public MLocalrecord mlocal;
        public MWhiteBoard mwhite;
        public MScreenRecorder screenRecorder;
        public MVideoDevice videoDevice;
        public MAudioDevice audioDevice;
        public string issubAuto;
        /// <summary>
        /// Leave reads userId as a flag. It is null until RtspInvite sets it, and Leave clears it
        /// again after destroying the outgoing user.
        /// </summary>
        public User rtsp_user = new User();
        public VideoRender render1 = VideoRender.createRender((IntPtr)1);
        public VideoRender render2 = VideoRender.createRender((IntPtr)2);
        public Camera _came = new Camera();
        /// <summary>
        /// Each entry holds the action, the device id or render, and the value the SDK call
        /// returned, e.g. "subscribed dev1 0".
        /// </summary>
        public readonly List<string> calls = new List<string>(); // what the video handlers called, with the results
        public Stream fs;
        public bool _is_exist_whitebaord = false;
        public Whiteboard g_wb = new Whiteboard();
        public readonly List<string> exported = new List<string>();

        /// <summary>
        /// One entry per onJoinResult callback. The device and participant lists below are filled
        /// only when the result is 0 and stay null otherwise.
        /// </summary>
        public readonly List<int> joinResults = new List<int>();
        public List<Device> microphones;
        public List<Camera> cams;
        public List<CameraCapability> capabilities;
        public List<User> users;
        public List<Camera> campubs;

        /// <summary>
        /// Runs initAsync on the shared engine every time it is called, then returns that same
        /// instance.
        /// </summary>
        public static AVDEngine Engine()
        {
            AVDEngine.instance().initAsync("https://avd.example", "key", "secret");
            return AVDEngine.instance();
        }

        /// ButtonScheduleRoom_Click with a new room id.
        public static string ScheduleRoom()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a fresh room.
            string roomId = Guid.NewGuid().ToString("N");
            Engine().scheduleRoomAsync("testroom", "回音会议", "1fdfdfd", roomId, "demo_host", "", "1234", "demo_host", 4);
            return roomId;
        }

        public static Window Join(string roomId = null, string userId = "test_001", string userName = "用户1", string issubAuto = "true")
        {
            var w = new Window();
            w.issubAuto = issubAuto;
            w.roomId = roomId ?? ScheduleRoom();
            w.room = Room.obtain(w.roomId);
            // The audio auto-subscribe option is set before joinAsync. The same issubAuto string
            // later decides whether Audio_onMicrophoneStatusNotify subscribes by hand.
            w.room.setOption(RoomOption.ro_audio_auto_subscribe, w.issubAuto);
            w.room.onJoinResult += w.Room_onJoinResult;
            w.mvideo = MVideo.getVideo(w.room);
            w.maudio = MAudio.getAudio(w.room);
            w.mchat = MChat.getChat(w.room);
            w.mscreen = MScreen.getScreen(w.room);
            w.musers = MUserManager.getUserManager(w.room);
            w.mlocal = MLocalrecord.getMlocalRecoard(w.room);
            w.mwhite = MWhiteBoard.getWhiteboard(w.room);
            w.maudioexport = MAudioexport.getAudioexport(w.room);
            w.screenRecorder = new MScreenRecorder();
            // The device wrappers take native handles from mvideo and maudio, so those modules
            // must be obtained first.
            w.videoDevice = new MVideoDevice(w.mvideo.getMvideoHandle());
            w.audioDevice = new MAudioDevice(w.maudio.getAudioHandle());
            w.room.enableStats(true);
            w.maudioexport.onAudioStreamOut += w.Audioexport_audioStreamOut;
            w.maudio.onMicrophoneStatusNotify += w.Audio_onMicrophoneStatusNotify;
            w.mvideo.onPublishCameraNotify += w.Video_onPublishCameraNotify;
            w.mvideo.onUnpublishCameraNotify += w.Video_onUnpublishCameraNotify;
            w.mvideo.onSubscribeResult += w.Video_onSubscribeResult;
            w.mvideo.onPublishLocalResult += w.Video_onPublishLocalResult;
            w.mvideo.onUnpublishLocalResult += w.Video_onUnpublishLocalResult;
            // Every handler is attached before the join starts, so no early callback is missed.
            w.room.joinAsync(userId, userName, "");
            return w;
        }

        void Room_onJoinResult(int result)
        {
            joinResults.Add(result);
            if (0 != result) return;
            microphones = audioDevice.getLocalMicrophones();
            cams = videoDevice.getLocalCameras();
            // The capabilities are read for the first camera only. With no cameras, the field
            // stays null.
            if (cams.Count > 0) capabilities = videoDevice.getCameraCapabilities(cams[0].videodevice.device.id);
            users = musers.getParticipants();
            campubs = mvideo.getPublishedCameras();
        }

        void Audio_onMicrophoneStatusNotify(DeviceStatus status, string userId)
        {
            // When a microphone is published, the shared stream is created once and that user is
            // selected for export at 16000 Hz, 1 channel.
            if (DeviceStatus.ds_published == status)
            {
                if (null == fs) fs = new MemoryStream();
                maudioexport.selectUser4Export(userId, 16000, 1);
            }
            // Manual subscription applies only for the exact string "false". Any other value, such
            // as "False", leaves audio to auto-subscribe.
            if (issubAuto == "false")
            {
                if (musers.getSelfUser().userId == userId) return;
                if (DeviceStatus.ds_published == status) maudio.subscribeAudioAsync(userId);
                else if (DeviceStatus.ds_ready == status) maudio.unsubscribeAudioAsync(userId);
            }
        }

        void Audioexport_audioStreamOut(string userId, ulong timestamp_ns, int sampleRate, int channels, byte[] data, uint len)
        {
            exported.Add(string.Format("{0} {1} {2} {3}", userId, sampleRate, channels, len));
            // Only the first len bytes of data are written.
            fs.Write(data, 0, (int)len);
        }

        void Video_onPublishCameraNotify(ref Camera from)
        {
            // The last announced camera is kept whether or not it is local. Only remote cameras
            // are subscribed.
            _came = from;
            if (!mvideo.isSelfDevice(from.videodevice.device.id))
                calls.Add("subscribe " + from.videodevice.device.id + " " + mvideo.subscribeAsync(from.videodevice.device.id));
        }

        void Video_onUnpublishCameraNotify(ref Camera from)
        {
            if (mvideo.isSelfDevice(from.videodevice.device.id)) return;
            // The renderer is detached before unsubscribing, and the detach result is logged.
            calls.Add("detach render2 " + mvideo.detachRender(render2));
            mvideo.unsubscribeAsync(from.videodevice.device.id);
        }

        void Video_onSubscribeResult(int result, string deviceId)
        {
            calls.Add("subscribed " + deviceId + " " + result);
            if (null == mvideo) return;
            // The attach is tried whatever the subscribe result was. Both the result and the
            // attach return value are logged.
            calls.Add("attach " + deviceId + " render2 " + mvideo.attachRender(deviceId, render2));
        }

        void Video_onPublishLocalResult(int result, string deviceId)
        {
            calls.Add("attach " + deviceId + " render1 " + mvideo.attachRender(deviceId, render1));
            // Sets the bitrate values 1000000 and 1200000 on the newly published local device,
            // then asks for high quality on it.
            calls.Add("bitrate " + mvideo.setVideoBitrate(deviceId, 1000000, 1200000));
            calls.Add("quality " + mvideo.changeSubscribedVideoQuality(deviceId, VideoQuality.quality_high));
        }

        void Video_onUnpublishLocalResult(int result, string deviceId)
        {
            calls.Add("detach render1 " + mvideo.detachRender(render1));
        }

        /// ButtonPublishLocalCamera_Click
        public int PublishLocalCamera()
        {
            List<Camera> cams = videoDevice.getLocalCameras();
            // Takes the first local camera. An empty list throws ArgumentOutOfRangeException.
            Camera camera = cams[0];
            camera.videodevice.description = "fddfdfdfdf辅导费大方点";
            return mvideo.publishLocalCameraWithDeviceAsync(camera);
        }

        /// Button_createboard
        public void CreateBoard()
        {
            // The flag stops a second create or share until RemoveWhiteBoard clears it.
            if (_is_exist_whitebaord) return;
            List<Whiteboard> wbs = mwhite.getWhiteBoards();
            for (int i = 0; i < wbs.Count; ++i)
            {
                // A board this user already owns is shared again rather than a new one being
                // created. It is not attached to a window here.
                if (wbs[i].ownId == musers.getSelfUserId())
                {
                    mwhite.shareBoard(wbs[i].boardId);
                    _is_exist_whitebaord = true;
                    return;
                }
            }
            // An empty path keeps the default background that Init leaves.
            Whiteboard wb = getWbinfo("");
            mwhite.createBoard(wb);
            mwhite.shareBoard(wb.boardId);
            mwhite.attachBoard(wb.boardId, wb.wndid);
            _is_exist_whitebaord = true;
        }

        /// getWbinfo, with a 400x300 win3 whose handle is 3
        Whiteboard getWbinfo(string filepathbk)
        {
            // The single g_wb instance is reset and refilled on each call, so a returned board is
            // the same object as the previous one.
            g_wb.Init();
            g_wb.usetoolbarimg = true;
            if (!string.IsNullOrEmpty(filepathbk)) g_wb.filenamebkg = filepathbk;
            g_wb.title = "XXX" + "白板";
            g_wb.width = 400;
            g_wb.height = 300;
            g_wb.ownId = musers.getSelfUser().userId;
            g_wb.parentid = 3;
            g_wb.clr.setColor(115, 115, 115, 200);
            // The default Guid format has hyphens, unlike the room id.
            g_wb.boardId = Guid.NewGuid().ToString();
            return g_wb;
        }

        /// RemoveWhiteBoard (Button_stopboard)
        public void RemoveWhiteBoard()
        {
            // Removes every board the module lists, not only boards this user owns.
            foreach (Whiteboard wb in mwhite.getWhiteBoards()) mwhite.removeBoard(wb.boardId);
            _is_exist_whitebaord = false;
        }

        /// ButtonRtspInvite_Click
        public int RtspInvite()
        {
            rtsp_user.userId = "rtsp_user1";
            // The name is passed through Utils.StrToUtf8ByteArray with Utils.Max_UserName as its
            // limit.
            rtsp_user.userName = Utils.StrToUtf8ByteArray("rtsp_user1", Utils.Max_UserName, true);
            // rtsp_user is passed by ref, so the call may update it.
            return AVDOutgoing.instance().createOutgoingUser(roomId, ref rtsp_user, "rtsp://camera.invalid:554/stream", "admin", "", "");
        }

        /// ButtonLeaveRoom_Click
        public void Leave()
        {
            // A null room means the session was never joined or has already been left, which makes
            // a second Leave or Dispose a no-op.
            if (null == room) return;
            // Native device wrappers are cleared first. Then the outgoing user and the boards are
            // removed while the room still exists.
            videoDevice.clearNative();
            audioDevice.clearNative();
            if (null != rtsp_user.userId)
            {
                AVDOutgoing.instance().destoryOutgoingUser(roomId, rtsp_user.userId, "");
                // Clearing the id keeps a later Leave from destroying the same outgoing user
                // twice.
                rtsp_user.userId = null;
            }
            RemoveWhiteBoard();
            room.leave();
            Room.destoryRoom(room);
            // Clearing room after destroyRoom is what makes the guard at the top of Leave work.
            room = null;
        }

        public void Dispose() { Leave(); }
    }
}
