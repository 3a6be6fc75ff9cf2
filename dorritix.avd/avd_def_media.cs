/*
 * Defines the media and recording data types and helpers shared across the SDK. RecordInfo mixes
 * fixed-length inline strings and byte arrays for marshalling, with helpers to fill, test and
 * reset it. UserStatus is a bit set tested and changed by flag masks. The camera, screen and
 * device structs have Init methods that reset nested device fields. VideoFormat packs four
 * characters into a FOURCC code.
 */
using System;

namespace dorritix.avd
{
 /// <summary>
 /// ByValTStr and ByValArray fields are laid out inline with fixed SizeConst lengths, so the native
 /// struct size does not depend on the string values.
 /// </summary>
 public struct RecordInfo
    {
        /** 录制ID*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
        public System.String id;
        /** 录制名称*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] name;
        /** 录制说明*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] description;
        /** 标签*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] tags;
        /** 录制用户ID*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = MAX_DEF.Max_UserId)]
        public System.String userId;
        /** 录制文件类型*/
        public MediaFileType fileType;
        /** 录制音频类型*/
        public RecordAudioType audioType;
        /** 录制视频类型*/
        public RecordVideoType videoType;
        /** 录制文件地址。录制结束后地址为空*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = Utils.Max_UrlLen)]
        public System.String url;
        /** 录像文件大小。录制结束后地址为空。录制结束后大小为0*/
        public Int64 size;
        /** 录制开始时间。录制结束后地址为空*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = Utils.Max_TimeLen)]
        public System.String createTime;
        /** 录制时长，单位毫秒*/
        public Int64 duration;
        /** 录制状态*/
        public RecordStatus status;
        /** 房间ID*/
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = Utils.Max_RoomId)]
        public System.String roomId;

        /// <summary>
        /// Sets only the room and user ids and picks single-user audio and main video; every other
        /// field keeps its value.
        /// </summary>
        public void initUserInfo(string aroomId, string auserId)
        {
            roomId = aroomId;
            userId = auserId;
            audioType = RecordAudioType.ra_user_single;
            videoType = RecordVideoType.rv_main;
        }

        /// <summary>
        /// A record counts as valid when its id is neither null nor empty; clear() makes it
        /// invalid.
        /// </summary>
        public bool isValid()
        {
            return id != null && id!=string.Empty;
        }

        /// <summary>
        /// fileType and status are not reset here; the byte arrays become null rather than
        /// zero-filled.
        /// </summary>
        public void clear()
        {
            id = string.Empty;
            userId = string.Empty;
            url = string.Empty;
            createTime = string.Empty;
            roomId = string.Empty;
            name = null;
            description = null;
            tags = null;
            audioType= RecordAudioType.ra_none;
            videoType = RecordVideoType.rv_none;
            size = 0;
            duration = 0;
        }
 }

    public class MAX_DEF
    {
        /** 可同时发送的最大音频数量*/
        public const int MAX_AUDIO_SPEAKER = 16;
        /** 用户最大ID长度*/
        public const int Max_UserId = 40;
    }

    /// <summary>
    /// Each accessor masks one Status flag. For example, after setStatus(Status.camera_on) on a
    /// zero status, isCameraOn() is true and all the other tests stay false.
    /// </summary>
    public struct UserStatus
    {
        public uint status;

        public bool hasMicrophone(){ return (0!= (status& (uint)Status.microphone_has));}
        public bool hasCamera(){ return (0!= (status& (uint)Status.camera_has));}
        public bool isMicrophoneOn(){ return (0!= (status& (uint)Status.microphone_on));}
        public bool isCameraOn(){ return (0!= (status& (uint)Status.camera_on));}
        public bool isScreenOn(){ return (0!= (status& (uint)Status.screen_on));}

        /// <summary>
        /// OR adds the flag's bits and leaves the other bits as they were; setting a flag twice
        /// changes nothing.
        /// </summary>
        public void setStatus(Status flag)
        {
            status |= (uint)flag;
        }
        /// <summary>
        /// ANDing with the complement clears only the given flag's bits.
        /// </summary>
        public void clearStatus(Status flag)
        {
            status &= ~(uint)flag;
        }
    }

    public struct CCamera
    {
        public CVideoDevice videodevice;
        public CameraType type;

        /// <summary>
        /// Fills the first nsize bytes with vl. nsize must not exceed buff.Length and buff must not
        /// be null, or indexing throws.
        /// </summary>
        public static void ReSet(byte[] buff, UInt32 nsize, byte vl)
        {
            for (UInt32 i = 0; i < nsize; ++i)
                buff[i] = vl;
        }

        public void Init()
        {
            type = CameraType.unknown_c;
            videodevice.level = 0;
            videodevice.deviceQualities = 0;
            videodevice.publishedQualities = 0;
            videodevice.device.status = DeviceStatus.ds_none;
            //Device
            videodevice.device.id = "";
            // Both arrays are overwritten with zeros across Utils.Max_DeviceName and
            // Utils.Max_DeviceDescription bytes, so they must already be at least that long.
            ReSet(videodevice.device.name, Utils.Max_DeviceName, 0);
            ReSet(videodevice.description, Utils.Max_DeviceDescription, 0);
        }
    }

    public struct VideoDevice
    {
        public Device device;
        public UInt32 level;
        public string description;
        public UInt32 deviceQualities;
        public UInt32 publishedQualities;

        /// <summary>
        /// Sets the device's strings to empty and its counters to zero; ScreenWindow.Init and
        /// Camera.Init both call this.
        /// </summary>
        public void Init()
        {
            device.id = "";
            device.name = "";
            device.status = DeviceStatus.ds_none;

            level = 0;
            description = "";
            deviceQualities = 0;
            publishedQualities = 0;
        }
    }

    public struct ScreenWindow
    {
        public VideoDevice videodevice;
        public ScreenType type;

        public void Init()
        {
            videodevice.Init();
            type = ScreenType.st_unknown;
        }
    }

    public struct Camera
    {
        /** 视频设备*/
        public VideoDevice videodevice;
        /** CameraType*/
        public CameraType type;

        public void Init()
        {
            videodevice.Init();
            type = CameraType.unknown_c;
        }
    }

    public static class VideoFormat
    {
        /// <summary>
        /// Packs four characters into one UInt32 with the first in the lowest byte. For
        /// 'I','4','2','0' the codes 0x49, 0x34, 0x32 and 0x30 combine to 0x30323449.
        /// </summary>
        public static UInt32 FOURCC(char a, char b, char c, char d)
        {
            // Convert.ToUInt32 on a char gives its code point; only values below 256 keep each
            // character inside its own byte.
            UInt32 A = Convert.ToUInt32(a);
            UInt32 B = Convert.ToUInt32(b) << 8;
            UInt32 C = Convert.ToUInt32(c) << 16;
            UInt32 D = Convert.ToUInt32(d) << 24;
            return A | B | C | D;
        }

        /** 视频格式 I420, */
        public static UInt32 FOURCC_I420 = FOURCC('I', '4', '2', '0');
        /** 视频格式 YV12, */
        public static UInt32 FOURCC_YV12 = FOURCC('Y', 'V', '1', '2');
        /** 视频格式 NV21, */
        public static UInt32 FOURCC_NV21 = FOURCC('N', 'V', '2', '1');
        /** 视频格式 NV12, */
        public static UInt32 FOURCC_NV12 = FOURCC('N', 'V', '1', '2');
        /** 视频格式 YUY2, */
        public static UInt32 FOURCC_YUY2 = FOURCC('Y', 'U', 'Y', '2');
        /** 视频格式 UYVY, */
        public static UInt32 FOURCC_UYVY = FOURCC('U', 'Y', 'V', 'Y');
        /** 视频格式 MJPG, */
        public static UInt32 FOURCC_MJPG = FOURCC('M', 'J', 'P', 'G');
        /** 视频格式 ARGB, */
        public static UInt32 FOURCC_ARGB = FOURCC('A', 'R', 'G', 'B');
        /** 视频格式 24BG, */
        public static UInt32 FOURCC_24BG = FOURCC('2', '4', 'B', 'G');
        /** 视频格式 H264, */
        public static UInt32 FOURCC_H264 = FOURCC('H', '2', '6', '4');
        /** 视频格式 H265, */
        public static UInt32 FOURCC_H265 = FOURCC('H', '2', '6', '5');
    }
}
