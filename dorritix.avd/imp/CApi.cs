/*
 * Declares the managed entry points into the native avd_sdk library, grouped by subsystem: engine,
 * outgoing users, cloud record, room, user manager, audio and its devices, audio export, chat,
 * video and its devices, fake capturers, renders, screen sharing, screen recording, local
 * recording and whiteboard. Most calls return an int result and take primitive values, strings,
 * structs by reference or caller-owned buffers. The handles form a chain: avd_room_init writes a
 * room handle, which the user manager, audio, audio export, chat, video, screen, local record and
 * whiteboard init calls take before writing their own handle, and the audio and video device init
 * calls take the audio or video handle in turn. Render handles from avd_render_create and capturer
 * handles from avd_fakeVideoCapturer_create are passed into the video and screen calls as plain
 * ints.
 */
using System;
using System.Runtime.InteropServices;

namespace dorritix.avd.imp
{
    /// <summary>
    /// 底层 AVD SDK（avd_sdk）的 P/Invoke 声明；全部为 cdecl，字符串以 UTF-8 传入。
    /// 输出缓冲区（byte[]）由调用方分配，长度随参数传入。
    /// </summary>
    public static class CApi
    {
        /// <summary>
        /// The name has no extension, so the runtime's library probing adds the platform suffix,
        /// such as avd_sdk.dll on Windows; every import below binds to this one library.
        /// </summary>
        const string DLL = "avd_sdk";
        /// <summary>
        /// Cdecl makes the caller pop the arguments after each call; the native exports must use
        /// the same convention, or the stack is left unbalanced on return.
        /// </summary>
        const CallingConvention CC = CallingConvention.Cdecl;

        ///////////////////////////// engine
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_init(ref AVDEngine_Callback cb, string serverUrl, string appKey, string appSecret);
        /// <summary>
        /// Takes no arguments and tears down what avd_engine_init set up; the outgoing and record
        /// sections have their own init and uninit pair.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_uninit();
        /// <summary>
        /// Returns a plain int rather than a marshalled bool, so the caller decides how to read it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_isWorking();
        /// <summary>
        /// The @ prefix lets the C# keyword params be used as a parameter name; it is marshalled as
        /// an ordinary string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_setLogParams(string @params, string filename);
        /// <summary>
        /// Here len goes by value, so the native side learns only the capacity of buff and cannot
        /// report back how many bytes it wrote; the text length has to be found from the buffer
        /// contents.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getVersion([Out] byte[] buff, uint len);
        /// <summary>
        /// result_len goes by reference, so the native side can read the caller's capacity and
        /// overwrite the variable; [Out] marks result_str as filled by the callee rather than read
        /// by it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getErrorMessage(int code, [Out] byte[] result_str, ref uint result_len);
        /// <summary>
        /// ProxyType crosses as its underlying integer; ip, username and password are copied as
        /// null-terminated strings for the duration of the call.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_setProxy(ProxyType type, string ip, int port, string username, string password);
        /// <summary>
        /// FunctionType is passed by value as its underlying integer, and the answer comes back as
        /// an int rather than a bool.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_hasFunction(FunctionType ft);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getFunctions();
        /// <summary>
        /// The option value always travels as a string, whatever EngineOption selects.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_setOption2(EngineOption type, string value);
        /// <summary>
        /// Counterpart of avd_engine_setOption2: the value comes back as bytes in buff, with len
        /// passed by reference as in avd_engine_getErrorMessage.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getOption2(EngineOption type, [Out] byte[] buff, ref uint len);
        /// <summary>
        /// Every engine, outgoing and record call from here that is not an init or uninit takes
        /// callId by reference, so the SDK can read and write the caller's variable; these
        /// signatures carry no output buffer, so only the int result and callId come back through
        /// the call itself.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_scheduleRoom(ref uint callId, ref RoomInfo roomInfo);
        /// <summary>
        /// The two room lookups differ only in which identifier string is sent: roomId here,
        /// appRoomId in the next import.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getRoomByRoomId(ref uint callId, string roomId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getRoomByAppRoomId(ref uint callId, string appRoomId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_cancelRoom(ref uint callId, string roomId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_engine_getUsersCount(ref uint callId, string roomId);

        ///////////////////////////// outgoing
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_outgoing_init(ref AVDOutgoing_Callback cb);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_outgoing_uninit();
        /// <summary>
        /// Takes the User by reference alongside four plain strings; roomId and user_address appear
        /// again, with the userid string, in avd_outgoing_destoryOutgoingUser.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_outgoing_createOutgoingUser(ref uint callId, string roomId, ref User user, string user_address, string loginName, string loginPass, string assist_address);
        /// <summary>
        /// The entry point name is spelled destory and must match the native export exactly,
        /// because the lookup uses the name as written.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_outgoing_destoryOutgoingUser(ref uint callId, string roomId, string userid, string user_address);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_outgoing_getOutgoingUsers(ref uint callId, string roomId);

        ///////////////////////////// record
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_init(ref AVDRecord_Callback cb);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_uninit();
        /// <summary>
        /// avd_record_createRecord and avd_record_createUserRecord share one signature and differ
        /// only in the native entry point they bind to.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_createRecord(ref uint callId, ref RecordInfo info);
        /// <summary>
        /// Names the record by recordId, the room by roomId and a single video device by its id
        /// string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_selectMedia4Record(ref uint callId, string recordId, string roomId, string selectedVideo_deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_createUserRecord(ref uint callId, ref RecordInfo info);
        /// <summary>
        /// The stop, get and delete calls all identify the record by the recordId string alone.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_stopRecord(ref uint callId, string recordId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_getRecordInfo(ref uint callId, string recordId);
        /// <summary>
        /// begindex and ncount are unsigned, so a negative C# int has to be converted before the
        /// call; filter is a plain string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_findRecordInfos(ref uint callId, uint begindex, uint ncount, string filter);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_record_deleteRecord(ref uint callId, string recordId);

        ///////////////////////////// room
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_init(string roomId, ref AVDRoom_Callback cb, ref int handle);
        /// <summary>
        /// Takes the handle written by avd_room_init; every room call below takes the same int
        /// handle.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_uninit(int handle);
        /// <summary>
        /// The User struct goes by reference while password and token are plain strings.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_join(int handle, ref User user, string password, string token);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_reJoin(int handle);
        /// <summary>
        /// reason is a bare int; avd_room_kickoutUser takes the same kind of value together with
        /// the target userId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_leave(int handle, int reason);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_close(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_kickoutUser(int handle, int reason, string userId);
        /// <summary>
        /// RoomStatus crosses as its underlying integer, but avd_room_getRoomStatus returns a plain
        /// int, so the caller casts it back to read it as RoomStatus.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_updateRoomStatus(int handle, RoomStatus status);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getRoomStatus(int handle);
        /// <summary>
        /// The value for key is written into the caller's byte buffer with len by reference;
        /// avd_room_updateAppData sends the same kind of value as a string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getAppData(int handle, string key, [Out] byte[] value, ref uint len);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_updateAppData(int handle, string key, string value);
        /// <summary>
        /// The id, app id, name and topic getters share one shape: a caller-allocated byte buffer
        /// plus its length passed by reference.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getRoomId(int handle, [Out] byte[] value, ref uint len);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getAppRoomId(int handle, [Out] byte[] value, ref uint len);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getRoomName(int handle, [Out] byte[] value, ref uint len);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getRoomTopic(int handle, [Out] byte[] value, ref uint len);
        /// <summary>
        /// RoomInfo goes by reference so the native side can fill the caller's struct in place.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getRoomInfo(int handle, ref RoomInfo info);
        /// <summary>
        /// data is a byte array and len tells the native side how many of its bytes to read, so len
        /// must not exceed data.Length; text must be encoded to bytes first, and len counts bytes,
        /// not chars.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_sendPublicData(int handle, byte[] data, uint len);
        /// <summary>
        /// Same as avd_room_sendPublicData with the recipient given by toId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_sendPrivateData(int handle, byte[] data, uint len, string toId);
        /// <summary>
        /// isEnable is a C# bool and crosses as a 4-byte Win32 BOOL under default marshalling.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_enableStats(int handle, bool isEnable);
        /// <summary>
        /// RoomStats and MediaStats go by reference and are filled in place; the media variant
        /// picks the device by deviceId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getRoomStats(int handle, ref RoomStats info);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getMediaStats(int handle, string deviceId, ref MediaStats info);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_setOption2(int handle, RoomOption type, string value);
        /// <summary>
        /// Same buffer and by-reference length pattern as avd_engine_getOption2, scoped to the room
        /// handle.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_room_getOption2(int handle, RoomOption type, [Out] byte[] value, ref uint len);

        ///////////////////////////// usermanager
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_init(int roomHandle, ref AVDUserManager_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_uninit(int handle);
        /// <summary>
        /// The User struct goes by reference here and in avd_usermanager_getSelfUser and
        /// avd_usermanager_getUser, where the native side fills it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_updateUser(int handle, ref User user);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getSelfUser(int handle, ref User user);
        /// <summary>
        /// Self id and self data come back into a caller byte buffer, with size by reference as for
        /// the room string getters.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getSelfUserId(int handle, [Out] byte[] userId, ref uint size);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getSelfUserData(int handle, [Out] byte[] userData, ref uint size);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_hasUser(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_updateSelfUserData(int handle, string data);
        /// <summary>
        /// The status is an unsigned int, unlike the string passed to
        /// avd_usermanager_updateSelfUserData.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_updateSelfUserStatus(int handle, uint status);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getUser(int handle, string userId, ref User user);
        /// <summary>
        /// Returns the count directly as uint; it is the natural bound for sizing the array handed
        /// to avd_usermanager_getParticipants.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_usermanager_getParticipantsCount(int handle);
        /// <summary>
        /// [In, Out] makes the marshaller copy the User array to native memory before the call and
        /// back afterwards, which matters if User is not blittable; count goes by reference so the
        /// callee can read and rewrite it, and begin selects where in the participant list to
        /// start.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getParticipants(int handle, uint begin, ref uint count, [In, Out] User[] users);
        /// <summary>
        /// Both self checks return an int, unlike the bool-returning audio and video queries.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_isSelfUser(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_isSelfDevice(int handle, string deviceId);
        /// <summary>
        /// Both owner lookups take a deviceId and write into a caller byte buffer, with size passed
        /// by reference.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getOwnerId(int handle, string deviceId, [Out] byte[] userId, ref uint size);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_usermanager_getOwnerName(int handle, string deviceId, [Out] byte[] name, ref uint size);

        ///////////////////////////// audio
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_init(int roomHandle, ref AVDAudio_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_uninit(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_openMicrophone(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_closeMicrophone(int handle);
        /// <summary>
        /// DeviceStatus is returned directly as its underlying integer, with no out parameter.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern DeviceStatus avd_audio_getMicrophoneStatus(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_muteMicrophone(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_unmuteMicrophone(int handle);
        /// <summary>
        /// A bool return is marshalled as a 4-byte Win32 BOOL by default, so any nonzero native
        /// value reads as true; no bool-returning import here overrides that with MarshalAs.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_audio_ismuteMicrophone(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_muteSpeaker(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_unmuteSpeaker(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_audio_ismuteSpeaker(int handle);
        /// <summary>
        /// The remote status query and the two remote commands below address another participant by
        /// userId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern DeviceStatus avd_audio_getRemoteMicrophoneStatus(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_remotecmdOpenMicrophone(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_remotecmdCloseMicrophone(int handle, string userId);
        /// <summary>
        /// Audio subscription is per userId, whereas video and screen subscription take a deviceId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_subscribe(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_unsubscribe(int handle, string userId);
        /// <summary>
        /// The published and subscribed counts come back as uint; the index-based getters below
        /// write one TUserId per call into the caller's struct.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_audio_getPubAudioUsersCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_audio_getSubAudioUsersCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_getPubAudioUserByIndex(int handle, uint index, ref TUserId id);
        /// <summary>
        /// The entry point name is spelled getSubdAudioUserByIndex and must match the native export
        /// exactly.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_getSubdAudioUserByIndex(int handle, uint index, ref TUserId id);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_audio_isAudioPublished(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_audio_isAudioSubscribed(int handle, string userId);
        /// <summary>
        /// Monitoring is switched on and off by two calls and queried with the bool-returning
        /// avd_audio_ismonitorAudioLevel.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_monitorAudioLevel(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audio_unmonitorAudioLevel(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_audio_ismonitorAudioLevel(int handle);

        ///////////////////////////// audiodevice
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_init(int audioHandle, ref AVDAudioDevice_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_uninit(int handle);
        /// <summary>
        /// Device listing goes count first, then one CDevice per index filled in place; speakers
        /// follow the same pattern.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_audiodevice_getMicrophoneCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_getMicrophone(int handle, uint index, ref CDevice device);
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_audiodevice_getSpeakerCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_getSpeaker(int handle, uint index, ref CDevice device);
        /// <summary>
        /// The getters fill a CDevice struct, while the setters select a device by its id string
        /// only.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_getRecordingMicrophone(int handle, ref CDevice device);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_setRecordingMicrophone(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_getPlayoutSpeaker(int handle, ref CDevice device);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_setPlayoutSpeaker(int handle, string deviceId);
        /// <summary>
        /// Volume getters return the value directly as uint, and the setters take a uint as well.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_audiodevice_getRecordingVolume(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_setRecordingVolume(int handle, uint volume);
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_audiodevice_getPlayoutVolume(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_setPlayoutVolume(int handle, uint volume);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_recordPlayStart(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_recordPlayStop(int handle);
        /// <summary>
        /// loop is a C# bool parameter and crosses as a 4-byte BOOL, like the other bool parameters
        /// here.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_playVoice(int handle, string file, bool loop);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_audiodevice_stopVoice(int handle);

        ///////////////////////////// audioexport
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_Audioexport_init(int roomHandle, ref Audioexport_Callback cb, ref int handle);
        /// <summary>
        /// freq and channels are plain ints passed through with the userId string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_Audioexport_selectUser4Export(int handle, string userId, int freq, int channels);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_Audioexport_stopExport(int handle);

        ///////////////////////////// chat
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_chat_init(int roomHandle, ref AVDChat_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_chat_uninit(int handle);
        /// <summary>
        /// message is a byte array with an explicit byte count, so text must be encoded first and
        /// len must not exceed message.Length.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_chat_sendPublicMessage(int handle, byte[] message, uint len);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_chat_sendPrivateMessage(int handle, byte[] message, uint len, string toId);
        /// <summary>
        /// msgs is a raw IntPtr, so nothing is marshalled for it: the caller owns the unmanaged
        /// memory behind it, keeps it valid for the call and reads any entries itself, for example
        /// with Marshal.PtrToStructure; count travels by reference beside it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_chat_getPublicHistoryMessage(int handle, bool latest, uint beginIndex, ref uint count, IntPtr msgs);
        /// <summary>
        /// Same raw-pointer history pattern as the public variant, limited to one userId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_chat_getPrivateHistoryMessage(int handle, string userId, bool latest, uint beginIndex, ref uint count, IntPtr msgs);

        ///////////////////////////// video
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_init(int roomHandle, ref AVDVideo_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_uninit(int handle);
        /// <summary>
        /// render is the int handle written by avd_render_create, here and in the attach and detach
        /// calls below.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_previewLocalCamera(int handle, int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_previewLocalCameraWithDeviceId(int handle, string deviceId, int render);
        /// <summary>
        /// CCamera goes by reference, and videoCapturerHandle is the handle written by
        /// avd_fakeVideoCapturer_create, so the capturer must be created before this call.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_previewLocalCameraWithFakeCapturer(int handle, ref CCamera fakeDevice, int videoCapturerHandle, int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_unpreviewLocalCamera(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_unpreviewLocalCameraWithDeviceId(int handle, string deviceId);
        /// <summary>
        /// The publish calls come in three forms: default camera, a CCamera by reference, or a fake
        /// capturer handle.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_publishLocalCamera(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_publishLocalCameraWithDevice(int handle, ref CCamera camera);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_publishLocalCameraWithFakeCapturer(int handle, ref CCamera fakeDevice, int videoCapturerHandle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_unpublishLocalCamera(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_unpublishLocalCameraWithDeviceId(int handle, string deviceId);
        /// <summary>
        /// Subscription is per deviceId, so each remote camera is subscribed separately.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_subscribe(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_unsubscribe(int handle, string deviceId);
        /// <summary>
        /// The min and max bitrates are signed ints for one deviceId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_setVideoBitrate(int handle, string deviceId, int minBitrateBps, int maxBitrateBps);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_changeSubscribedVideoQuality(int handle, string deviceId, int quality);
        /// <summary>
        /// Published and subscribed cameras are listed count first, then one CCamera per index
        /// filled in place.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_video_getPublishedCameraCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_getPublishedCamera(int handle, uint index, ref CCamera camera);
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_video_getSubscribedCameraCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_getSubscribedCamera(int handle, uint index, ref CCamera camera);
        /// <summary>
        /// Switching names the current device in fromId and the new one in toId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_switchLocalCamera(int handle, string fromId, string toId);
        /// <summary>
        /// The remote publish passes a CCamera by reference, while the remote unpublish needs only
        /// the deviceId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_remotecmdPublishCamera(int handle, ref CCamera camera);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_remotecmdUnpublishCamera(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_switch_mirror(int handle);
        /// <summary>
        /// A render is attached by deviceId and detached either by render handle or by deviceId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_attachRender(int handle, string deviceId, int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_detachRender(int handle, int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_video_detachRenderWithDeviceId(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_video_isCameraPublished(int handle, string deviceId);

        ///////////////////////////// videodevice
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_init(int videoHandle, ref AVDVideoDevice_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_uninit(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_videodevice_getLocalCameraCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_getLocalCamera(int handle, uint index, ref CCamera camera);
        /// <summary>
        /// The count getter gives a number to size the caps buffer with; caps is a raw pointer to
        /// caller-owned memory, and count goes by reference.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_videodevice_getCameraCapabilitiesCount(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_getCameraCapabilities(int handle, string deviceId, ref uint count, IntPtr caps);
        /// <summary>
        /// Remote cameras follow the same count, then raw-pointer pattern, scoped to one userId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_videodevice_getRemoteCameraCount(int handle, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_getRemoteCameras(int handle, string userId, ref uint count, IntPtr cams);
        /// <summary>
        /// CameraCapability goes by reference for the device named by deviceId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_setCaptureCapability(int handle, string deviceId, ref CameraCapability capability);
        /// <summary>
        /// The default camera is read into a CCamera struct and set by its id string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_getDefaultCamera(int handle, ref CCamera camera);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_videodevice_setDefaultCamera(int handle, string deviceId);

        ///////////////////////////// fake capturer
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_fakeVideoCapturer_create(ref int videoCapturerHandle, uint fourFormat, int isScreen, ref AVDFakeVideo_Callback cb);
        /// <summary>
        /// The entry point name is spelled destory and must match the native export exactly.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_fakeVideoCapturer_destory(int videoCapturerHandle);
        /// <summary>
        /// Pushes one raw frame; len is the byte count of data as an int, unlike the uint lengths
        /// elsewhere, and mirror is a bool parameter that crosses as a 4-byte BOOL.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_fakeVideoCapturer_inputCapturedFrame(int videoCapturerHandle, ulong timestamp_ns, uint format, int w, int h, byte[] data, int len, int rotation, bool mirror);
        /// <summary>
        /// Pushes one encoded sample, with sample_size giving how many bytes of sample to read.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_fakeVideoCapturer_inputEncodedFrame(int videoCapturerHandle, ulong timestamp_ns, int w, int h, byte[] sample, int sample_size);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_fakeVideoisRunning(int videoCapturerHandle);

        ///////////////////////////// render
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_render_create(ref int render, IntPtr window, bool isFullscreen, bool isgdi);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_render_destory(int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_render_updateSize(int render);
        /// <summary>
        /// sctype and the capture quality below are plain ints passed as given.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_render_setScalingType(int render, int sctype);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_render_enableCapture(int render, bool enable);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_render_captureImage(int render, string fileName, int quality);

        ///////////////////////////// screen
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_init(int roomHandle, ref AVDScreen_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_uninit(int handle);
        /// <summary>
        /// CScreenWindow goes by reference to pick the window to publish.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_publishScreen(int handle, ref CScreenWindow win);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_unpublishScreen(int handle);
        /// <summary>
        /// The entry point name is spelled swithToScreen and must match the native export exactly;
        /// the target is given by winId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_swithToScreen(int handle, string winId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_subscribe(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_unsubscribe(int handle, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_getPublishedScreenCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_getPublishedScreen(int handle, uint index, ref CScreenWindow win);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_getSubscribedScreenCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_getSubscribedScreen(int handle, uint index, ref CScreenWindow win);
        /// <summary>
        /// Screen renders are attached and detached the same way as video renders, with render
        /// handles from avd_render_create.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_attachRender(int handle, string deviceId, int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_detachRender(int handle, int render);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_detachRenderWithDeviceId(int handle, string deviceId);
        /// <summary>
        /// Shareable windows are listed count first, then one CScreenWindow per index filled in
        /// place.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_screen_getScreenWindowCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screen_getScreenWindow(int handle, uint index, ref CScreenWindow win);
        /// <summary>
        /// Takes no handle, so windows can be listed without any room; size goes by reference
        /// beside the raw wins pointer, whose memory the caller owns.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_getScreenWindows(ref int size, IntPtr wins);

        ///////////////////////////// screenrecorder
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_create(ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_destroy(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_setRecorderFile(int handle, string filename);
        /// <summary>
        /// Frame rate, bitrate and resolution are all unsigned ints.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_setVideoFps(int handle, uint fps);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_setVideoBitRate(int handle, uint bitRate);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_setVideoResolution(int handle, uint width, uint height);
        /// <summary>
        /// RecordAudioType crosses as its underlying integer.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_setRecordedAudio(int handle, RecordAudioType recordedAudio);
        /// <summary>
        /// CScreenWindow goes by reference to pick the screen or window to record.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_setRecordedScreen(int handle, ref CScreenWindow win);
        /// <summary>
        /// Start, stop, pause and restore each take only the recorder handle;
        /// avd_screenrecorder_isStarted reports the state as a bool.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_startScreenRecord(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_stopScreenRecord(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_pauseScreenRecord(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_screenrecorder_restoreScreenRecord(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern bool avd_screenrecorder_isStarted(int handle);

        ///////////////////////////// localrecord
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_init(int roomHandle, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_uninit(int handle);
        /// <summary>
        /// The recorder is named by recorderId and writes to filePath; len goes by reference and
        /// the two flags are bool parameters.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_createRecorder(int handle, string filePath, string recorderId, ref int len, bool continueDecode, bool useDefault);
        /// <summary>
        /// Same as avd_localrecord_createRecorder but hands data to the by-reference callback
        /// struct instead of a file path.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_createRecorderWithStreamOut(int handle, ref AVDmlocalrecord_Callback cb, string recorderId, ref int len, bool continueDecode);
        /// <summary>
        /// Sources are added per recorderId: one video deviceId, one audio userId, all audio, or
        /// all audio without the local user.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_selectVideo4Recorder(int handle, string recorderId, string deviceId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_selectAudio4Recorder(int handle, string recorderId, string userId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_selectAllAudio4Recorder(int handle, string recorderId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_selectAllAudioWithoutMe4Recorder(int handle, string recorderId);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_stopRecorder(int handle, string recorderId);
        /// <summary>
        /// Stops every recorder on the handle, where avd_localrecord_stopRecorder stops one by
        /// recorderId.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_localrecord_stopRecorderAll(int handle);

        ///////////////////////////// whiteboard
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_whitebord_init(int roomHandle, ref MWhiteBoard_Callback cb, ref int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_whitebord_uninit(int handle);
        /// <summary>
        /// TWhiteboard goes by reference so the native side can read and write the caller's struct.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_createBoard(int handle, ref TWhiteboard board);
        /// <summary>
        /// Share, remove and close all identify the board by its id string.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_shareBoard(int handle, string id);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_removeBoard(int handle, string id);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_closeBoard(int handle, string id);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_updateBoard(int handle, string id, TWhiteboard board);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_setBackground(int handle, string id, string filepathname);
        /// <summary>
        /// EntryPoint lets this overload keep the C# name avd_setBackground while binding to the
        /// native avd_setBackgroundColor export; r, g, b and a are passed as C# char values.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC, EntryPoint = "avd_setBackgroundColor")] public static extern int avd_setBackground(int handle, string id, char r, char g, char b, char a);
        /// <summary>
        /// Width and height are set separately as signed ints.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_setWidth(int handle, string id, int width);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_setHeight(int handle, string id, int height);
        /// <summary>
        /// winid is an unsigned int identifying the target window for the board.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_attachBoard(int handle, string id, uint winid);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_detachBoard(int handle, string id);
        /// <summary>
        /// Boards and shared boards are listed count first, then one TWhiteboard per index filled
        /// in place.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_getWhiteBoardCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_getWhiteBoard(int handle, uint index, ref TWhiteboard board);
        [DllImport(DLL, CallingConvention = CC)] public static extern uint avd_getSharedWhiteCount(int handle);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_getSharedWhiteBoard(int handle, uint index, ref TWhiteboard board);
        [DllImport(DLL, CallingConvention = CC)] public static extern int avd_redrawall(int handle);
    }
}
