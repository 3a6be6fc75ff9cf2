/*
 * A WPF test window that drives the AVD engine end to end. First it initializes the engine from
 * the server URL and keys typed by the user. Then it schedules, queries, joins and leaves a room,
 * and exercises the room's audio, video, screen, chat, recording, outgoing RTSP user and
 * whiteboard modules. The room and its module fields are filled only by ButtonJoinRoom_Click and
 * set back to null by ButtonLeaveRoom_Click, so most buttons and callbacks first check them for
 * null. The expected order is init engine, then join, then the feature buttons. Engine handlers
 * are removed and the engine uninitialized when the window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics;
using dorritix.avd;
using dorritix.avd.imp;

using System.Runtime.InteropServices;
using System.Runtime;
using System.Timers;
namespace AVDTest
{
    public partial class MainWindow : Window
    {
        #region

        /// <summary>
        /// Upper bound for the width that getWbinfo computes from the primary screen; MAX_HEIGHT
        /// caps the height the same way.
        /// </summary>
        public const int MAX_WIDTH = 800;

        public const int MAX_HEIGHT = 600;

        public StringBuilder sb;
       
        /// <summary>
        /// render1 shows local video (preview or published camera) and render2 shows whichever
        /// remote camera or screen was last subscribed; both are created once by InitRenders.
        /// </summary>
        private VideoRender render1;
        private VideoRender render2;
        /// <summary>
        /// Guards InitRenders so the two renders are created only once while the flag stays true.
        /// </summary>
        private bool isRenderInit;
        /// <summary>
        /// Holds the board built by getWbinfo in Button_createboard; its wndid is used to attach
        /// that board.
        /// </summary>
        private Whiteboard wb;

        /// <summary>
        /// Default shown in the room text box on load; replaced by the text box on engine init, by
        /// the schedule click, and by the room id returned in Engine_onScheduleRoomResult.
        /// </summary>
        private string roomId = "12345678918";

        /// <summary>
        /// A non-null userId marks an outgoing RTSP user created by ButtonRtspInvite_Click, which
        /// ButtonLeaveRoom_Click destroys and then resets to null.
        /// </summary>
        private User rtsp_user = new User();

        string filepath = "F:/data/RecordSelfVideo.mp4";

        /// <summary>
        /// One GUID per window instance; every local recording started by Record_click reuses this
        /// same recorder id.
        /// </summary>
        string recordid = Guid.NewGuid().ToString();

        /// <summary>
        /// startRecord and screenRecord are toggles: each click of the matching button flips them
        /// and either starts or stops its recording.
        /// </summary>
        bool startRecord = false;
        bool screenRecord = false;
        /// <summary>
        /// These static settings are copied into the text boxes on load and overwritten from them
        /// on each init click; the retry in Engine_onInitResult reuses whatever values were stored
        /// last.
        /// </summary>
        public static string AvdAppKey = "YOUR_APP_KEY";
        public static string AvdAppSecret = "YOUR_APP_SECRET";
        public static string AvdServerUrl = "https://avd.example";

        private Dictionary<string, DeviceStatus> myDictionary = new Dictionary<string, DeviceStatus>();

        /// <summary>
        /// Room and module objects are valid only between a join and the next leave; leave destroys
        /// the room and sets each of these fields to null.
        /// </summary>
        private Room room;
        private MUserManager musers;
        private MAudioexport maudioexport;
        private MVideo mvideo;
        private MAudio maudio;
        private MChat mchat;
        private MScreen mscreen;
        private MLocalrecord mlocal;
        private MWhiteBoard mwhite;

        /// <summary>
        /// Created at join but, unlike the room modules, not reset on leave; it works from its own
        /// screen window list rather than from the room.
        /// </summary>
        private MScreenRecorder screenRecorder;
        /// <summary>
        /// Join sets this true and the publish click sets it false before testing it, so publishing
        /// always takes the camera path; unpublish takes the screen path only if clicked after a
        /// join and before any publish click.
        /// </summary>
        private bool m_test_screen = false;
        /// <summary>
        /// Join sets this false, so the server-record handlers are not attached and the cancel
        /// button cancels the room instead of managing records.
        /// </summary>
        private bool m_test_svrrec = false;

        /// <summary>
        /// Passed to the room as the audio auto-subscribe option; only the exact string "false"
        /// makes Audio_onMicrophoneStatusNotify subscribe and unsubscribe by hand.
        /// </summary>
        private string issubAuto = "true";

        /// <summary>
        /// Each public send prefixes message with the current msgindex, so the first send is
        /// "0hello …", the second "1hello …", and so on.
        /// </summary>
        private string message = "hello 你们好！";
        private int msgindex = 0;
        /// <summary>
        /// When true, User_onUserJoinNotify publishes the new user's cameras and opens their
        /// microphone by remote command.
        /// </summary>
        private bool isOperateRemote = false;

        /// <summary>
        /// Current server-side record; isValid decides whether the cancel button deletes it or
        /// lists records, and whether a subscribe creates a new one.
        /// </summary>
        private RecordInfo currec = new RecordInfo();

        /// <summary>
        /// Device wrappers built at join from the native handles of mvideo and maudio; leave clears
        /// their native side and drops them.
        /// </summary>
        private MVideoDevice videoDevice;
        private MAudioDevice audioDevice;

        /// <summary>
        /// Set only by a successful join result; Button_import_Click refuses to start fake video
        /// until it is true.
        /// </summary>
        private bool isJoinSuccess = false;//是否成功加入房间.

        #endregion
        /// <summary>
        /// True while the fake-video timer and capturer exist; it blocks a second import and lets
        /// Button_stopfake_Click tear them down.
        /// </summary>
        private bool isStartFakeTimer = false;
        string userid = "test_001";
        string username = "用户1";

        /// <summary>
        /// Cache of the boards known to mwhite, refilled from getWhiteBoards before each walk over
        /// them.
        /// </summary>
        List<Whiteboard> wbs = new List<Whiteboard>();
        private FakeVideo fakeVideoModule;
        /// <summary>
        /// Filled by fakeVideoCapturer_create and passed back on every frame push and on destroy.
        /// </summary>
        private int fakeVideoHandle = 0;
        /// <summary>
        /// w and h give the fake frame size (640×480); red is the cycling value painted into the
        /// generated frame, from 0 to 255.
        /// </summary>
        private static int red = 0, w = 640, h = 480;
        /// <summary>
        /// Set true only in a successful init result, so a failed init leaves the init button
        /// usable again.
        /// </summary>
        private bool isinitengined = false;
        private AVDFakeVideo_Callback fakeCallback;
        /// <summary>
        /// Camera description built by initFakeCame and published together with the fake capturer.
        /// </summary>
        private CCamera fakeCame;
        /// <summary>
        /// Output file for exported PCM audio, opened on the first published-microphone notice and
        /// closed when the window closes.
        /// </summary>
        private FileStream fs;
        /// <summary>
        /// Ticks every 30 ms once fake video is imported, pushing one frame per tick through
        /// Refresh_Time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Raw bytes read from the data file by InitData; while null, file mode pushes no frames.
        /// </summary>
        private byte[] getdata = null;
        /// <summary>
        /// Starts true, which makes import load the data file and Refresh_Time push its bytes;
        /// false would switch both to the generated frame buffer.
        /// </summary>
        private bool IsgetData = true;

        #region
        /// <summary>
        /// Engine and room setup is left to button clicks; only the load and close handlers are
        /// wired here.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Closed += new EventHandler(MainWindow_Closed);           
        }

        private void loadprofile()
        {
        }

        /// <summary>
        /// Renders are created when the window has loaded, then the current defaults are written
        /// into the text boxes so the user can edit them before pressing init.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            loadprofile();

            InitRenders();

            textUserId.Text = userid;

            textUsername.Text = username;

            urladdress.Text = AvdServerUrl;

            accesskey.Text = AvdAppKey;

            secretkey.Text = AvdAppSecret;

            textRommdi.Text = roomId;
        }

        /// <summary>
        /// Copies the edited text boxes into the fields and starts an asynchronous init. A nonzero
        /// return from initAsync means init never started, and the window closes. Otherwise the
        /// outcome arrives later in Engine_onInitResult.
        /// </summary>
        private void Button_InitEngine(object sender, RoutedEventArgs e)
        {
            bool re;
            if (isinitengined)
            {
                System.Windows.MessageBox.Show("引擎已经初始化过了!");
                return;
            }
           
            Bean bean = (Bean)this.FindResource("textBean");
            roomId = textRommdi.Text;
            userid = textUserId.Text;
            username = textUsername.Text;
            AvdServerUrl = urladdress.Text;
            AvdAppKey = accesskey.Text;
            AvdAppSecret = secretkey.Text;

            // Made again on each click that isinitengined lets through. The engine handlers of an
            // earlier click, after a failed init, are removed first, so each callback runs once.
            fakeVideoModule = new FakeVideo();

            AVDEngine engine = AVDEngine.instance();
            engine.onInitResult -= new onInitResult(Engine_onInitResult);
            engine.onScheduleRoomResult -= new onScheduleRoomResult(Engine_onScheduleRoomResult);
            engine.onGetRoomResult -= new onGetRoomResult(Engine_onGetRoomResult);
            engine.onCancelRoomResult -= new onCancelRoomResult(Engine_onCancelRoomResult);
            engine.onGetUsersCountResult -= new onGetUsersCountResult(Engine_onGetUsersCountResult);
            engine.onInitResult += new onInitResult(Engine_onInitResult);
            engine.onScheduleRoomResult += new onScheduleRoomResult(Engine_onScheduleRoomResult);
            engine.onGetRoomResult += new onGetRoomResult(Engine_onGetRoomResult);
            engine.onCancelRoomResult += new onCancelRoomResult(Engine_onCancelRoomResult);
            engine.onGetUsersCountResult += new onGetUsersCountResult(Engine_onGetUsersCountResult);
            // Logging parameters are set before initAsync, so they are in place when init starts.
            AVDEngine.instance().setLogParams("info stats debug", "AVDTest.log");
            // re is true only when initAsync returns 0; any other code is treated as an immediate
            // failure.
            re = engine.initAsync(AvdServerUrl, AvdAppKey, AvdAppSecret) == 0;
            if (!re)
            {
                System.Windows.MessageBox.Show("初始化AVD引擎失败!");
                // Closing raises MainWindow_Closed, which detaches the engine handlers and calls
                // uninit.
                Close();
            }
        }

        /// <summary>
        /// Requests a room with fixed test values and the id from the text box; the id the server
        /// actually uses comes back in Engine_onScheduleRoomResult.
        /// </summary>
        private void ButtonScheduleRoom_Click(object sender, RoutedEventArgs e)
        {
            roomId = textRommdi.Text;
            AVDEngine.instance().scheduleRoomAsync("testroom", "回音会议", "1fdfdfd", roomId, "demo_host", "", "1234", "demo_host", 4);
        }

        /// <summary>
        /// Uses the roomId field rather than the text box, so it queries the id set by the last
        /// init, schedule click or schedule result. The two answers arrive separately in
        /// Engine_onGetRoomResult and Engine_onGetUsersCountResult.
        /// </summary>
        private void ButtonGetRoom_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(string.Format("Get Room , Id：{0}", roomId));            
            AVDEngine.instance().getRoomByRoomIdAsync(roomId);
            AVDEngine.instance().getUsersCount(roomId);
        }

        /// <summary>
        /// With server-record testing on, it deletes the current record if one is valid, or else
        /// lists records 0 to 99 with an empty filter. Otherwise it cancels the room.
        /// </summary>
        private void ButtonCancelRoom_Click(object sender, RoutedEventArgs e)
        {
            if (m_test_svrrec)
            {
                if (currec.isValid())
                {
                    AVDRecord.instance().deleteRecord(currec.id);
                }
                else
                {
                    AVDRecord.instance().findRecordInfos(0, 100, "");
                }
            }
            else 
            {
                Trace.WriteLine(string.Format("Cancel Room Id：{0}", roomId));                
                AVDEngine.instance().cancelRoomAsync(roomId);
            }
        }
        #endregion

        #region Engine Callback        
        /// <summary>
        /// On success it marks the engine as initialized and sets engine options before any room is
        /// joined. The options are H.264 codec priority, hardware encoding, and a default camera
        /// capability of 1280×720 at up to 20 fps.
        /// </summary>
        private void Engine_onInitResult(int result)
        {
            if (0 == result)
            {
                IsEnabled = true;
                isinitengined = true;
                AVDEngine.instance().setOption(EngineOption.eo_video_codec_priority, "h264");
                AVDEngine.instance().setOption(EngineOption.eo_video_codec_hw_encode, "true");
                AVDEngine.instance().setOption(EngineOption.eo_camera_capability_default, "{\"width\":1280,\"height\":720,\"maxFPS\":20}");
                System.Windows.MessageBox.Show("初始化AVD引擎成功!");
            }
            else
            {
                isinitengined = false;
                AVDEngine engine = AVDEngine.instance();
                // A failed init result is shown. Another initAsync with the same server and keys
                // starts only when the user asks for it.
                if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(string.Format("初始化AVD引擎失败：{0}，是否重试？", result), "AVDTest", MessageBoxButton.YesNo))
                {
                    engine.initAsync(AvdServerUrl, AvdAppKey, AvdAppSecret);
                }
            }
            Trace.WriteLine(string.Format("Main--Engine_onInitResult：{0}", result)); 
        }

        /// <summary>
        /// The parameter roomId hides the field, hence this.roomId below. The returned id replaces
        /// the field and the bound resource's RoomIdPath even when result is nonzero, after the
        /// failure box is shown.
        /// </summary>
        private void Engine_onScheduleRoomResult(uint callId, int result, string roomId)
        {
            if (result != 0)
            {
                System.Windows.MessageBox.Show(string.Format("申请房间失败：{0}, roomId：{1}", result, roomId));                
            }
            Bean bean = (Bean)this.FindResource("textBean");
            Trace.WriteLine(string.Format("Main--Engine_onScheduleRoomResult：{0}, roomId：{1}", result, roomId));

            this.roomId = roomId;
            bean.RoomIdPath = roomId;
        }

        private void Engine_onCancelRoomResult(uint callId, int result, string roomId)
        {
            Trace.WriteLine(string.Format("Main--Main--Engine_onCancelRoomResult：{0}, Room Id：{1}", result, roomId));
        }

        /// <summary>
        /// room.roomName is a byte buffer, so it is decoded as UTF-8 before logging.
        /// </summary>
        private void Engine_onGetRoomResult(uint callId, int result, ref RoomInfo room)
        {
            Trace.WriteLine(string.Format("Main--Engine_onGetRoomResult：{0}, Room Name：{1}", result, Utils.GetUtf8String(room.roomName)));
        }

        /// <summary>
        /// Logs the server's count next to the local participant count; the local count stays 0
        /// when no room has been joined.
        /// </summary>
        private void Engine_onGetUsersCountResult(uint callId, int result, uint usersCount, string roomId)
        {
            uint count = 0;
            if (null != musers) { count = musers.getParticipantsCount(); }
            Trace.WriteLine(string.Format("Main--Engine_onGetRoomResult：{0}, {1} {2} {3}", result, usersCount, roomId, count));
        }

        /// <summary>
        /// Handlers are removed before uninit so no engine callback reaches this window after it
        /// closes; the PCM export file is closed last if it was opened.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            AVDEngine.instance().onInitResult -= new onInitResult(Engine_onInitResult);
            AVDEngine.instance().onScheduleRoomResult -= new onScheduleRoomResult(Engine_onScheduleRoomResult);
            AVDEngine.instance().onGetRoomResult -= new onGetRoomResult(Engine_onGetRoomResult);
            AVDEngine.instance().onCancelRoomResult -= new onCancelRoomResult(Engine_onCancelRoomResult);
            AVDEngine.instance().onGetUsersCountResult -= new onGetUsersCountResult(Engine_onGetUsersCountResult);
            AVDEngine.instance().uninit();
            if (null != fs) fs.Close();
        }
        #endregion

        #region Renders
        /// <summary>
        /// Both renders are bound to the handles of win1 and win2, so this has to run after those
        /// controls exist, which is why it is called from Loaded.
        /// </summary>
        private void InitRenders()
        {
            if (!isRenderInit)
            {
                render1 = VideoRender.createRender(win1.Handle, false, false);
                render2 = VideoRender.createRender(win2.Handle, false, false);
                isRenderInit = true;
            }
        }

        /// <summary>
        /// Only drops the two references and clears the flag, which lets a later InitRenders create
        /// fresh renders.
        /// </summary>
        private void DestoryRenders()
        {
            if (isRenderInit)
            {
                render1 = null;
                render2 = null;
                isRenderInit = false;
            }
        }
        #endregion

        #region Room
        /// <summary>
        /// Requires a working engine. It obtains the room for roomId and sets the room option. Next
        /// it gets every module, builds the device wrappers and attaches all handlers. joinAsync
        /// comes last so every handler is in place before the join callbacks can arrive. The id and
        /// name boxes are locked before the null check, so after a failed obtain they stay
        /// read-only until Leave unlocks them.
        /// </summary>
        private void ButtonJoinRoom_Click(object sender, RoutedEventArgs e)
        {
            bool re = AVDEngine.instance().isWorking();
            if (!re) { System.Windows.MessageBox.Show("引擎没有初始化！"); return; }

            Bean bean = (Bean)this.FindResource("textBean");
            room = Room.obtain(roomId);
			textUserId.IsReadOnly = true;
			textUsername.IsReadOnly = true;
            if (null == room) { System.Windows.MessageBox.Show("初始化会议失败！"); return; }

            // The auto-subscribe option is set before joinAsync so it applies from the moment of
            // joining.
            room.setOption(RoomOption.ro_audio_auto_subscribe, issubAuto);
            room.onJoinResult += new Room.D_onJoinResult(Room_onJoinResult);

            mvideo = MVideo.getVideo(room);
            maudio = MAudio.getAudio(room);
            mchat = MChat.getChat(room);
            mscreen = MScreen.getScreen(room);
            musers = MUserManager.getUserManager(room);
            mlocal = MLocalrecord.getMlocalRecoard(room);
            mwhite = MWhiteBoard.getWhiteboard(room);

            maudioexport = MAudioexport.getAudioexport(room);
            screenRecorder = new MScreenRecorder();

            // The device wrappers work on the native handles of the video and audio modules, so
            // they are valid only while those modules exist.
            int handle = mvideo.getMvideoHandle();
            videoDevice = new MVideoDevice(handle);

            int handleAudio = maudio.getAudioHandle();
            audioDevice = new MAudioDevice(handleAudio);

			room.enableStats(true);

            // Exported audio for users chosen with selectUser4Export arrives through this event.
            maudioexport.onAudioStreamOut += new MAudioexport.D_OnAudioStreamOut(Audioexport_audioStreamOut);

            musers.onUserJoinNotify += new MUserManager.D_onUserJoinNotify(User_onUserJoinNotify);
            musers.onUserLeaveNotify += new MUserManager.D_onUserLeaveNotify(User_onUserLeaveNotify);
            musers.onUserStatusNotify += new MUserManager.D_onUserStatusNotify(User_onUserStatusNotify);

            maudio.onMicrophoneStatusNotify += new MAudio.D_onMicrophoneStatusNotify(Audio_onMicrophoneStatusNotify);
            maudio.onOpenMicrophoneResult += new MAudio.D_onOpenMicrophoneResult(Audio_onOpenMicrophoneResult);
            maudio.onCloseMicrophoneResult += new MAudio.D_onCloseMicrophoneResult(Audio_onCloseMicrophoneResult);
            maudio.onSubscribeResult += new MAudio.D_onSubscribeResult(Audio_onSubscribeResult);
            maudio.onUnsubscribeResult += new MAudio.D_onUnsubscribeResult(Audio_onUnsubscribeResult);
            maudio.onAudioLevelMonitorNotify += new MAudio.D_onAudioLevelMonitorNotify(Audio_onAudioLevelMonitorNotify);

            mvideo.onPublishCameraNotify += new MVideo.D_onPublishCameraNotify(Video_onPublishCameraNotify);
            mvideo.onUnpublishCameraNotify += new MVideo.D_onUnpublishCameraNotify(Video_onUnpublishCameraNotify);
            mvideo.onSubscribeResult += new MVideo.D_onSubscribeResult(Video_onSubscribeResult);
            mvideo.onCameraStatusNotify += new MVideo.D_onCameraStatusNotify(Video_onCameraStatusNotify);
            mvideo.onUnsubscribeResult += new MVideo.D_onUnsubscribeResult(Video_onUnsubscribeResult);
            mvideo.onPublishLocalResult += new MVideo.D_onPublishLocalResult(Video_onPublishLocalResult);
            mvideo.onUnpublishLocalResult += new MVideo.D_onUnpublishLocalResult(Video_onUnpublishLocalResult);

            mscreen.onPublishScreenNotify += new MScreen.D_onPublishScreenNotify(Screen_onPublishScreenNotify);
            mscreen.onUnpublishScreenNotify += new MScreen.D_onUnpublishScreenNotify(Screen_onUnpublishScreenNotify);
            mscreen.onScreenStatusNotify += new MScreen.D_onScreenStatusNotify(Screen_onScreenStatusNotify);
            mscreen.onSubscribeResult += new MScreen.D_onSubscribeResult(Screen_onSubscribeResult);
            mscreen.onUnsubscribeResult += new MScreen.D_onUnsubscribeResult(Screen_onUnsubscribeResult);
            mscreen.onPublishLocalResult += new MScreen.D_onPublishLocalResult(Screen_onPublishLocalResult);
            mscreen.onUnpublishLocalResult += new MScreen.D_onUnpublishLocalResult(Screen_onUnpublishLocalResult);

            audioDevice.onMicrophonePlugin += new MAudioDevice.D_onMicrophonePlugin(AudioDevice_onMicrophonePlugin);
            audioDevice.onMicrophonePlugout += new MAudioDevice.D_onMicrophonePlugout(AudioDevice_onMicrophonePlugout);
            audioDevice.onSpeakerPlugin += new MAudioDevice.D_onSpeakerPlugin(AudioDevice_onSpeakerPlugin);
            audioDevice.onSpeakerPlugout += new MAudioDevice.D_onSpeakerPlugout(AudioDevice_onSpeakerPlugout);
            audioDevice.onMicrophoneVolumeChanged += new MAudioDevice.D_onMicrophoneVolumeChanged(AudioDevice_onMicrophoneVolumeChanged);
            audioDevice.onSpeakerVolumeChanged += new MAudioDevice.D_onSpeakerVolumeChanged(AudioDevice_onSpeakerVolumeChanged);

            videoDevice.onCameraPlugin += new MVideoDevice.D_onCameraPlugin(VideoDevice_onCameraPlugin);
            videoDevice.onCameraPlugout += new MVideoDevice.D_onCameraPlugout(VideoDevice_onCameraPlugout);
            mchat.onPrivateMessage += new MChat.D_onPrivateMessage(Chat_OnPrivateMessage);
            mchat.onPublicMessage += new MChat.D_onPublicMessage(Chat_OnPublicMessage);

            mwhite.onCloseBoardNotify += new MWhiteBoard.D_onCloseBoardNotify(WhiteBoard_OnCloseBoardNotify);
            mwhite.onCreateBoardNotify += new MWhiteBoard.D_onCreateBoardNotify(WhiteBoard_OnCreateBoardNotify);
            mwhite.onRemoveBoardNotify += new MWhiteBoard.D_onRemoveBoardNotify(WhiteBoard_OnRemoveBoardNotify);
            mwhite.onSaveBmpNotify += new MWhiteBoard.D_onSaveBmpNotify(WhiteBoard_OnSaveBmpNotify);
            mwhite.onShareBoardNotify += new MWhiteBoard.D_onShareBoardNotify(WhiteBoard_OnShareBoardNotify);
            mwhite.onUpdateBoardNotify += new MWhiteBoard.D_onUpdateBoardNotify(WhiteBoard_OnUpdateBoardNotify);
            
            // Attached to the engine-wide outgoing singleton, so leave removes it again to avoid a
            // second copy on the next join.
            AVDOutgoing.instance().onCreateOutgoingUser += new onCreateOutgoingUser(Outgoing_onCreateOutgoingUser);

            // These two assignments fix the test mode for this session, so the record handlers
            // below are not attached.
            m_test_screen = true;
            m_test_svrrec = false;
            if (m_test_svrrec)
            {
                AVDRecord.instance().onCreateUserRecord += new onCreateUserRecord(Record_onCreateUserRecord);
                AVDRecord.instance().onStopRecord += new onStopRecord(Record_onStopRecord);
                AVDRecord.instance().onRecordInfo += new onRecordInfo(Record_onRecordInfo);
                AVDRecord.instance().onRecordInfos += new onRecordInfos(Record_onRecordInfos);
                AVDRecord.instance().onDeleteRecord += new onDeleteRecord(Record_onDeleteRecord);
            }

            // The join outcome arrives in Room_onJoinResult; a nonzero return here is only logged
            // and shown, and the room and modules stay assigned until Leave is clicked.
            int result = room.joinAsync(textUserId.Text, textUsername.Text, "");
            if (0 != result)
            {
                Trace.WriteLine(string.Format("Main--joinAsync：failed. {0}", result));
                System.Windows.MessageBox.Show("room.joinAsync failed.");
            }
        }

        /// <summary>
        /// Returns a fresh GUID string on every call.
        /// </summary>
        string generateNewUserId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// random.Next(100) yields 0 to 99, so names look like "user_0" through "user_99"; a new
        /// Random per call can repeat values for calls made very close together.
        /// </summary>
        string generateNewUserName()
        {
            Random random = new Random();
            return "user_" + random.Next(100).ToString();
        }

        /// <summary>
        /// Unlocks the id and name boxes even when no room exists. With a room, teardown runs in a
        /// fixed order: clear the device natives, destroy the RTSP outgoing user, remove boards,
        /// leave, unhook the outgoing handler, destroy the room, and finally null every module
        /// field.
        /// </summary>
        private void ButtonLeaveRoom_Click(object sender, RoutedEventArgs e)
        {
			textUserId.IsReadOnly = false;
			textUsername.IsReadOnly = false;
            if (null != room)
            {
                // The native device handles come from modules owned by the room, so they are
                // cleared before the room is left and destroyed.
                videoDevice.clearNative();
                audioDevice.clearNative();

                // Only an RTSP user created by the invite button has a userId; resetting it to
                // null keeps a later leave from destroying it twice.
                if (null != rtsp_user.userId)
                {
                    AVDOutgoing.instance().destoryOutgoingUser(roomId, rtsp_user.userId, "");
                    rtsp_user.userId = null;
                }
                // Needs mwhite, so it has to run before mwhite is set to null below.
                RemoveWhiteBoard();
                //leaveAsync delays callback，so event callbacks can not use after leaved.

                room.leave();
                // The next join adds this handler to the singleton again.
                AVDOutgoing.instance().onCreateOutgoingUser -= new onCreateOutgoingUser(Outgoing_onCreateOutgoingUser);

                // Destroyed only after leave, so the module objects above are no longer in use by
                // the room.
                Room.destoryRoom(room);
                videoDevice = null;
                audioDevice = null;
                room = null;
                musers = null;
                maudio = null;
                mvideo = null;
                mchat = null;
                mscreen = null;
                maudioexport = null;
                mlocal = null;
                mwhite = null;
            }
        }

        /// <summary>
        /// A nonzero result shows a message and returns, leaving isJoinSuccess false. On success it
        /// logs the local microphones and sets isJoinSuccess. It queries capabilities of the first
        /// local camera, if any. Then it logs how many participants and published cameras the room
        /// reports.
        /// </summary>
        private void Room_onJoinResult(int result)
        {
            Trace.WriteLine(string.Format("Main--Room_onJoinResult：{0}", result));
            if (0 != result)
            {                
                System.Windows.MessageBox.Show(string.Format("加入房间失败：{0}, roomId：{1}", result, roomId));
                return;
            }
            
            List<Device> microphones = audioDevice.getLocalMicrophones();
            foreach (Device d in microphones)
            {
                Trace.WriteLine(d.name);
            }
            isJoinSuccess = true;

            List<Camera> cams = videoDevice.getLocalCameras();
            // cams[0] is used only when the list is non-empty; with no cameras the capability
            // query is skipped.
            if (cams.Count() > 0)
            {
                List<CameraCapability> capabilities = videoDevice.getCameraCapabilities(cams[0].videodevice.device.id);
            }

            List<User> users = musers.getParticipants();
            List<Camera> campubs = mvideo.getPublishedCameras();
            Trace.WriteLine(string.Format("Main--Room_onJoinResult：users {0}, cams {1}", users.Count, campubs.Count));            
            System.Windows.MessageBox.Show("加入房间成功！");
        }
        #endregion

        #region Room Callback
        private void User_onUserJoinNotify(ref User item)
        {
            // When isOperateRemote is set, every remote camera of a newly joined user is published
            // by remote command, and that user's microphone is opened the same way.
            if (isOperateRemote)
            {
                List<Camera> cams = videoDevice.getRemoteCameras(item.userId);
                foreach (Camera cm in cams)
                {
                    mvideo.remotecmdPublishCamera(cm);
                }
                maudio.remotecmdOpenMicrophone(item.userId);
            }
            Trace.WriteLine(string.Format("Main--用户加入：{0} {1} mic:{2} -on:{3} cam:{4} -on:{5}", item.userId, item.userName, item.status.hasMicrophone(), item.status.isMicrophoneOn(), item.status.hasCamera(), item.status.isCameraOn()));
        }

        /// <summary>
        /// Only logs; boards owned by the leaving user are not removed here.
        /// </summary>
        private void User_onUserLeaveNotify(ref User item)
        {
            Trace.WriteLine(string.Format("Main--用户离开：{0} {1}", item.userId, item.userName));            
        }

        private void User_onUserStatusNotify(UserStatus status, string fromId)
        {
            Trace.WriteLine(string.Format("Main--用户状态更改：{0} mic:{1} -on:{2} cam:{3} -on:{4}", fromId, status.hasMicrophone(), status.isMicrophoneOn(), status.hasCamera(), status.isCameraOn()));
        }

        /// <summary>
        /// Only ds_published triggers audio export; other statuses change nothing there. In
        /// manual-subscribe mode, ds_published subscribes to the user and ds_ready unsubscribes,
        /// and any other status does neither.
        /// </summary>
        private void Audio_onMicrophoneStatusNotify(DeviceStatus status, string userId)
        {
            Trace.WriteLine(string.Format("Main--麦克风状态更改：{0} {1}", userId, status));
            if (DeviceStatus.ds_published == status)
            {
                // Audio from a user whose microphone turns on is selected for export as 16000 Hz
                // mono. The data arrives in Audioexport_audioStreamOut, which appends it to fs,
                // opened here before the first export.
                if (null == fs) fs = new FileStream("AudioExport.pcm", FileMode.Create);
                maudioexport.selectUser4Export(userId, 16000, 1);
            }

            if (issubAuto == "false")
            {
                // The local user's own microphone is never subscribed or unsubscribed.
                if (musers.getSelfUser().userId == userId) return;
                if (DeviceStatus.ds_published == status)
                    maudio.subscribeAudioAsync(userId);
                else if (DeviceStatus.ds_ready == status)
                    maudio.unsubscribeAudioAsync(userId);
            }
            else
            {
            }
        }

        /// <summary>
        /// Writes the first len bytes of each chunk to fs. The sample rate and channel count are
        /// not stored, so the file holds raw samples in the 16000 Hz mono layout requested at
        /// selection.
        /// </summary>
        private void Audioexport_audioStreamOut(string userId, UInt64 timestamp_ns, Int32 sampleRate, Int32 channels, byte[] data, uint len)
        {
            fs.Write(data, 0, (int)len);//假设数据在data中
        }

        /// <summary>
        /// After logging, it reads the microphone list and status back from the device wrapper and
        /// audio module.
        /// </summary>
        private void Audio_onOpenMicrophoneResult(int result)
        {
            Trace.WriteLine(string.Format("Main--本地麦克风打开：{0}", result));
            List<Device> ds = audioDevice.getLocalMicrophones();
            DeviceStatus status = maudio.getMicrophoneStatus();
        }

        private void Audio_onCloseMicrophoneResult(int result)
        {
            Trace.WriteLine(string.Format("Main--本地麦克风关闭：{0}", result));            
        }

        private void Audio_onSubscribeResult(int result, string uid)
        {
            Trace.WriteLine(string.Format("Main-订阅音频：{0},{1}", result, uid));
        }

        private void Audio_onUnsubscribeResult(int result, string uid)
        {
            Trace.WriteLine(string.Format("Main--取消订阅音频：{0},{1}", result, uid));
        }
        /// <summary>
        /// Last camera reported as published, whether local or remote; Record_click records video
        /// from its device id, so before any publish notice it holds a default-constructed Camera.
        /// </summary>
        Camera _came = new Camera();
        /// <summary>
        /// Remote cameras are subscribed at once, and the subscribe result attaches them to
        /// render2. The local camera's own publish notice is ignored, since
        /// Video_onPublishLocalResult handles it.
        /// </summary>
        private void Video_onPublishCameraNotify(ref Camera from)
        {
            _came = from;
            List<Camera> cams = mvideo.getPublishedCameras();
            if (mvideo.isSelfDevice(from.videodevice.device.id))
            {                
            }
            else
            {
                mvideo.subscribeAsync(from.videodevice.device.id);
            }
        }

        /// <summary>
        /// For a remote camera the render is detached before unsubscribing; render2 is shared with
        /// remote screens, so this detaches it from mvideo whatever stream it last showed.
        /// </summary>
        private void Video_onUnpublishCameraNotify(ref Camera from)
        {
            if (mvideo.isSelfDevice(from.videodevice.device.id))
            {
            }
            else
            {
                mvideo.detachRender(render2);
                mvideo.unsubscribeAsync(from.videodevice.device.id);
            }
        }

        private void Audio_onAudioLevelMonitorNotify(ref AudioInfo info)
        {
            Trace.WriteLine(string.Format("Main--Audio_onAudioLevelMonitorNotify：{0} {1}", info.input_level, info.output_level));
        }

        private void AudioDevice_onMicrophonePlugin(ref Device item)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onMicrophonePlugin：{0} {1}", item.id, item.name));            
        }

        private void AudioDevice_onMicrophonePlugout(ref Device item)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onMicrophonePlugout：{0} {1}", item.id, item.name));            
        }

        private void AudioDevice_onSpeakerPlugin(ref Device item)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onSpeakerPlugin：{0} {1}", item.id, item.name));            
        }

        private void AudioDevice_onSpeakerPlugout(ref Device item)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onSpeakerPlugin：{0} {1}", item.id, item.name));
        }

        private void AudioDevice_onMicrophoneVolumeChanged(uint volume)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onMicrophoneVolumeChanged：{0}", volume));            
        }

        private void AudioDevice_onSpeakerVolumeChanged(uint volume)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onSpeakerVolumeChanged：{0}", volume));            
        }

        private void VideoDevice_onCameraPlugin(ref Camera item)
        {
            Trace.WriteLine(string.Format("Main--AudioDevice_onSpeakerPlugin：{0} {1}", item.videodevice.device.id, item.videodevice.device.name));            
        }

        private void VideoDevice_onCameraPlugout(ref Camera item)
        {
            Trace.WriteLine(string.Format("Main--VideoDevice_onCameraPlugout：{0} {1}", item.videodevice.device.id, item.videodevice.device.name));            
        }

        private void Video_onCameraStatusNotify(DeviceStatus status, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--摄像头状态：{0} {1}", deviceId, status));
        }

        void Chat_OnPublicMessage(cMessage message)
        {
            Trace.WriteLine(string.Format("Chat_OnPublicMessage= => {0}", message.message));
        }
        void Chat_OnPrivateMessage(cMessage message)
        {
            Trace.WriteLine(string.Format("Chat_OnPrivateMessage= => {0}", message.message));
        }
        #endregion

        #region Render Test

        /// <summary>
        /// The render is attached whatever the result code. mvideo is checked because a leave can
        /// null it before a late callback. In server-record mode, only one record exists at a time,
        /// created when none is valid. For room "12345678918" and owner "u1" it is named
        /// "rec_12345678918_u1", stored in a 64-byte UTF-8 buffer.
        /// </summary>
        private void Video_onSubscribeResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--订阅视频：{0} {1}", deviceId, result));
            if (null == mvideo) return;            
            mvideo.attachRender(deviceId, render2);

            if (m_test_svrrec && !currec.isValid())
            {
                currec = new RecordInfo();
                currec.initUserInfo(roomId, mvideo.getOwnerId(deviceId));
                currec.fileType = MediaFileType.mt_mp4;
                currec.name = Utils.StrToUtf8ByteArray("rec_" + roomId + "_" + mvideo.getOwnerId(deviceId), 64, true);
                int recRet = AVDRecord.instance().createUserRecord(ref currec);
                Trace.WriteLine(string.Format("Main--创建录制：{0} {1} {2} {3}", recRet, currec.id, currec.url, currec.status));
            }
        }

        /// <summary>
        /// Stops and clears the current record only when the unsubscribed device belongs to the
        /// user that record was created for.
        /// </summary>
        private void Video_onUnsubscribeResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--订阅取消：{0} {1}", deviceId, result));

            if (m_test_svrrec && mvideo.getOwnerId(deviceId) == currec.userId)
            {
                AVDRecord.instance().stopRecord(currec.id);
                Trace.WriteLine(string.Format("Main--关闭录制：{0}", currec.id));
                currec.clear();
            }
        }

        private void Video_onPublishLocalResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--是自己的视频，显示在1中"));
            // Local video goes to render1. The video bitrate is set to 1,000,000 and 1,200,000,
            // and the quality is set to quality_high.
            mvideo.attachRender(deviceId, render1);
            mvideo.setVideoBitrate(deviceId, 1000000, 1200000);
            mvideo.changeSubscribedVideoQuality(deviceId, VideoQuality.quality_high);
            Trace.WriteLine(string.Format("Main--本地视频打开：{0} {1}", deviceId, result));
        }

        /// <summary>
        /// Detaches render1 whatever the result code; a later preview or publish attaches it again.
        /// </summary>
        private void Video_onUnpublishLocalResult(int result, string deviceId)
        {
            mvideo.detachRender(render1);            
            Trace.WriteLine(string.Format("Main--本地视频关闭：{0} {1}", deviceId, result));
        }

        /// <summary>
        /// On success the server's copy, with id, url and status, replaces currec; on failure the
        /// local copy is kept and logged.
        /// </summary>
        private void Record_onCreateUserRecord(uint callId, int result, ref RecordInfo info)
        {
            if (0 == result)
            {
                currec = info;
            }
            Trace.WriteLine(string.Format("Main--录制创建：{0} {1} {2} {3} {4}", callId, result, currec.id, currec.url, currec.status));
        }

        /// <summary>
        /// A successful stop asks for the record's final info, which arrives in
        /// Record_onRecordInfo.
        /// </summary>
        private void Record_onStopRecord(uint callId, int result, string recordId)
        {
            Trace.WriteLine(string.Format("Main--录制关闭：{0} {1} {2}", callId, result, recordId));
            if (0 == result)
            {
                AVDRecord.instance().getRecordInfo(recordId);
            }
        }

        private void Record_onRecordInfo(uint callId, int result, ref RecordInfo info)
        {
            Trace.WriteLine(string.Format("Main--录制信息：{0} {1} {2} {3}", callId, result, info.id, info.url));
        }

        /// <summary>
        /// items_ptr points at numOfItem RecordInfo structures stored back to back. Item i is read
        /// at byte offset i × SizeOf(RecordInfo), so with a 200-byte structure item 2 starts at
        /// offset 400. total and begin describe the page within the full list.
        /// </summary>
        private void Record_onRecordInfos(uint callId, int result, uint total, uint begin, IntPtr items_ptr, uint numOfItem)
        {
            Trace.WriteLine(string.Format("Main--录制信息列表：{0} {1} {2} {3} {4}", callId, result, total, begin, numOfItem));

            RecordInfo[] infos = new RecordInfo[numOfItem];
            for (uint i = 0; i < numOfItem; i++)
            {
                infos[i] = (RecordInfo)Marshal.PtrToStructure(items_ptr + (int)i * Marshal.SizeOf(typeof(RecordInfo)), typeof(RecordInfo));
                Trace.WriteLine(string.Format("录制项：{0} {1} {2}", infos[i].id, infos[i].size, infos[i].status));
            }
        }

        private void Record_onDeleteRecord(uint callId, int result, string recordId)
        {
            Trace.WriteLine(string.Format("Main--录制删除：{0} {1} {2}", callId, result, recordId));
        }
        #endregion

        #region Share Screen Module...
         private void Screen_onScreenStatusNotify(DeviceStatus status, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--摄像头状态：{0} {1}", deviceId, status));
        }

        /// <summary>
        /// Same rule as cameras: remote screen shares are subscribed, and the local one is ignored.
        /// </summary>
        private void Screen_onPublishScreenNotify(ref ScreenWindow from)
        {
            if (mscreen.isSelfDevice(from.videodevice.device.id))
            {
            }
            else
            {
                mscreen.subscribeAsync(from.videodevice.device.id);
            }
        }

        /// <summary>
        /// Remote screens are detached from render2 before unsubscribing, mirroring
        /// Video_onUnpublishCameraNotify.
        /// </summary>
        private void Screen_onUnpublishScreenNotify(ref ScreenWindow from)
        {
            if (mscreen.isSelfDevice(from.videodevice.device.id))
            {
            }
            else
            {
                mscreen.detachRender(render2);
                mscreen.unsubscribeAsync(from.videodevice.device.id);
            }
        }

        /// <summary>
        /// Remote screens use render2 as well, so a subscribed remote screen and a remote camera
        /// replace each other on that render.
        /// </summary>
        private void Screen_onSubscribeResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--订阅远程屏幕：{0} {1}", deviceId, result));
            if (null == mscreen) return;
            mscreen.attachRender(deviceId, render2);
        }

        private void Screen_onUnsubscribeResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--订阅屏幕取消：{0} {1}", deviceId, result));
        }

        private void Screen_onPublishLocalResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--本地屏幕打开：{0} {1}", deviceId, result));
        }

        private void Screen_onUnpublishLocalResult(int result, string deviceId)
        {
            Trace.WriteLine(string.Format("Main--本地屏幕关闭：{0} {1}", deviceId, result));            
        }

        #endregion

        /// <summary>
        /// Shows the local camera in render1 without publishing it to the room.
        /// </summary>
        private void ButtonPreviewLocalCamera_Click(object sender, RoutedEventArgs e)
        {
            if (null == mvideo) return;
            mvideo.previewLocalCamera(render1);                     
        }

        private void ButtonUnpreviewLocalCamera_Click(object sender, RoutedEventArgs e)
        {
            if (null == mvideo) return;            
            mvideo.unpreviewLocalCamera();
        }

        /// <summary>
        /// The screen branch is skipped because m_test_screen is cleared first. It takes the first
        /// local camera, sets its description, and publishes it; Video_onPublishLocalResult then
        /// attaches it to render1.
        /// </summary>
        private void ButtonPublishLocalCamera_Click(object sender, RoutedEventArgs e)
        {
            m_test_screen = false;
            if (m_test_screen && null != mscreen)
            {
                List<ScreenWindow> wins = mscreen.getScreenWindow();
                if (wins.Count > 0)
                {
                    mscreen.publishScreenAsync(wins[0]);
                    return;
                }
            }

            if (null == mvideo) return;

            List<Camera> cams = videoDevice.getLocalCameras();
            // With no local camera there is nothing to publish.
            if (0 == cams.Count) return;

            Camera camera = cams[0];
            camera.videodevice.description = "fddfdfdfdf辅导费大方点";
            mvideo.publishLocalCameraWithDeviceAsync(camera);
        }

        /// <summary>
        /// Picks screen or camera by m_test_screen; after any publish click that flag is false, so
        /// this unpublishes the camera.
        /// </summary>
        private void ButtonUnpublishLocalCamera_Click(object sender, RoutedEventArgs e)
        {
            if (m_test_screen && null != mscreen)
            {
                mscreen.unpublishScreenAsync();
            }
            else
            {
                if (null == mvideo) return;
                mvideo.unpublishLocalCameraAsync();
            }
        }

        private void ButtonOpenMicrophone_Click(object sender, RoutedEventArgs e)
        {
            if (null == maudio) return;            
            maudio.openMicrophoneAsync();            
        }

        private void ButtonCloseMicrophone_Click(object sender, RoutedEventArgs e)
        {
            if (null == maudio) return;            
            maudio.closeMicrophoneAsync();
        }

        /// <summary>
        /// msgindex is advanced only after a send is attempted with a live chat module, so a click
        /// without a room leaves the counter unchanged.
        /// </summary>
        private void ButtonSendPublicMessage_Click(object sender, RoutedEventArgs e)
        {
            if (null == mchat)
                return;

            string index = msgindex.ToString();
            string playmsg = index + message;       
            mchat.sendPublicMessage(playmsg);
            msgindex++;
        }

        private void Outgoing_onCreateOutgoingUser(uint callId, int result, string roomId, string userid, string user_address)
        {
            Trace.WriteLine(string.Format("Main--Outgoing_onCreateOutgoingUser：{0} {1} {2} {3} {4}", callId,
                result, roomId, userid, user_address));
        }

        string rtsp_address = "rtsp://192.168.1.121:554/hikvision://192.168.1.121:8000:0:0";
        string loginName = "admin";
        string loginPass = "YOUR_CAMERA_PASSWORD";

        /// <summary>
        /// The outgoing user has the fixed id "rtsp_user1", and its name is stored in a UTF-8
        /// buffer of Utils.Max_UserName bytes. The id is set before the call so leave can destroy
        /// the user later; the outcome is logged by Outgoing_onCreateOutgoingUser.
        /// </summary>
        private void ButtonRtspInvite_Click(object sender, RoutedEventArgs e)
        {
            rtsp_user.userId = "rtsp_user1";
            rtsp_user.userName = Utils.StrToUtf8ByteArray("rtsp_user1", Utils.Max_UserName, true);
            AVDOutgoing.instance().createOutgoingUser(roomId, ref rtsp_user, rtsp_address, loginName, loginPass, "");
        }

        /// <summary>
        /// Subscribes to the audio of the first user in the published-audio list; with no
        /// publishers it does nothing. The counts and subscribed list are read but do not affect
        /// the choice.
        /// </summary>
        private void ButtonSubAudio_Click(object sender, RoutedEventArgs e)
        {
            if (null == maudio) return;
            uint pubcount = maudio.getPubAudioUsersCount();
            uint subcount = maudio.getSubAudioUsersCount();
            List<TUserId> pubUsers = maudio.getPubAudioUsers();
            List<TUserId> subUsers = maudio.getSubAudioUsers();
            if (pubUsers.Count() > 0)
            {
                string uid = pubUsers.First().userId;
                maudio.subscribeAudioAsync(uid);
     
            }
        }

        /// <summary>
        /// Unsubscribes the first user in the subscribed-audio list; with nobody subscribed it does
        /// nothing.
        /// </summary>
        private void ButtonUnSubAudio_Click(object sender, RoutedEventArgs e)
        {
            if (null == maudio) return;
            uint pubcount = maudio.getPubAudioUsersCount();
            uint subcount = maudio.getSubAudioUsersCount();
            List<TUserId> pubUsers = maudio.getPubAudioUsers();
            List<TUserId> subUsers = maudio.getSubAudioUsers();
            if (subUsers.Count() > 0)
            {
                string uid = subUsers.First().userId;
                maudio.unsubscribeAudioAsync(uid);
            }
        }

        #region wendangtest

        /// <summary>
        /// Encodes to UTF-8 and decodes back, so a well-formed string comes back equal. Unpaired
        /// surrogates are replaced during encoding by this default, non-throwing encoder.
        /// </summary>
        public static string get_utf8(string unicodeString)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            Byte[] encodedBytes = utf8.GetBytes(unicodeString);
            return utf8.GetString(encodedBytes);
        }

        /// <summary>
        /// The first click creates a recorder for recordid at a fixed path and selects _came's
        /// video and all audio into it. The next click stops every local recorder and resets the
        /// label. The same recordid is reused on each start.
        /// </summary>
        private void Record_click(object sender, RoutedEventArgs e)
        {
            if (null == mlocal) return;
            if (!startRecord)
            {
                int result = 0;
                string recordPath = "D:/RecordSelfVideo.mp4";
                recordPath = get_utf8(recordPath);
                mlocal.createRecorder(recordPath, recordid, ref result, true);
                record_loc.Content = "正在录制...";
                startRecord = true;

                mlocal.selectVideo4Recorder(recordid, _came.videodevice.device.id);      
               
                mlocal.selectAllAudio4Recorder(recordid);              
            }
                else
            {
                record_loc.Content = "录制";
                startRecord = false;
                mlocal.stopRecorderAll();
            }

        }
       #endregion

        #region screenrecord
        /// <summary>
        /// Records the first screen window the recorder lists, at fixed bitrate and 15 fps, into a
        /// fixed file. The state flips to recording only when startScreenRecord returns 0. With no
        /// windows listed nothing happens, and the next click tries to start again.
        /// </summary>
        private void Button_recordscreen(object sender, RoutedEventArgs e)
        {
            if (null == screenRecorder) return;
            if (!screenRecord)
            {
                string outfile = "D:/screen.mp4";
                List<ScreenWindow> windows = MScreenRecorder.getScreenWindows();
                if (windows.Count > 0)
                {
                    ScreenWindow window = windows[0];
                    screenRecorder.setRecordedScreen(window);

                    screenRecorder.setVideoBitRate(2457600);
                    screenRecorder.setVideoFps(15);
                    screenRecorder.setRecorderFile(outfile);
                    int rec = screenRecorder.startScreenRecord();
                    if (0 == rec)
                    {
                        reccord_screen.Content = "屏幕录制中...";
                        screenRecord = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("启动屏幕录制失败!");
                    }
                }            
            }
                else
            {
                reccord_screen.Content = "屏幕录制";
                screenRecord = false;
                screenRecorder.stopScreenRecord();
            }    
        }
        #endregion

        /// <summary>
        /// Logs room-wide bytes sent and received, then the media stats of each published camera.
        /// </summary>
        private void Button_status(object sender, RoutedEventArgs e)
        {
            if (null == room) return;
            RoomStats rs = room.getRoomStats();
            Trace.WriteLine(string.Format("Main--房间状态：sent {0} received {1} {2}", rs.netstats.bytes_sent, rs.netstats.bytes_received, rs.transport_type));

            List<Camera> cams = mvideo.getPublishedCameras();
            foreach (Camera cam in cams)
            {
                MediaStats mss = room.getMediaStats(cam.videodevice.device.id);
                Trace.WriteLine(string.Format("Main--媒体状态：{0} {1} {2} {3}x{4}@{5}", cam.videodevice.device.id, mss.media_type, mss.codec_name, mss.frame_width, mss.frame_height, mss.frame_rate));
            }
        }

        #region file data
        /// <summary>
        /// Reads the whole file into fdata; Button_import_Click reaches it through initBuff with
        /// fdata pointing at getdata.
        /// </summary>
        public void InitData(ref byte[] fdata)
        {
            FileStream mf; long length; string path;
            path = @"D:\1-work_中文\avd_sdk\3.0.0\mydata";
            // Without the file, fdata stays null and Refresh_Time sends no file frames.
            if (!File.Exists(path))
            {
                return;
            }
            // The stream opens read-write by default for FileMode.Open, so the file must not be
            // locked by another process.
            mf = new FileStream(path, FileMode.Open);

            length = mf.Length;//得到文件大小
            BinaryReader br2 = new BinaryReader(mf);

            // ReadBytes returns an array sized to the bytes it actually read. The file length is
            // cast to int.
            fdata = br2.ReadBytes((int)length);
            mf.Close();

        }
        #endregion

        #region SetfakeVideobuff
        /// <summary>
        /// Shared buffer for the generated frame; its size comes from FakeVideo.SizeOf for w×h.
        /// </summary>
        static int _buf_size;
        static byte[] _buf_frame = null;
        /// <summary>
        /// Always computes the frame size. With usefile it loads the data file into getdata and
        /// leaves _buf_frame alone; otherwise it allocates _buf_frame.
        /// </summary>
        public void initBuff(bool usefile = false)
        {

            _buf_size = FakeVideo.SizeOf(w, h);
            if (usefile)
            {
                InitData(ref getdata);
            }
            else
            {
                _buf_size = FakeVideo.SizeOf(w, h);
                _buf_frame = new byte[_buf_size];
            }

        }

        #endregion

       

        #region aVDCallback
        /// <summary>
        /// Pushes one frame per tick, only while the fake capturer reports it is running. In file
        /// mode it sends getdata whole, with its own length; without data nothing is sent.
        /// </summary>
        public void Refresh_Time(Object sender, EventArgs e)
        {
            if (fakeVideoModule.fakeVideoIsRunning(fakeVideoHandle))
            {
                uint fourcc = VideoFormat.FOURCC_24BG;

                if (IsgetData)
                {
                    if (getdata != null)
                    {
                        fakeVideoModule.fakeVideoCapturer_inputCapturedFrame(fakeVideoHandle, 0, fourcc, w, h, getdata, getdata.Length, 180, true);
                    }
                }
                else
                {

                    // For 640×480 the three memset calls use w*h = 307200 at offset 0, then w*h/4
                    // = 76800 at 307200, and 76800 again at 384000.
                    FakeVideo.memset(_buf_frame, 128, w * h, 0);
                    // red is checked before use, so values 0 to 255 each appear once per cycle. At
                    // one tick per 30 ms a full colour cycle takes about 256 × 30 = 7680 ms.
                    if (red > 255)
                    {
                        red = 0;
                    }
                    FakeVideo.memset(_buf_frame, (byte)red, (w * h / 4), (w * h));
                    FakeVideo.memset(_buf_frame, (byte)red, (w * h / 4), (w * h + (w * h / 4)));
                    red++;
                    fakeVideoModule.fakeVideoCapturer_inputCapturedFrame(fakeVideoHandle, 0, fourcc, w, h, _buf_frame, _buf_size, 0, false);
                }
            }
        }

        /// <summary>
        /// Builds the camera description for the fake capturer; the id and name are written only
        /// after Init, so Init cannot overwrite them.
        /// </summary>
        private void initFakeCame(string fakeid, string fakename)
        {
            // AllocHGlobal does not zero the memory it returns. The Init call after the copy is
            // what gives the structure defined field values. The block is freed once copied.
            IntPtr camptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CCamera)));
            fakeCame = (CCamera)Marshal.PtrToStructure(camptr, typeof(CCamera));
            Marshal.FreeHGlobal(camptr);
            fakeCame.Init();
            fakeCame.videodevice.device.id = fakeid;
            // The name field is a buffer, so the string is copied into it through
            // FakeVideo.setString rather than assigned.
            FakeVideo.setString(fakeCame.videodevice.device.name, fakename);
        }
       
        #endregion

        /// <summary>
        /// Allowed only after a successful join, with mvideo present and no fake video already
        /// running. The order is buffers, callback handlers, capturer, camera description, publish
        /// with the capturer's handle, and then the 30 ms timer. The capturer handle must exist
        /// before the camera is published with it.
        /// </summary>
        private void Button_import_Click(object sender, RoutedEventArgs e)
        {
            if (!isJoinSuccess)
            {
                System.Windows.MessageBox.Show("请先确保成功加入房间！");
                return;
            }
            if (isStartFakeTimer) return;
            if (mvideo == null)
            {
                return;
            }
            Trace.WriteLine(string.Format("Button_import_Click")); 
            initBuff(IsgetData);

            fakeCallback.onStart += fakeVideoOnStart;
            fakeCallback.onStop += fakeVideoOnStop;

            // fakeVideoHandle is filled by this call; the publish, every frame push and the
            // destroy in Button_stopfake_Click all use it.
            fakeVideoModule.fakeVideoCapturer_create(ref fakeVideoHandle, VideoFormat.FOURCC_I420, 0, ref fakeCallback);

            initFakeCame("fake1234567890", "fake_name_01");
            fakeVideoModule.video_publishLocalCameraWithFakeCapturer(mvideo.getMvideoHandle(), ref fakeCame, fakeVideoHandle);

            // DispatcherTimer ticks on the window's dispatcher thread, so Refresh_Time runs on the
            // same thread as the buttons that change these fields.
            timer = new System.Windows.Threading.DispatcherTimer();

            timer.Interval = TimeSpan.FromMilliseconds(30);

            timer.Tick += new EventHandler(Refresh_Time);

            timer.Start();

            isStartFakeTimer = true;
        }

        /// <summary>
        /// Only logs and returns true.
        /// </summary>
        private bool fakeVideoOnStart()
        {
            Trace.WriteLine(string.Format("Fake Video Start.....")); 
            return true;
        }
        private void fakeVideoOnStop()
        {
            Trace.WriteLine(string.Format("Fake Video Stoped.....")); 
        }

        private void Button_stopfake_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(string.Format("Button_stopfake_Click"));
            // Nothing was imported, so there is no timer or capturer to stop.
            if (!isStartFakeTimer) return;
            if (timer.IsEnabled)
                timer.Stop();
            // Unpublishes by the fake camera's id, unless the room was left, which took the camera
            // with it. Then destroys the capturer that fed it.
            if (null != mvideo) mvideo.unpublishLocalCameraWithDeviceIdAsync(fakeCame.videodevice.device.id);

            fakeVideoModule.fakeVideoCapturer_destory(ref fakeVideoHandle);

            // Clearing the flag lets Button_import_Click create a new capturer and timer.
            isStartFakeTimer = false;
        }

        /// <summary>
        /// Asks for up to all_max_item public messages starting at index 0 and logs each one's
        /// index, sender id, name and text.
        /// </summary>
        private void Button_getpubchatlist(object sender, RoutedEventArgs e)
        {
            if (null == mchat) return;
            uint count = (uint)mchat.all_max_item;
            List<cMessage> list = mchat.getPublicHistoryMessage(true, 0, count);
            Trace.WriteLine(string.Format("get public chat list begine ===>"));
            for (int i = 0; i < list.Count(); i++)
            {
                string msg = string.Format("public {0} = id:{1} , name:{2} , msg:{3}", i, list[i].fromId,
                    list[i].fromName, list[i].message);
                Trace.WriteLine(msg);
            }
            Trace.WriteLine(string.Format("get public chat list end"));

        }

        /// <summary>
        /// Fetches and logs private history only when toid is non-empty; with the empty string
        /// assigned here, the block is skipped.
        /// </summary>
        private void Button_getprivatechatlist(object sender, RoutedEventArgs e)
        {
            uint count = 10;
            string toid = "";
            if (toid != "")
            {
                List<cMessage> list = mchat.getPrivateHistoryMessage(toid, true, 0, count);
                Trace.WriteLine(string.Format("get private chat list begine <===>"));
                for (int i = 0; i < list.Count(); i++)
                {
                    string msg = string.Format("private {0} = id:{1} , name:{2} , msg:{3}", i, list[i].fromId,
                        list[i].fromName, list[i].message);
                    Trace.WriteLine(msg);
                }
                Trace.WriteLine(string.Format("get private chat list end"));
            }
        }
        #region whiteboardCallback test 
        /// <summary>
        /// Raised by the one-shot System.Timers.Timer from WhiteBoard_OnShareBoardNotify, on a
        /// thread-pool thread rather than the window's thread.
        /// </summary>
        public void Timer_drawAllannotaion(Object source, ElapsedEventArgs e)
        {
            Trace.WriteLine(string.Format("OnShareBoardNotify,handle"));
            mwhite.redrawallannotaiton();          
        }
        /// <summary>
        /// Closes the board locally and clears the flag so the create button can make or share a
        /// board again.
        /// </summary>
        void WhiteBoard_OnCloseBoardNotify(int handle, string bid)
        {
            Trace.WriteLine(string.Format("OnCloseBoardNotify,handle:{0},id:{1}", handle, bid));
            mwhite.closeBoard(bid);
            _is_exist_whitebaord = false; 
        }
        /// <summary>
        /// If a board is already marked as existing, the notice is only logged. Otherwise the board
        /// is created locally, attached to win3's handle, and the cached list is refreshed.
        /// </summary>
        void WhiteBoard_OnCreateBoardNotify(int handle, Whiteboard board)
        {
            Trace.WriteLine(string.Format("OnCreateBoardNotify,handle:{0},id:{1}", handle, board.boardId));
            if (_is_exist_whitebaord)
            {
                Trace.WriteLine(string.Format("slot_onCreateBoardNotify exist board"));
            }
            else
            {
                mwhite.createBoard(board);
                 uint hand = (uint)win3.Handle.ToInt32();
                 mwhite.attachBoard(board.boardId, hand);
                wbs.Clear();
                wbs = mwhite.getWhiteBoards();
                
            }

        }
        /// <summary>
        /// Removes the board locally and clears the flag, as for a close notice.
        /// </summary>
        void WhiteBoard_OnRemoveBoardNotify(int handle, string bid)
        {
            Trace.WriteLine(string.Format("OnRemoveBoardNotify,handle:{0},id:{1}", handle, bid));
            mwhite.removeBoard(bid);
            _is_exist_whitebaord = false; 
        }
        void WhiteBoard_OnSaveBmpNotify(int handle, int ret, string filename)
        {
            Trace.WriteLine(string.Format("OnSaveBmpNotify,handle:{0},ret:{1},filename:{2}", handle, ret, filename));
        }
        /// <summary>
        /// Shows the window and shares the board. It arms a timer that redraws all annotations
        /// once, 3000 ms later, since AutoReset is false. The board is then marked as existing.
        /// </summary>
        void WhiteBoard_OnShareBoardNotify(int handle, Whiteboard board)
        {
            Trace.WriteLine(string.Format("OnShareBoardNotify,handle:{0},bid:{1}", handle, board.boardId));
            Show();
            System.Timers.Timer aTimer = new System.Timers.Timer(3000);
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_drawAllannotaion);
            aTimer.AutoReset = false;
            aTimer.Enabled = true; 

            mwhite.shareBoard(board.boardId);

            _is_exist_whitebaord = true;       
        }
        void WhiteBoard_OnUpdateBoardNotify(int handle, Whiteboard board)
        {
            Trace.WriteLine(string.Format("OnUpdateBoardNotify,handle:{0},bid:{1}", handle, board.boardId));
        }
        #endregion

        /// <summary>
        /// Refreshes the cache, then removes every listed board, whoever owns it, and clears the
        /// flag.
        /// </summary>
        private void RemoveWhiteBoard()
        {

            wbs.Clear();
            wbs = mwhite.getWhiteBoards();
            for (int i = 0; i < wbs.Count; ++i)
            {
                mwhite.removeBoard(wbs[i].boardId);
            }
            _is_exist_whitebaord = false; 
        }
        /// <summary>
        /// Removes only boards whose ownId equals uid, but clears the flag even when no board
        /// matched.
        /// </summary>
        private void RemoveWhiteBoard(string uid)
        {

            wbs.Clear();
            wbs = mwhite.getWhiteBoards();
            for (int i = 0; i < wbs.Count; ++i)
            {
                if (uid == wbs[i].ownId)
                    mwhite.removeBoard(wbs[i].boardId);
            }
            _is_exist_whitebaord = false; 
        }
        /// <summary>
        /// One shared description reused by every getWbinfo call; Button_setBkGroud takes its
        /// boardId, so it refers to the board from the latest getWbinfo call.
        /// </summary>
        public Whiteboard g_wb = new Whiteboard();
        /// <summary>
        /// Resets the shared description and fills owner, title, size, parent handle, colour and a
        /// new board id. The board size is taken from win3's Width and Height. musers must be set,
        /// so this works only while a room is joined.
        /// </summary>
        public Whiteboard getWbinfo(string filepathbk)
        {
            g_wb.Init();
            g_wb.usetoolbarimg = true;

            uint screenwidth = (uint)SystemParameters.PrimaryScreenWidth;
            uint screenheight = (uint)SystemParameters.PrimaryScreenHeight;

           
            string userid = musers.getSelfUser().userId;
            string pusername = "XXX";
        
            // Only the background assignment depends on this check; the title line after it runs
            // on every call.
            if (!string.IsNullOrEmpty(filepathbk))
                g_wb.filenamebkg = filepathbk;
                g_wb.title = pusername + "白板";
      


            // The screen size is clamped to at most 800×600; for a 1920×1080 screen that gives
            // 800×600, and since width exceeds height the width becomes 600 × 4 / 3 = 800.
            screenwidth = screenwidth < MainWindow.MAX_WIDTH ? screenwidth : MainWindow.MAX_WIDTH;
            screenheight = screenheight < MainWindow.MAX_HEIGHT ? screenheight : MainWindow.MAX_HEIGHT;

            if (screenwidth > screenheight)
            {
                screenwidth = screenheight * 4 / 3;
            }
            else
            {
                screenwidth = screenheight * 3 / 4;
            }

            g_wb.width = (uint)win3.Width;
            g_wb.height = (uint)win3.Height;
            g_wb.ownId = userid;


            g_wb.parentid = (uint)win3.Handle.ToInt32();
            g_wb.clr.setColor(115, 115, 115, 200);
            // A new GUID per call, so every board built here gets a distinct id.
            g_wb.boardId = Guid.NewGuid().ToString();
            return g_wb;

        }
        #region CreateWhiteBoard
        /// <summary>
        /// Set when this window creates or shares a board, cleared on close, remove, or the remove
        /// helpers; it keeps a second board from being opened.
        /// </summary>
        bool _is_exist_whitebaord = false;
        /// <summary>
        /// Does nothing if a board is already marked. If a board owned by the local user already
        /// exists, that board is shared instead. Otherwise a new board is built, created, shared
        /// and attached to wb.wndid.
        /// </summary>
        private void Button_createboard(object sender, RoutedEventArgs e)
        {
            if (null == mwhite) return;
            if (_is_exist_whitebaord)
            {
                Trace.WriteLine(string.Format("OpenWhiteBoard exist board"));
                return;
            }

            wbs = mwhite.getWhiteBoards();
            for (int i = 0; i < wbs.Count; ++i)
            {
                if (wbs[i].ownId == musers.getSelfUserId())
                {
                    mwhite.shareBoard(wbs[i].boardId);
                    _is_exist_whitebaord = true;
                    return;
                }
            }

            wb = getWbinfo("");
            mwhite.createBoard(wb);

            mwhite.shareBoard(wb.boardId);
            mwhite.attachBoard(wb.boardId, wb.wndid);
            _is_exist_whitebaord = true;
        }
        #endregion

        #region stopwhiteboard
        /// <summary>
        /// Removes all boards known to mwhite, not only the local user's.
        /// </summary>
        private void Button_stopboard(object sender, RoutedEventArgs e)
        {
            if (null == mwhite) return;
            RemoveWhiteBoard();
        }
        #endregion

        #region SetWhiteBackground
        /// <summary>
        /// Captures render1's current image into the application folder and sets it as the
        /// background of g_wb's board. The file name is joined by plain concatenation, since
        /// Path.Combine with one argument returns that argument unchanged.
        /// </summary>
        private void Button_setBkGroud(object sender, RoutedEventArgs e)
        {
            if (null == mwhite) return;
            render1.enableCapture(true);
            
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
            string path_img = System.IO.Path.Combine(path + "hello.jpg");
            render1.captureImage(path_img, 100);
            mwhite.setBackground(g_wb.boardId, path_img);
        }

        #endregion

        #region switchFrontAndRearCamera

        /// <summary>
        /// Switches from the default camera to the first local camera with a different id; with
        /// only one camera the loop finds none and nothing changes.
        /// </summary>
        private void Button_switch(object sender, RoutedEventArgs e)
        {
            if (null == videoDevice) return;
            List<Camera> cams = videoDevice.getLocalCameras();
            Camera device = videoDevice.getDefaultCamera();
            for (int i = 0; i < cams.Count(); i++)
            {
                if (device.videodevice.device.id != cams[i].videodevice.device.id)
                {
                    mvideo.switchLocalCamera(device.videodevice.device.id, cams[i].videodevice.device.id);
                    return;
                }
            }

        }
        #endregion
        #region switchmirror
        /// <summary>
        /// Flips the mirror setting of local video on each click.
        /// </summary>
        private void Button_switchmirror(object sender, RoutedEventArgs e)
        {
            if (null == mvideo) return;
            mvideo.switchMirror();
        }
        #endregion
    }
}
