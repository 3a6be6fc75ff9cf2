/*
 * Manages conference rooms as managed objects over native room handles. A static registry keeps
 * the rooms: obtain returns the registered Room whose native room id matches, or creates one,
 * initializes the native room with a struct of callback delegates and registers it. destoryRoom
 * and destoryAllRooms leave, release and unregister rooms. Native callbacks land in the private
 * On* methods, which raise the matching public events. Modules and the user manager hang off the
 * room and are released by clearNative before the room's own native handle; after that every
 * checkStatus-guarded method throws.
 */
namespace dorritix.avd {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Diagnostics;

    using dorritix.avd.imp;

    public class Room {
        /// <summary>
        /// Registry of live rooms searched by obtain; a Room stays here, together with the
        /// delegates in its apiCB, until destoryRoom or destoryAllRooms removes it.
        /// </summary>
        private static List<Room> rooms = new List<Room>();
        /// <summary>
        /// Modules searched by getModule by type; filled through addModule and released in
        /// clearNative.
        /// </summary>
        private List<MModule> modules = new List<MModule>();

        private int handle = 0; // Room句柄

        /// <summary>
        /// Callback table handed to avd_room_init by reference; the constructor fills it so every
        /// entry points at one of this Room's On* methods before the native room exists.
        /// </summary>
        private AVDRoom_Callback apiCB;

        // 加入房间结果
        public delegate void D_onJoinResult(int result);
        // 离开房间通知
        public delegate void D_onLeaveIndication(int result, string fromId);
        // 收到公有数据
        public delegate void D_onPublicData(byte[] data, uint len, string fromId);
        // 收到私有数据
        public delegate void D_onPrivateData(byte[] data, uint len, string fromId);
        // 收到应用数据通知
        public delegate void D_onAppDataNotify(string key, string value);
        // 收到房间状态通知
        public delegate void D_onRoomStatusNotify(RoomStatus status);
        // 收到连接状态通知
        public delegate void D_onConnectionStatus(ConnectionStatus status);

        public event D_onJoinResult onJoinResult;
        public event D_onLeaveIndication onLeaveIndication;
        public event D_onPublicData onPublicData;
        public event D_onPrivateData onPrivateData;
        public event D_onAppDataNotify onAppDataNotify;
        public event D_onRoomStatusNotify onRoomStatusNotify;
        public event D_onConnectionStatus onConnectionStatus;

        /// <summary>
        /// Throws while the handle is 0, that is before avd_room_init has set it or after
        /// clearNative has reset it.
        /// </summary>
        private void checkStatus()
        {
            if (this.handle == 0)
            {
                throw new Exception("Room 尚未初始化");
            }
        }
        /// <summary>
        /// Returns the first registered module of the requested type by linear search; when none
        /// matches, the result of MModule.createModule for this room is returned instead.
        /// </summary>
        public MModule getModule(MModule.Type type)
        {
            foreach (MModule m in this.modules)
            {
                if (type == m.getType())
                {
                    return m;
                }
            }

            return MModule.createModule(this, type);
        }
        /// <summary>
        /// Adds without checking for an existing module of the same type; getModule returns
        /// whichever match comes first.
        /// </summary>
        public void addModule(MModule mod) {
            this.modules.Add(mod);
        }

        /// <summary>
        /// Private, so rooms are only made by obtain; binding each callback to an instance method
        /// lets the On* handlers ignore their handle argument and act on this.
        /// </summary>
        private Room() {
            apiCB.onJoinResult = new imp_onJoinResult(OnJoinRoom);
            apiCB.onLeaveIndication = new imp_onLeaveIndication(OnLeaveRoom);
            apiCB.onPublicData = new imp_onPublicData(OnPublicData);
            apiCB.onPrivateData = new imp_onPrivateData(OnPrivateData);
            apiCB.onAppDataNotify = new imp_onAppDataNotify(OnAppDataNotify);
            apiCB.onRoomStatusNotify = new imp_onRoomStatusNotify(OnRoomStatusNotify);
            apiCB.onConnectionStatus = new imp_onConnectionStatus(OnConnectionStatus);

            System.Diagnostics.Trace.WriteLine(String.Format("Room：{0}", this));
        }

        ~Room() {
            System.Diagnostics.Trace.WriteLine(String.Format("~Room：{0} handle：{1}", this, handle));
        }

        /**
         * 清理底层资源对象.
         */
        public void clearNative()
        {
            // Returns at once when there is no native handle, so repeated calls and calls on rooms
            // whose handle was never set do nothing.
            if (this.handle == 0)
            {
                return;
            }

            System.Diagnostics.Trace.WriteLine(String.Format("Room clearNative handle：{0}", this.handle));

            // Modules and the user manager are released before the room itself, since each was
            // created with this room.
            foreach (MModule m in this.modules)
            {
                m.clearNative();
            }

            if (this.usermanager != null)
            {
                this.usermanager.clearNative();
            }

            if (this.handle != 0)
            {
                CApi.avd_room_uninit(this.handle);
                // Resetting to 0 makes later checkStatus calls throw, and later leave and
                // clearNative calls return without touching native code.
                this.handle = 0;
            }
        }

        public static void destoryAllRooms()
        {
            System.Diagnostics.Trace.WriteLine(String.Format("Room.destoryAllRooms begin... rooms:{0}", Room.rooms.Count));

            // Each room leaves and is released, then the whole registry is emptied at once.
            foreach (Room r in Room.rooms) {
                r.leave();
                r.clearNative();
            }
            Room.rooms.Clear();
        }

        public static Room obtain(string roomId) {
            

            // Matches by asking each registered room's native side for its id; roomId.Equals
            // throws NullReferenceException when roomId is null.
            Predicate<Room> match = delegate(Room item)
            {
                if (!roomId.Equals(item.getRoomId()))
                {
                    return false;
                }
                return true;
            };

            Room r = Room.rooms.Find(match);
            // No match: create, initialize natively and register. The Room is registered whatever
            // handle avd_room_init leaves; if it stays 0, its checkStatus-guarded methods throw.
            if (r == null) {
                r = new Room();
                CApi.avd_room_init(roomId, ref r.apiCB, ref r.handle);
                Room.rooms.Add(r);

                System.Diagnostics.Trace.WriteLine(String.Format("Room.obtain new room:{0} handle:{1}", r, r.handle));
            }
            return r;
        }

        public static void destoryRoom(Room room) {
            
            // A null room is ignored; otherwise it is left, released and unregistered in that
            // order, the same steps destoryAllRooms takes for each room.
            if (room == null) {
                return;
            }

            System.Diagnostics.Trace.WriteLine(String.Format("Room.destoryRoom begin... room:{0} handle:{1}", room, room.handle));

            room.leave();
            room.clearNative();

            Room.rooms.Remove(room);

            System.Diagnostics.Trace.WriteLine(String.Format("Room.destoryRoom end."));
        } 

        //----------------------------------------------------------------------------------
        /**
         * 关闭房间
         * @return 错误码
         */
        public int closeRoom()
        {

            checkStatus();
            return CApi.avd_room_close(this.handle);
        }

        /**
             * 获取Native句柄
             * @return 句柄
             */
        public int getHandle()
        {
            return this.handle;
        }

        // 用户管理
        protected MUserManager usermanager;
        /// <summary>
        /// Creates the user manager on first use and returns the same instance afterwards;
        /// OnJoinRoom calls this so the manager exists before onJoinResult subscribers run.
        /// </summary>
        public MUserManager getUserManager()
        {
            if (this.usermanager == null)
            {
                this.usermanager = new MUserManager(this);
            }

            return this.usermanager;
        }

        /**
         * 异步接口 加入会话 成功或者失败需要监听相应的回调
         *
         * @param userId
         *          用户id
         * @param userName
         *          用户名
         * @param password
         *          密码
         * @return 错误码
         */
        public int joinAsync(String userId, String userName, String password)
        {
            checkStatus();

            // The user name goes into the native User struct as a UTF-8 byte array limited by
            // Utils.Max_UserName, while the user id is stored as a string. The join outcome
            // arrives through the onJoinResult event, not this return value.
            User user = new User();
            user.userId = userId;
            user.userName = Utils.StrToUtf8ByteArray(userName, Utils.Max_UserName, true);
            return CApi.avd_room_join(this.handle, ref user, password, null);
        }

        /**
         * 重启 join
         *
         * @return 错误码
         */
        public int reJoin()
        {
            checkStatus();
            return CApi.avd_room_reJoin(this.handle);
        }

        /**
         * 离开房间
         *
         * @return 错误码
         */

        public int leave()
        {
            // Returns 0 without a native call when the handle is 0, so the destroy paths can call
            // it on rooms that were already cleared.
            if (this.handle == 0)
            {
                return 0;
            }
            return CApi.avd_room_leave(this.handle, 0);
        }

        /**
         * 
         * 踢用户
         * 
         * @return 错误码
         */
        public int kickoutUser(string userId) {
            checkStatus();
            return CApi.avd_room_kickoutUser(
                    this.handle,
                    0,
                    userId);
        }

        /**
         * 更新房间状态
         * @param status
         * @return 错误码
         */
        public int updateRoomStatus(RoomStatus status)
        {

            checkStatus();
            return CApi.avd_room_updateRoomStatus(
                    this.handle,
                    status);
        }

        /**
         * 获取房间状态
         * @return 房间状态
         */
        public RoomStatus getRoomStatus()
        {

            checkStatus();
            return (RoomStatus)CApi.avd_room_getRoomStatus(this.handle);
        }

        /**
         * 获取应用数据
         * @param key  键
         * @return 值
         */
        public string getAppData(string key)
        {
            checkStatus();
            // len goes in as the buffer size, 256 bytes, and the native call may update it; the
            // string is decoded from the whole buffer by Utils.GetUtf8String without reading len
            // back.
            UInt32 len = 256u;
            byte[] temp = new byte[len];
            CApi.avd_room_getAppData(this.handle, key, temp, ref len);
            return Utils.GetUtf8String(temp);
        }

        /**
         * 更新应用数据
         * @param key 键
         * @param value 值
         * @return 错误码
         */
        public int updateAppData(string key, string value)
        {
            checkStatus();
            return CApi.avd_room_updateAppData(this.handle, key, value);
        }

        /**
         * 获取RoomID
         * @return RoomID
         */
        public string getRoomId()
        {
            // Unlike the other getters this does not call checkStatus, so obtain's matching can
            // query every registered room; the buffer is Utils.Max_RoomId bytes.
            UInt32 len = Utils.Max_RoomId;
            byte[] temp = new byte[len];
            CApi.avd_room_getRoomId(this.handle, temp, ref len);

            return Utils.GetUtf8String(temp);
        }

        /**
         * 获取AppRoomID
         * @return AppRoomID
         */
        public string getAppRoomId()
        {
            checkStatus();
            UInt32 len = Utils.Max_RoomId;
            byte[] temp = new byte[len];
            CApi.avd_room_getAppRoomId(this.handle, temp, ref len);

            return Utils.GetUtf8String(temp);
        }

        /**
         * 获取RoomName
         * @return RoomName
         */
        public string getRoomName()
        {
            checkStatus();
            UInt32 len = Utils.Max_RoomName;
            byte[] temp = new byte[len];
            CApi.avd_room_getRoomName(this.handle, temp, ref len);

            return Utils.GetUtf8String(temp);
        }

        /**
         * 获取 room Topic
         */

        public string getRoomTopic()
        {
            checkStatus();
            UInt32 len = 256u;
            byte[] temp = new byte[len];
            CApi.avd_room_getRoomTopic(this.handle, temp, ref len);

            return Utils.GetUtf8String(temp);
        }


        /**
         * 获取RoomInfo
         * @return RoomInfo
         */
        public RoomInfo getRoomInfo()
        {
            checkStatus();
            RoomInfo info = new RoomInfo();
            CApi.avd_room_getRoomInfo(this.handle, ref info);
            return info;
        }

        /**
         * 发送公有数据
         * @param data
         *            数据
         * @return 错误码
         */
        public int sendPublicData(string data)
        {

            checkStatus();
            // The payload is the UTF-8 encoding, and the length passed is in bytes, not
            // characters: "你好" is 2 characters but 6 bytes. A null string makes GetBytes throw
            // ArgumentNullException.
            byte[] temp = System.Text.Encoding.UTF8.GetBytes(data);
            return CApi.avd_room_sendPublicData(
                    this.handle,
                    temp,
                    (UInt32)temp.Length);
        }

        /**
         * 发送私有数据
         * @param data
         *            数据
         * @param toId
         *            用户id
         * @return 错误码
         */
        public int sendPrivateData(string data, String toId)
        {

            checkStatus();

            byte[] temp = System.Text.Encoding.UTF8.GetBytes(data);
            return CApi.avd_room_sendPrivateData(this.handle, temp, (UInt32)temp.Length, toId);
        }

        /**
         * 启用媒体质量评估
         * @param isEnable
         */
        public int enableStats(bool isEnable)
        {

            checkStatus();
            return CApi.avd_room_enableStats(this.handle, isEnable);
        }

        public static string GetDefaultString(byte[] utf8String)
        {
            // Re-encodes UTF-8 bytes to UTF-16 and cuts at the first NUL. For the bytes of "ab"
            // followed by two zero bytes, the decoded string has its first NUL at index 2, so "ab"
            // is returned. Without a NUL the whole text is kept.
            utf8String = System.Text.Encoding.Convert(
                    System.Text.Encoding.GetEncoding("UTF-8"),
                    System.Text.Encoding.Unicode,
                    utf8String);
            string str = System.Text.Encoding.Unicode.GetString(utf8String);

            int stopIndex = str.IndexOf('\0');
            if (stopIndex >= 0)
            {
                str = str.Substring(0, stopIndex);
            }

            return str;
        }

        /**
         * 获取房间媒体质量信息
         * @return 房间媒体质量信息
         */
        public RoomStats getRoomStats()
        {

            checkStatus();
            RoomStats info = new RoomStats();
            CApi.avd_room_getRoomStats(this.handle, ref info);
            return info;
        }

        /**
         * 获取设备媒体质量信息
         * @param deviceId
         * @return 设备媒体质量信息
         */
        public MediaStats getMediaStats(string deviceId)
        {

            checkStatus();
            MediaStats info = new MediaStats();
            CApi.avd_room_getMediaStats(this.handle, deviceId, ref info);
            return info;
        }

        /**
         * 设置属性
         * 
         * @param type
         * @param value
         * @return
         */
        public int setOption(RoomOption type, String value)
        {
            checkStatus();
            return CApi.avd_room_setOption2(this.handle, type, value);
        }

        public String getOption(RoomOption type)
        {
            checkStatus();

            // Reads the option into a 256-byte buffer and decodes it with Utils.GetUtf8String, as
            // getAppData does.
            UInt32 len = 256u;
            byte[] value = new byte[len];

            CApi.avd_room_getOption2(this.handle, type, value, ref len);
            return Utils.GetUtf8String(value);
        }

        /// <summary>
        /// Native join callback; the handle argument is ignored because the delegate is bound to
        /// this Room. Each On* handler raises its event only when there are subscribers, on
        /// whatever thread the native layer calls back on.
        /// </summary>
        private void OnJoinRoom(int handle, int result)
        {
            this.getUserManager();

            if (this.onJoinResult != null)
            {
                this.onJoinResult(result);
            }
        }

        private void OnLeaveRoom(int handle, int result, string fromId)
        {
            if (this.onLeaveIndication != null)
            {
                this.onLeaveIndication(result, fromId);
            }
        }

        private void OnPublicData(int handle, byte[] data, UInt32 len, string fromId)
        {
            if (this.onPublicData != null)
            {
                this.onPublicData(data, len, fromId);
            }
        }

        private void OnPrivateData(int handle, byte[] data, UInt32 len, string fromId)
        {
            if (this.onPrivateData != null)
            {
                this.onPrivateData(data, len, fromId);
            }
        }

        private void OnAppDataNotify(int handle, string key, string value)
        {
            if (this.onAppDataNotify != null)
            {
                this.onAppDataNotify(key, value);
            }
        }

        private void OnRoomStatusNotify(int handle, RoomStatus status)
        {
            if (this.onRoomStatusNotify != null)
            {
                this.onRoomStatusNotify(status);
            }
        }

        private void OnConnectionStatus(int handle, ConnectionStatus status)
        {
            if (this.onConnectionStatus != null)
            {
                this.onConnectionStatus(status);
            }
        }
    }
}
