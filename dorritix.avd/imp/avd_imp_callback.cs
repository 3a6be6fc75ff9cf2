/*
 * Declares the delegate signatures that native code calls back through, and groups them into
 * structs whose fields form the native callback tables. Every delegate is marked Cdecl, so native
 * code can call it as a plain C function pointer with the caller cleaning the stack. The engine,
 * outgoing and record tables use public delegate types declared outside this file; the other
 * tables use the imp_ types declared here. Any delegate stored in one of these structs and handed
 * to native code has to stay referenced on the managed side for as long as native code may call
 * it, or the garbage collector can reclaim it.
 */
using System;
using System.Runtime.InteropServices;

namespace dorritix.avd.imp
{
    /////////////////////////////////////////////////////////
    //////////              底层回调（首个 int 参数为模块句柄）
    /////////////////////////////////////////////////////////

    // Room
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onJoinResult(int handle, int result);
    /// <summary>
    /// result and fromId arrive together, so a handler can tell whose departure the result belongs
    /// to.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onLeaveIndication(int handle, int result, string fromId);
    /// <summary>
    /// SizeParamIndex = 2 points at len (handle is 0, data is 1), so the marshaler builds a managed
    /// byte[] of len bytes from the native buffer. Moving len to another position would make it
    /// read the wrong argument as the length.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPublicData(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, uint len, string fromId);
    /// <summary>
    /// Same parameter layout and size rule as imp_onPublicData.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPrivateData(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, uint len, string fromId);
    /// <summary>
    /// No CharSet is set on the attribute, so string parameters here and below use its default
    /// character set.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onAppDataNotify(int handle, string key, string value);
    /// <summary>
    /// The enum crosses the boundary as its underlying integer, so RoomStatus values must match the
    /// native numbering.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onRoomStatusNotify(int handle, RoomStatus status);
    /// <summary>
    /// ConnectionStatus crosses as an integer in the same way, so its numbering must match the
    /// native side too.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onConnectionStatus(int handle, ConnectionStatus status);

    // UserManager
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserJoinNotify(int handle, ref User user);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserLeaveNotify(int handle, ref User user);
    /// <summary>
    /// The reason code comes before the user, unlike imp_onUserLeaveNotify, which has no reason at
    /// all.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserLeaveNotifyReson(int handle, int reson, ref User user);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserUpdateNotify(int handle, ref User user);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserStatusNotify(int handle, UserStatus status, string fromId);
    /// <summary>
    /// SizeParamIndex = 2 names size as the length of userData.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUserDataNotify(int handle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] userData, uint size, string fromId);

    // Audio
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onMicrophoneStatusNotify(int handle, DeviceStatus status, string deviceId);
    /// <summary>
    /// Delivers a CAudioInfo. The public MAudio level event used in the tests hands out AudioInfo,
    /// a different type.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onAudioLevelMonitorNotify(int handle, ref CAudioInfo info);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onOpenMicrophoneResult(int handle, int result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onCloseMicrophoneResult(int handle, int result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onSubscribeAudioResult(int handle, int result, string uid);
    /// <summary>
    /// uid names the remote user whose audio the subscribe or unsubscribe result is for.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUnsubscribeAudioResult(int handle, int result, string uid);

    // AudioDevice
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onMicrophonePlugin(int handle, ref CDevice device);
    /// <summary>
    /// Plug-in and plug-out events for microphones and speakers all pass a CDevice by pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onMicrophonePlugout(int handle, ref CDevice device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onSpeakerPlugin(int handle, ref CDevice device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onSpeakerPlugout(int handle, ref CDevice device);
    /// <summary>
    /// Volume arrives as a plain uint. In the tests, setRecordingVolume(256) is refused with
    /// Err_Invalid_Arg before any such notification.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onMicrophoneVolumeChanged(int handle, uint volume);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onSpeakerVolumeChanged(int handle, uint volume);

    // Audioexport
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_audioStreamOut(int handle, string userId, ulong timestamp_ns, int sampleRate, int channels, IntPtr data, uint len);

    // Chat
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPublicMessage(int handle, ref Message message);
    /// <summary>
    /// Public and private messages share one shape; only the callback slot tells them apart.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPrivateMessage(int handle, ref Message message);

    // Video（屏幕共享的订阅结果同型）
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onCameraStatusNotify(int handle, DeviceStatus status, string fromId);
    /// <summary>
    /// Reports a level and a text description for the camera of fromId.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onCameraDataNotify(int handle, int level, string description, string fromId);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPublishCameraNotify(int handle, ref CCamera from);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUnpublishCameraNotify(int handle, ref CCamera from);
    /// <summary>
    /// deviceId identifies the local device whose publish or unpublish finished; the screen table
    /// reuses this signature.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPublishLocalResult(int handle, int result, string deviceId);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUnpublishLocalResult(int handle, int result, string deviceId);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onSubscribeResult(int handle, int result, string deviceId);
    /// <summary>
    /// The video subscribe results carry a deviceId, while the audio ones carry a uid.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUnsubscribeResult(int handle, int result, string deviceId);

    // VideoDevice
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onCameraPlugin(int handle, ref CCamera camera);
    /// <summary>
    /// Plug events use the same CCamera struct as the publish notifications.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onCameraPlugout(int handle, ref CCamera camera);

    // Screen
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onScreenStatusNotify(int handle, DeviceStatus status, string fromId);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onScreenDataNotify(int handle, int level, string description, string fromId);
    /// <summary>
    /// Screen publish notifications pass a CScreenWindow by pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onPublishScreenNotify(int handle, ref CScreenWindow from);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onUnpublishScreenNotify(int handle, ref CScreenWindow from);

    // Localrecord（无模块句柄）
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_record_videoStreamOut(string recorderId, ulong timestamp_ns, int w, int h, bool isKeyFrame, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, uint len);
    /// <summary>
    /// Mirrors the video variant with sampleRate and channels in the w and h positions, so the same
    /// index 6 names len.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_record_audioStreamOut(string recorderId, ulong timestamp_ns, int sampleRate, int channels, bool isKeyFrame, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, uint len);

    // Whiteboard
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onBoardIdNotify(int handle, string bid);
    /// <summary>
    /// TWhiteboard is passed by value, not by ref, so native code passes the whole struct rather
    /// than a pointer, and both layouts must match exactly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onBoardNotify(int handle, TWhiteboard board);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_onSaveBmpNotify(int handle, int ret, string filename);

    // FakeVideo
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool imp_fakeVideo_onStart();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void imp_fakeVideo_onStop();

    /////////////////////////////////////////////////////////
    //////////              回调结构（字段顺序即底层布局）
    /////////////////////////////////////////////////////////
    public struct AVDEngine_Callback
    {
        /// <summary>
        /// The tests subscribe to onInitResult with a handler taking only an int result.
        /// </summary>
        public onInitResult onInitResult;
        public onUninitResult onUninitResult;
        /// <summary>
        /// The room-level results in the tests carry a call id first, for example (callId, result,
        /// ref RoomInfo) for onGetRoomResult, rather than a module handle.
        /// </summary>
        public onFindRoomsResult onFindRoomsResult;
        public onGetRoomResult onGetRoomResult;
        public onScheduleRoomResult onScheduleRoomResult;
        public onCancelRoomResult onCancelRoomResult;
        public onGetUsersCountResult onGetUsersCountResult;
    }

    /// <summary>
    /// Table for outgoing-user results, built from the externally declared delegate types.
    /// </summary>
    public struct AVDOutgoing_Callback
    {
        public onCreateOutgoingUser onCreateOutgoingUser;
        public onDestoryOutgoingUser onDestoryOutgoingUser;
        public onGetOutgoingUsers onGetOutgoingUsers;
    }

    /// <summary>
    /// Table for recording results, also built from the externally declared delegate types.
    /// </summary>
    public struct AVDRecord_Callback
    {
        public onCreateRecord onCreateRecord;
        public onSelectMedia4Record onSelectMedia4Record;
        public onCreateUserRecord onCreateUserRecord;
        public onStopRecord onStopRecord;
        public onRecordInfo onRecordInfo;
        public onRecordInfos onRecordInfos;
        public onDeleteRecord onDeleteRecord;
    }

    /// <summary>
    /// Seven room slots, in the same order as the Room delegates above.
    /// </summary>
    public struct AVDRoom_Callback
    {
        public imp_onJoinResult onJoinResult;
        public imp_onLeaveIndication onLeaveIndication;
        public imp_onPublicData onPublicData;
        public imp_onPrivateData onPrivateData;
        public imp_onAppDataNotify onAppDataNotify;
        public imp_onRoomStatusNotify onRoomStatusNotify;
        public imp_onConnectionStatus onConnectionStatus;
    }

    /// <summary>
    /// Carries both leave variants, one without and one with a reason code, in separate slots.
    /// </summary>
    public struct AVDUserManager_Callback
    {
        public imp_onUserJoinNotify onUserJoinNotify;
        public imp_onUserLeaveNotify onUserLeaveNotify;
        public imp_onUserLeaveNotifyReson onUserLeaveNotifyReson;
        public imp_onUserUpdateNotify onUserUpdateNotify;
        public imp_onUserStatusNotify onUserStatusNotify;
        public imp_onUserDataNotify onUserDataNotify;
    }

    /// <summary>
    /// The subscribe slots use the audio-specific delegate types. These are distinct from the video
    /// types of the same shape, and C# does not convert between delegate types, so a wrong
    /// assignment fails at compile time.
    /// </summary>
    public struct AVDAudio_Callback
    {
        public imp_onMicrophoneStatusNotify onMicrophoneStatusNotify;
        public imp_onAudioLevelMonitorNotify onAudioLevelMonitorNotify;
        public imp_onOpenMicrophoneResult onOpenMicrophoneResult;
        public imp_onCloseMicrophoneResult onCloseMicrophoneResult;
        public imp_onSubscribeAudioResult onSubscribeResult;
        public imp_onUnsubscribeAudioResult onUnsubscribeResult;
    }

    public struct AVDAudioDevice_Callback
    {
        public imp_onMicrophonePlugin onMicrophonePlugin;
        public imp_onMicrophonePlugout onMicrophonePlugout;
        public imp_onSpeakerPlugin onSpeakerPlugin;
        public imp_onSpeakerPlugout onSpeakerPlugout;
        public imp_onMicrophoneVolumeChanged onMicrophoneVolumeChanged;
        public imp_onSpeakerVolumeChanged onSpeakerVolumeChanged;
    }

    /// <summary>
    /// One slot: the decoded per-user audio stream described by imp_audioStreamOut.
    /// </summary>
    public struct Audioexport_Callback
    {
        public imp_audioStreamOut audioStreamOut;
    }

    public struct AVDChat_Callback
    {
        public imp_onPublicMessage onPublicMessage;
        public imp_onPrivateMessage onPrivateMessage;
    }

    /// <summary>
    /// Eight slots: status, data, remote publish and unpublish, local publish and unpublish
    /// results, then subscribe and unsubscribe results.
    /// </summary>
    public struct AVDVideo_Callback
    {
        public imp_onCameraStatusNotify onCameraStatusNotify;
        public imp_onCameraDataNotify onCameraDataNotify;
        public imp_onPublishCameraNotify onPublishCameraNotify;
        public imp_onUnpublishCameraNotify onUnpublishCameraNotify;
        public imp_onPublishLocalResult onPublishLocalResult;
        public imp_onUnpublishLocalResult onUnpublishLocalResult;
        public imp_onSubscribeResult onSubscribeResult;
        public imp_onUnsubscribeResult onUnsubscribeResult;
    }

    public struct AVDVideoDevice_Callback
    {
        public imp_onCameraPlugin onCameraPlugin;
        public imp_onCameraPlugout onCameraPlugout;
    }

    public struct AVDScreen_Callback
    {
        public imp_onScreenStatusNotify onScreenStatusNotify;
        public imp_onScreenDataNotify onScreenDataNotify;
        public imp_onPublishScreenNotify onPublishScreenNotify;
        public imp_onUnpublishScreenNotify onUnpublishScreenNotify;
        /// <summary>
        /// The screen table reuses the video result delegate types, so changing one of those
        /// signatures changes this table as well.
        /// </summary>
        public imp_onPublishLocalResult onPublishScreenResult;
        public imp_onUnpublishLocalResult onUnpublishScreenResult;
        public imp_onSubscribeResult onSubscribeResult;
        public imp_onUnsubscribeResult onUnsubscribeResult;
    }

    public struct AVDmlocalrecord_Callback
    {
        /// <summary>
        /// Recorder output is keyed by recorderId instead of a module handle.
        /// </summary>
        public imp_record_videoStreamOut onRecordvideoStreamOut;
        public imp_record_audioStreamOut onRecordaudioStreamOut;
    }

    public struct MWhiteBoard_Callback
    {
        /// <summary>
        /// Create, update and share hand over a whole TWhiteboard, while remove and close give only
        /// the board id.
        /// </summary>
        public imp_onBoardNotify onCreateBoardNotify;
        public imp_onBoardIdNotify onRemoveBoardNotify;
        public imp_onBoardNotify onUpdateBoardNotify;
        public imp_onBoardNotify onShareBoardNotify;
        public imp_onBoardIdNotify onCloseBoardNotify;
        /// <summary>
        /// ret reports the outcome of saving to filename.
        /// </summary>
        public imp_onSaveBmpNotify onSaveBmpNotify;
    }

    public struct AVDFakeVideo_Callback
    {
        /// <summary>
        /// onStart's bool return is the only value any callback in this file sends back to native
        /// code.
        /// </summary>
        public imp_fakeVideo_onStart onStart;
        public imp_fakeVideo_onStop onStop;
    }
}
