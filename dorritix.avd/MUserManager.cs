/*
 * Wraps the native user manager of a Room. The constructor registers six managed handlers and
 * stores the handle native code returns, and each query or update first checks that handle and
 * then forwards to the matching CApi function. String results come back through fixed-size byte
 * buffers decoded as UTF-8, and the participant list is read by count into a preallocated array.
 * Native notifications about users joining, leaving, updating, changing status or sending data are
 * re-raised as public events without the native handle. Once clearNative resets the handle to 0,
 * every later call that goes through checkStatus throws.
 */
using System;
using System.Collections.Generic;
using dorritix.avd.imp;
using System.Diagnostics;
using System.Linq;

namespace dorritix.avd
{
    public class MUserManager
    {
        /// <summary>
        /// Native module handle; 0 means not initialised or already cleared, and checkStatus
        /// rejects it.
        /// </summary>
        private int handle;
        public MUserManager(Room room)
        {
            // Callbacks are filled before avd_usermanager_init because that call receives the
            // table and also writes handle.
            apiCB = new AVDUserManager_Callback();
            apiCB.onUserJoinNotify = OnUserJoin;
            apiCB.onUserLeaveNotify = OnUserLeave;
            apiCB.onUserLeaveNotifyReson = OnUserLeaveReson;
            apiCB.onUserUpdateNotify = OnUserUpdate;
            apiCB.onUserStatusNotify = OnUserStatus;
            apiCB.onUserDataNotify = OnUserData;
            CApi.avd_usermanager_init(room.getHandle(), ref apiCB, ref handle);
            Trace.WriteLine(String.Format("MUserManager handle：{0}", handle));
        }
        /// <summary>
        /// Only logs; the native user manager is released in clearNative, not here.
        /// </summary>
        ~MUserManager()
        {
            Trace.WriteLine(String.Format("~MUserManager handle：{0}", handle));

        }
        /// <summary>
        /// Uninitialises only a non-zero handle and then zeroes it, so a second call does no native
        /// work and later API calls throw from checkStatus.
        /// </summary>
        public void clearNative()
        {
            Trace.WriteLine(String.Format("MUserManager clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_usermanager_uninit(handle);
            }
            handle = 0;
        }
        //获取当前实例
        public static MUserManager getUserManager(Room room)
        {
            return room.getUserManager();
        }

        public int updateUser(User user)
        {
            checkStatus();
            return CApi.avd_usermanager_updateUser(handle,ref user);
        }

        /// <summary>
        /// If the native call leaves the struct unchanged, the caller gets a default-constructed
        /// User; the return code is not looked at.
        /// </summary>
        public User getSelfUser()
        {
            checkStatus();
            User user = new User();
            CApi.avd_usermanager_getSelfUser(handle, ref user);
            return user;
        }

        /// <summary>
        /// The id is read into a buffer of Utils.Max_UserId bytes, with size passed in as the
        /// buffer length; the string is decoded from the buffer, not from the size the native call
        /// hands back.
        /// </summary>
        public String getSelfUserId()
        {
            checkStatus();
            uint size=Utils.Max_UserId;
            byte[] user_id = new byte[size];
            CApi.avd_usermanager_getSelfUserId(handle,user_id,ref size);
            return Utils.GetUtf8String(user_id);
        }

        public String getSelfUserData()
        {
            checkStatus();
            uint size = Utils.Max_UserData;
            byte[] user_data = new byte[size];
            CApi.avd_usermanager_getSelfUserData(handle, user_data, ref size);
            return Utils.GetUtf8String(user_data);
        }

        /// <summary>
        /// Only a native result of exactly 1 counts as true; any other value, error codes included,
        /// gives false.
        /// </summary>
        public bool hasUser(String userId)
        {
            checkStatus();
            return 1 == CApi.avd_usermanager_hasUser(handle, userId);
        }

        public int updateSelfUserData(String data)
        {
            checkStatus();
            return CApi.avd_usermanager_updateSelfUserData(handle, data);
        }

        public int updateSelfUserStatus(uint status)
        {
            checkStatus();
            return CApi.avd_usermanager_updateSelfUserStatus(handle, status);
        }

        public User getUser(String userId)
        {
            checkStatus();
            User user = new User();
            CApi.avd_usermanager_getUser(handle, userId, ref user);
            return user;
        }

        public uint getParticipantsCount()
        {
            checkStatus();
            return CApi.avd_usermanager_getParticipantsCount(handle);
        }

        public List<User> getParticipants()
        {
            checkStatus();
            uint count = CApi.avd_usermanager_getParticipantsCount(handle);
            // count is unsigned, so this only catches 0.
            if (count <= 0)
            {
                return new List<User>();
            }
            // The array is sized from the first count. count then goes to the native call by ref
            // and may come back smaller. With 5 participants, 5 slots are allocated; if native
            // code fills 4 and sets count to 4, four users are returned. A non-zero ret or a
            // returned count of 0 yields an empty list.
            User[] users = new User[count];
            int ret = CApi.avd_usermanager_getParticipants(handle,0,ref count,users);
            if (ret != 0 || count <= 0)
            {
                return new List<User>();
            }
            // Only the count entries written are returned, so no trailing default entries.
            return users.Take((int)count).ToList();
        }

        /// <summary>
        /// Same exact-1 rule as hasUser.
        /// </summary>
        public bool isSelfUser(String userId) 
	    {
            checkStatus();
            return 1 == CApi.avd_usermanager_isSelfUser(handle, userId);
	    }

        public bool isSelfDevice(String deviceId)
	    {
            checkStatus();
            return 1 == CApi.avd_usermanager_isSelfDevice(handle, deviceId);
	    }

        /// <summary>
        /// Uses the same fill-buffer-then-decode steps as getSelfUserId, keyed by device id.
        /// </summary>
        public String getOwnerId(String deviceId)
        {
            checkStatus();
            uint size = Utils.Max_UserId;
            byte[] user_id = new byte[size];
            CApi.avd_usermanager_getOwnerId(handle, deviceId, user_id, ref size);
            return Utils.GetUtf8String(user_id);
        }

        public String getOwnerName(String deviceId)
        {
            checkStatus();
            // The buffer here is Utils.Max_UserName bytes instead of the user-id size.
            uint size = Utils.Max_UserName;
            byte[] name = new byte[size];
            CApi.avd_usermanager_getOwnerName(handle, deviceId, name, ref size);
            return Utils.GetUtf8String(name);
        }

        public delegate void D_onUserJoinNotify(ref User user);
        public event D_onUserJoinNotify onUserJoinNotify;

        public delegate void D_onUserLeaveNotify(ref User user);
        public event D_onUserLeaveNotify onUserLeaveNotify;

        /// <summary>
        /// The leave notification variant that also carries the native reason code as an int.
        /// </summary>
        public delegate void D_onUserLeaveNotifyReson(int reson, ref User user);
        public event D_onUserLeaveNotifyReson onUserLeaveNotifyReson;

        public delegate void D_onUserUpdateNotify(ref User user);
        public event D_onUserUpdateNotify onUserUpdateNotify;

        public delegate void D_onUserStatusNotify(UserStatus status, String fromId);
        public event D_onUserStatusNotify onUserStatusNotify;

        /// <summary>
        /// The raw bytes are passed on with the native size and sender id, undecoded.
        /// </summary>
        public delegate void D_onUserDataNotify(byte[] userData, uint size, String fromId);
        public event D_onUserDataNotify onUserDataNotify;

        /// <summary>
        /// Kept in a field so the registered delegates stay referenced while native code may still
        /// invoke them.
        /// </summary>
        private AVDUserManager_Callback apiCB;

        /// <summary>
        /// Throws a plain Exception, whose message says the manager is not yet initialised,
        /// whenever handle is 0; this covers both a failed init and use after clearNative.
        /// </summary>
        private void checkStatus()
        {
            if (handle == 0) {
                throw new Exception("MUserManager 尚未初始化");
            }
        }

        /// <summary>
        /// Each handler drops the native handle argument, raises its event only when a listener is
        /// attached, and passes the User on by ref.
        /// </summary>
        private void OnUserJoin(int handle, ref User user)
        {
            if (onUserJoinNotify != null)
            {
                onUserJoinNotify(ref user);
            }
            
        }

        private void OnUserLeave(int handle, ref User user)
        {
            if (onUserLeaveNotify != null)
            {
                onUserLeaveNotify(ref user);
            }
        }

        private void OnUserLeaveReson(int handle, int reson, ref User user)
        {
            if (onUserLeaveNotifyReson != null)
            {
                onUserLeaveNotifyReson(reson, ref user);
            }
        }

        private void OnUserUpdate(int handle, ref User user)
        {
            if (onUserUpdateNotify != null)
            {
                onUserUpdateNotify(ref user);
            }
        }

        private void OnUserStatus(int handle, UserStatus status, String fromId)  
        {
            if (onUserStatusNotify != null)
            {
                onUserStatusNotify(status, fromId);
            }
        }
        private void OnUserData(int handle, byte[] userData, uint size, String fromId)
        {
            if (onUserDataNotify != null)
            {
                onUserDataNotify(userData, size, fromId);
            }
        }
    }
}
