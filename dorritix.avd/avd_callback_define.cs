/*
 * Declares the delegate signatures that native code calls back through for asynchronous results of
 * initialization, room scheduling and lookup, outgoing users and recording. Each is marked Cdecl,
 * which must match the native function pointer convention. Apart from the init and uninit results,
 * every callback reports a call id and an int result code first. Struct payloads arrive as ref
 * parameters marshaled into the layouts from AVDTypeAndConstants, while lists arrive as a raw
 * IntPtr plus an item count that the handler must read itself.
 */
namespace dorritix.avd
{

    /////////////////////////////////////////////////////////
    //////////              回调
    /////////////////////////////////////////////////////////
    //////// 回调响应加载
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onInitResult(int result);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onUninitResult(int result);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onScheduleRoomResult(uint callId, int result, string roomId);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onCancelRoomResult(uint callId, int result, string roomId);

    /// <summary>
    /// The RoomInfo arrives by ref, so its fixed buffers are marshaled using the SizeConst values
    /// on that struct.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onGetRoomResult(uint callId, int result, ref RoomInfo room);

    /// <summary>
    /// rooms is only a raw pointer with numOfRoom entries; nothing in this signature converts the
    /// entries into managed values.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onFindRoomsResult(uint callId, int result, System.IntPtr rooms, uint numOfRoom);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onCreateOutgoingUser(uint callId, int result, string roomId, string userid, string user_address);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onDestoryOutgoingUser(uint callId, int result, string roomId, string userid, string user_address);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onGetOutgoingUsers(uint callId, int result, string roomId, System.IntPtr users, uint numOfItem);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onGetUsersCountResult(uint callId, int result, uint usersCount, string roomId);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onCreateRecord(int callId, int result, ref RecordInfo info);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onCreateUserRecord(uint callId, int result, ref RecordInfo info);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onSelectMedia4Record(uint callId, int result, string recordId, string selectedVideo_deviceId);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onStopRecord(uint callId, int result, string recordId);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onDeleteRecord(uint callId, int result, string recordId);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onRecordInfo(uint callId, int result, ref RecordInfo info);

    /// <summary>
    /// Besides the raw items pointer and numOfItem, total and begin are passed as separate counts
    /// alongside the call id and result.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public delegate void onRecordInfos(uint callId, int result, uint total, uint begin, System.IntPtr items, uint numOfItem);
}
