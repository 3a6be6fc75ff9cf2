/*
 * Wraps the native AVD engine entry points as one lazily created singleton that starts and stops
 * the engine, schedules, looks up and cancels rooms, and reports room user counts. initAsync
 * registers this object's private E_ handlers into a callback struct, passes it to
 * CApi.avd_engine_init, and must succeed before any room call, because each room call runs
 * checkStatus first and throws otherwise. Each room request takes a fresh call id from a shared
 * counter and returns only the native return code. Its result arrives later when native code
 * invokes an E_ handler, which re-raises it through the matching public event.
 */
using System;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class AVDEngine
    {
        /// <summary>
        /// Counter shared by every request; generateCallId pre-increments it, so the first id
        /// issued is 1.
        /// </summary>
        UInt32 callIdIdx;

        string serverUrl;
        string appKey;
        string appSecret;
        /// <summary>
        /// Callback table handed by reference to native init. It is a field of the singleton, so
        /// the delegates written into it stay referenced by this object for its lifetime.
        /// </summary>
        AVDEngine_Callback apiCB;

        /// <summary>
        /// Each event is raised only from its E_ handler below. Subscribe before calling initAsync
        /// or a request, or a result that arrives first is dropped.
        /// </summary>
        public event onInitResult onInitResult;
        public event onUninitResult onUninitResult;
        public event onGetRoomResult onGetRoomResult;
        public event onScheduleRoomResult onScheduleRoomResult;
        public event onCancelRoomResult onCancelRoomResult;
        public event onGetUsersCountResult onGetUsersCountResult;

        /// <summary>
        /// Created on the first instance() call and never cleared in this class, so uninit leaves
        /// the same object in place for a later initAsync.
        /// </summary>
        private static AVDEngine g_instance;

        //取得服务器URL
        public string ServerUrl
        {
            get { return this.serverUrl; }
            // Only stores the value; the engine is configured from initAsync's parameters, not
            // from these properties.
            set { this.serverUrl = value; }
        }

        //取得appKey
        public string AppKey
        {
            get { return this.appKey; }
            set { this.appKey = value; }
        }

        //取得secretKey
        public string AppSecret
        {
            get { return this.appSecret; }
            set { this.appSecret = value; }
        }

        //构造函数
        private AVDEngine()
        {
            callIdIdx = 0;
        }
        //当没有初始化时，抛出异常
        private void checkStatus()
        {
            // The check asks native code each time through isWorking rather than keeping a local
            // flag, so it follows uninit made from anywhere.
            if (!isWorking()) throw new Exception("AVD引擎尚未初始化");
        }
        /// <summary>
        /// UInt32 arithmetic is unchecked by default, so after 4294967295 the counter wraps to 0
        /// and ids repeat.
        /// </summary>
        private UInt32 generateCallId() { return ++callIdIdx; }

        //单例模式
        public static AVDEngine instance()
        {
            // Lazy creation with no locking; the first caller builds the instance.
            if (g_instance == null)
            {
                g_instance = new AVDEngine();
            }
            return g_instance;
        }
        //唯一入口，avd初始化
        public int initAsync(string serverUrl, string appKey, string appSecret)
        {
            // An engine that is already running returns 0 at once, without re-registering
            // callbacks or replacing the stored server URL, key or secret.
            if (isWorking())
            {
                return 0;
            }

            // All handlers are assigned before the native call so the table is complete when
            // native init receives it.
            apiCB.onInitResult = E_onInitResult;
            apiCB.onUninitResult = E_onUninitResult;
            apiCB.onFindRoomsResult = E_onFindRoomsResult;
            apiCB.onGetRoomResult = E_onGetRoomResult;
            apiCB.onScheduleRoomResult = E_onScheduleRoomResult;
            apiCB.onCancelRoomResult = E_onCancelRoomResult;
            apiCB.onGetUsersCountResult = E_onGetUsersCountResult;

            int ret = CApi.avd_engine_init(ref apiCB, serverUrl, appKey, appSecret);

            // Any nonzero code throws instead of being returned, so a normal return from this
            // method is always 0.
            if (ret != 0)
            {
                throw new Exception(String.Format("AVDEngine 初始化失败, ret:{0}", ret));
            }

            // Stored only after native init succeeds, so a failed init leaves the earlier values
            // unchanged.
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.appSecret = appSecret;
            return ret;
        }
        public int uninit()
        {
            //清空缓存
            Room.destoryAllRooms();

            // Cached rooms are destroyed through Room.destoryAllRooms before native uninit runs;
            // the native return code is passed back as is.
            return CApi.avd_engine_uninit();
        }
        public bool isWorking()
        {
            return 1 == CApi.avd_engine_isWorking();
        }
        public int setLogParams(String @params, String filename)
        {
            return CApi.avd_engine_setLogParams(@params, filename);
        }
        public string getVersion()
        {
            // Fixed 32-byte buffer filled by native code and turned into a string by
            // Utils.GetUtf8String.
            byte[] buff = new byte[32];
            CApi.avd_engine_getVersion(buff, 32);
            return Utils.GetUtf8String(buff);
        }
        public string getErrorMessage(int code)
        {
            uint result_len = 128;
            byte[] result_str = new byte[result_len];
            // result_len starts at 128, the buffer size, and is passed by reference; the string is
            // built from the buffer, not from the length written back.
            CApi.avd_engine_getErrorMessage(code, result_str, ref result_len);
            return Utils.GetUtf8String(result_str);
        }
        public void setProxy(ProxyType type, string ip, int port, string username, string password)
        {
            CApi.avd_engine_setProxy(type, ip, port, username, password);
        }
        public bool hasFunction(FunctionType ft)
        {
            return  1 == CApi.avd_engine_hasFunction(ft);
        }
        public int getFunctions()
        {
            return  CApi.avd_engine_getFunctions( );
        }

        public int setOption(EngineOption type, string value)
        {
            return CApi.avd_engine_setOption2(type, value);
        }
        public string getOption(EngineOption type)
        {
            // Same pattern as getErrorMessage: a 128-byte buffer and its length passed by
            // reference, then converted with Utils.GetUtf8String.
            uint len = 128;
            byte[] buff = new byte[len];
            CApi.avd_engine_getOption2(type, buff, ref len);
            return Utils.GetUtf8String(buff);
        }
        public int scheduleRoomAsync(string roomName, string roomTopic, string appRoomId, string roomId, string ownerId, string confPassword, string hostPassword,
                                                 string hostId, UInt32 maxAttendee)
        {
            checkStatus();
            RoomInfo roomInfo = new RoomInfo();
            // Name and topic are encoded to UTF-8 byte arrays of fixed size, Utils.Max_RoomName
            // and 256; the other ids and passwords go into RoomInfo as strings.
            roomInfo.roomName = Utils.StrToUtf8ByteArray(roomName, Utils.Max_RoomName, true);
            roomInfo.roomTopic = Utils.StrToUtf8ByteArray(roomTopic, 256, true);
            roomInfo.appRoomId = appRoomId;
            roomInfo.ownerId = ownerId;
            roomInfo.confPassword = confPassword;
            roomInfo.hostPassword = hostPassword;
            roomInfo.hostId = hostId;
            roomInfo.maxAttendee = maxAttendee;
            // Audio and video limits both take the attendee limit, so maxAttendee 20 gives
            // maxAudio 20 and maxVideo 20; the room mode is always MCU.
            roomInfo.maxAudio = maxAttendee;
            roomInfo.maxVideo = maxAttendee;
            roomInfo.roomMode = (uint)RoomMode.rm_mcu;
            roomInfo.roomId = roomId;

            //callback
            UInt32 callId = generateCallId();
            // The id goes to native code by reference; the result arrives through
            // onScheduleRoomResult carrying a call id and room id.
            return CApi.avd_engine_scheduleRoom(ref callId, ref roomInfo);
        }
        public int getRoomByRoomIdAsync(string roomId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_getRoomByRoomId(ref callId,roomId);
        }
        public int getRoomByAppRoomIdAsync(string appRoomId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_getRoomByAppRoomId(ref callId, appRoomId);
        }
        public int cancelRoomAsync(string roomId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_cancelRoom(ref callId, roomId);
        }
        /// <summary>
        /// Returns only the native return code; the count itself arrives later in
        /// onGetUsersCountResult.
        /// </summary>
        public int getUsersCount(string roomId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_engine_getUsersCount(ref callId, roomId);
        }
        
        //下面为回调函数
        private void E_onInitResult(int result)
        {
            // With no subscriber the result is dropped; the handlers below follow the same null
            // check.
            if (onInitResult != null) onInitResult(result);
        }
        private void E_onUninitResult(int result)
        {
            if (onUninitResult != null) onUninitResult(result);
        }
        private void E_onFindRoomsResult(UInt32 callId, int result, IntPtr rooms, UInt32 numOfRoom)
        {
        }
        private void E_onGetRoomResult(UInt32 callId, int result, ref RoomInfo room)
        {
            // RoomInfo is passed on by reference, so subscribers receive the same struct instance
            // native code supplied.
            if (onGetRoomResult != null) onGetRoomResult(callId, result, ref room);
        }
        private void E_onScheduleRoomResult(UInt32 callId, int result, string roomId)
        {
            if (onScheduleRoomResult != null) onScheduleRoomResult(callId, result, roomId);
        }
        private void E_onCancelRoomResult(UInt32 callId, int result, string roomId)
        {
            if (onCancelRoomResult != null) onCancelRoomResult(callId, result, roomId);
        }
        private void E_onGetUsersCountResult(UInt32 callId, int result, UInt32 usersCount, string roomId)
        {
            if (onGetUsersCountResult != null) onGetUsersCountResult(callId, result, usersCount, roomId);
        }
    }
}
