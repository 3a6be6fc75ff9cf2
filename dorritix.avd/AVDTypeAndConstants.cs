/*
 * Declares the value types shared with the native AVD layer: numbered enums for device,
 * connection, room, record and option states, and structs that mirror native records field for
 * field. Structs carrying MarshalAs attributes hold fixed-size inline buffers so each crosses the
 * interop boundary as one block. Several have plain managed twins (CAudioInfo and AudioInfo,
 * CDevice and Device, Message and cMessage) that use strings and lists instead. C# structs default
 * to sequential layout, so field order and every SizeConst fix the marshaled size and offsets.
 * RoomMode, FunctionType and Status are bit masks rather than plain sequences.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorritix.avd
{

    

    ///////////////////////////////////////////////////////////////////////
    //      DLL 中的共享类型
    ///////////////////////////////////////////////////////////////////////

    //用户状态
    public enum DeviceStatus
    {
        /// <summary>
        /// Values run 0 to 3 in declaration order; ds_none is also default(DeviceStatus), so a
        /// zero-filled struct reads as ds_none.
        /// </summary>
        ds_none = 0,
        ds_ready,
        ds_published,
        ds_muted
    }

    //连接状态
    public enum ConnectionStatus
    {
        /// <summary>
        /// cs_ready is 0, so a freshly zeroed or default value reads as ready rather than
        /// connecting.
        /// </summary>
        cs_ready = 0,
        cs_connecting,
        cs_connected,
        cs_connectFailed

    }


    //房间模式枚举
    public enum RoomMode : uint
    {
        /// <summary>
        /// clear_set equals bit 0, the only bit in which the two members of each pair below differ,
        /// e.g. rm_mcu 0x80000000 versus rm_p2p 0x80000001.
        /// </summary>
        clear_set = 0x00000001,                     //清除配置mask(暂时未使用)

        /// <summary>
        /// Each pair has its own high bit: 0x80000000 for mcu/p2p, 0x40000000 for free/host,
        /// 0x20000000 for temporary/persistent.
        /// </summary>
        rm_mcu = 0x80000000,                      //MCU房间（临时+持久）
        rm_p2p = 0x80000001,                      //P2P房间（临时）

        rm_free = 0x40000000,                     //自由房间模式(房间入口不需要输入主持人密码)
        rm_host = 0x40000001,                     //主持人房间（房间入口可以配置主持人密码，并输入主持人密码进入房间）

        rm_temperary = 0x20000000,                //临时模式：没有用户及房间进退校验
        rm_persisist = 0x20000001                 //持久模式（该模式下房间可以设置进退校验用户）

    }

    ////          视频质量枚举
    public enum VideoQuality
    {
        /// <summary>
        /// The values are the distinct bits 1, 2 and 4 rather than a 0-based sequence, so they can
        /// be tested or combined as a mask.
        /// </summary>
        quality_low = 1,
        quality_normal = 2,
        quality_high = 4
    };

    public enum FunctionType
    {
        ft_none = 0,
        /// <summary>
        /// Each single capability is its own bit; ft_none sets none, and the later members are
        /// unions of these bits.
        /// </summary>
        ft_roommanager = 0x00000001,
        ft_datachannel = 0x00000002,
        ft_chat = 0x00000004,
        ft_audio = 0x00000008,
        ft_video = 0x00000010,
        ft_video_hd = 0x00000020,
        ft_screen = 0x00000040,
        ft_annotation = 0x00000080,
        ft_p2p = 0x00000400,
        ft_record_audio = 0x00010000,
        ft_record_video = 0x00020000,
        ft_livebroadcast = 0x00040000,
        ft_platform_android = 0x00100000,
        ft_platform_ios = 0x00200000,
        ft_platform_win = 0x00400000,
        ft_platform_mac = 0x00800000,
        ft_platform_linux = 0x01000000,
        ft_platform_web = 0x02000000,
        /// <summary>
        /// ft_platform_all is the OR of the six platform bits 0x00100000 through 0x02000000:
        /// 0x001+0x002+0x004+0x008+0x010+0x020 in the top digits gives 0x03F00000.
        /// </summary>
        ft_platform_all = 0x03F00000,
        /// <summary>
        /// ft_basic 0x1E is datachannel 0x02 | chat 0x04 | audio 0x08 | video 0x10; it leaves out
        /// roommanager.
        /// </summary>
        ft_basic = 0x0000001E,
        /// <summary>
        /// ft_standard 0x0003045E adds screen 0x40, p2p 0x400 and both record bits 0x00030000 to
        /// ft_basic (0x1E+0x40+0x400+0x30000), still without roommanager, hd video, annotation or
        /// livebroadcast.
        /// </summary>
        ft_standard = 0x0003045E,
        /// <summary>
        /// ft_all 0x03F707FF sets every low bit from 0x001 through 0x400, including 0x100 and
        /// 0x200, which have no named member, plus the record and livebroadcast bits 0x00070000 and
        /// ft_platform_all.
        /// </summary>
        ft_all = 0x03F707FF
    }


    public enum ProxyType
    {
        /// <summary>
        /// Starts at 1, so a zero-initialized ProxyType matches no named member.
        /// </summary>
        PROXY_HTTPS = 0x00000001,
        PROXY_SOCKS5 = 0x00000002
    }


    public enum MediaFileType
    {
        mt_mp4 = 0,
        mt_webm
    }


    public enum EngineOption
    {
        /// <summary>
        /// Members before eo_livecast_appmanageroom take implicit values counted from 0 (this one
        /// is 0, eo_camera_capability_default is 1), so inserting or reordering one shifts the
        /// number of every later member in that block.
        /// </summary>
        eo_camera_mode_frontback,               //前后置摄像头切换模式 ：（int）0 UI切换\1 独立切换


        /**
          以下二者均为建议缺省配置，非硬性限制，
          视频质量由设置约束，可以设置成高质量，但是回落到外部配置的限制

          参考值见窗口EngineOptionRefer
         */


        eo_camera_capability_default,           //相机采集配置 strWidth:unit32 | strHeight:uint32 | maxFPS:uint32  byte size= 4 + 4 + 4



        /// <summary>
        /// Its layout comment lists five 4-byte fields, 20 bytes, while
        /// eo_camera_capability_default lists three, 12 bytes, the same shape as CameraCapability.
        /// </summary>
        eo_video_quality_publish_default,                //autovideo质量缺省推送配置 strWidth:unit32 | strHeight:uint32 | maxFPS:uint32 | maxkbps:int | minkbps:int

        eo_video_ration_default,                //Window桌面采集 strWidth:uint32 | strHeight:uint32 bridge's dimension strWidth/strHeight is ration;



        eo_video_quality_subscribe_default,              //autovideo质量缺省拉取配置 strWidth:unit32 | strHeight:uint32 | maxFPS:uint32 | maxkbps:int | minkbps:int


        eo_video_publish_svc_default,           //print frame param on each encoded frame-if single frame size > MAX_NALU_LEN  enable svc

        eo_video_codec_priority,                //视频解码优先顺序 （和WebRTC引擎实现相关）

        eo_audio_codec_priority,                //音频解码优先项 （和WebRTC引擎实现相关）


        eo_demo_urlbase_liverecord,             //被Application设置为 应用研发 使用的VC、面试和第三方al等界面产品化的web平台地址
        eo_data_channel_tcp_priority,           //Signal channel 转换 https 端口 443


        eo_network_proxy,

        eo_video_resolution_16balign,           //传输优化

        eo_video_swapwh_by_rotation,            //视频采集、渲染、编码等接口性能优化


        eo_video_codec_hw_priority,             // web平台使用 平台不同、厂家不同、SDK版本不同---则性能表现不同


        eo_audio_aec_LowLatencyModeDelayEstimate,   //音频优化相关
        eo_audio_aec_HighLatencyModeDelayEstimate,
        eo_audio_agc_PlayoutGainMultipleValue,
        eo_audio_agc_RecordGainMultipleValue,
        eo_audio_aec_AudioDelayOffset,
        eo_audio_aec_Enable,
        eo_audio_aec_DAEcho_Enable,
        eo_audio_noiseSuppression_Enable,
        eo_audio_autoGainControl_Enable,
        eo_audio_highpassFilter_Enable,

        eo_mcu_cluster_route_params,            //RoomParts  conifig by openapi params

        eo_media_connproxy_ip,
        eo_media_connproxy_port,


        eo_video_codec_hw_encode,               //enable hardware encode: 1; disable ：0
        eo_video_codec_hw_decode,               //enable hardware decode: 1; disable ：0
        eo_video_renderusecapture,

        eo_audio_noiseSuppression_Level,
        eo_dump_audio_pcm_record,

        eo_video_resolution_lowNosupported,
        eo_video_localrender_lowfps,            //本地渲染限制最低帧率


        eo_video_h264_sw_qp_min,                //      webrtc 默认优化开关
        eo_video_h264_sw_qp_max,                // webrtc 默认优化开关
        eo_video_h264_sw_svc_Enable,


        eo_video_use_decode,
        eo_audio_use_decode,

        /// <summary>
        /// The explicit values keep these three at 1000 to 1002 whatever is added to the implicit
        /// block above, as long as that block stays below 1000.
        /// </summary>
        eo_livecast_appmanageroom = 1000,       /** inner */
        eo_test_rtc_string_1 = 1001,            //直播平台
        eo_test_rtc_int_1 = 1002               //直播平台
    }

    public enum RoomOption
    {
        /// <summary>
        /// Implicit values run from 0 here to 13 at ro_screen_share_audio; ro_video_mixer_published
        /// is fixed at 1000 apart from them.
        /// </summary>
        ro_video_drop_data,
        ro_audio_drop_data,
        ro_media_use_dtls,
        ro_room_reconnect_times,
        ro_room_connect_timeout,
        ro_audio_auto_subscribe,

        ro_audio_option_codec,                  //通道码率设置
        ro_audio_mixerdata_callback_buffered,

        ro_video_default_camera,            // set camera for AVD default used  
        ro_room_auto_rejoin,                //host disconnect reconnect
        ro_room_rejoin_times,

        ro_room_options_apply,              //应用配置 《EngineOPtion》;  0为APPLY_OPTION_INNER

        ro_screen_share_fps,                // set screenshare maxfps(5/10/15/20/25/30) default 15
        ro_screen_share_audio,


        ro_video_mixer_published = 1000     //公共集团合流发布流    inner
    }

    public enum RecordAudioType
    {
        ra_none = 0,
        ra_user_single,
        ra_user_all
    }

    public enum RecordStatus
    {
        rs_created = 0,
        rs_recording,
        rs_availble,
        rs_removed,
        rs_exception
    }

    public enum RecordVideoType
    {
        rv_none = 0,
        rv_main,
        rv_ass1,
        rv_ass2
    }

    public enum RoomStatus
    {
        rs_scheduled = 0,
        rs_opening,
        rs_locked,
        rs_closed
    }

    /// <summary>
    /// No member is 0, so default(AVDScalingType) is not a named value; the first named value is
    /// Scale_Fill at 1.
    /// </summary>
    public enum AVDScalingType
    {
        /** visual no cut and dimension updated (default scaling type) */
        Scale_Fill = 1,
        /** 填满remoteView: */
        Scale_Aspect_Fit = 2,
        /** 填充整个 remoteView(可缩小视频裁剪) */
        Scale_Aspect_Full = 3
    }

    // 音频电平结构
    public struct CAudioInfo
    {
        public Int32 input_level;
        public Int32 output_level;
        public Int32 count;
        /// <summary>
        /// userids is one flat char buffer of Utils.Max_UserId * MAX_DEF.MAX_AUDIO_SPEAKER
        /// elements, i.e. MAX_AUDIO_SPEAKER slots of Max_UserId chars, one slot for each entry of
        /// levels.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_UserId * MAX_DEF.MAX_AUDIO_SPEAKER)]
        public char[] userids;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DEF.MAX_AUDIO_SPEAKER)]
        public Int32[] levels;
    }
    /// <summary>
    /// Managed counterpart of CAudioInfo; its lists carry no MarshalAs size, so this struct has no
    /// fixed interop layout.
    /// </summary>
    public struct AudioInfo
    {
        public Int32 input_level;
        public Int32 output_level;
        public Int32 count;
        public List<String> userids;
        public List<Int32> levels;
    }
    public struct Device
    {
        public string id;
        public string name;
        public DeviceStatus status;

    }
    public struct CDevice
    {
        /// <summary>
        /// ByValTStr embeds a fixed buffer of SizeConst characters inline, one of them used by the
        /// terminating null, so at most SizeConst - 1 characters fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_DeviceId)]
        public string id;
        /// <summary>
        /// The name is a raw byte buffer rather than a ByValTStr string, so it reaches managed code
        /// undecoded; MWhiteBoard decodes its own such buffers with Utils.GetUtf8String.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_DeviceName)]
        public byte[] name;
        public DeviceStatus status;
    }



    public struct CVideoDevice
    {
        /// <summary>
        /// CDevice is nested inline as the first field, so the whole CDevice block comes before
        /// level in the marshaled layout.
        /// </summary>
        public CDevice device;
        // 采集等级值(默认:1-480p)
        public uint level;
        // 设备描述名称，
        //      Windows:camera-FullDeviceName-FullFuriendlyName
        //      Android:"front:" or "back:" + cameraId
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_DeviceDescription)]
        public byte[] description;
        //采集能力,音视频通用定义位置
        public uint deviceQualities;
        //期望默认推送能力, 音视频通用定义位置
        public uint publishedQualities;
    }
    // 获取共享屏幕信息
    public struct CScreenWindow
    {
        /// <summary>
        /// Nests the complete CVideoDevice, including its inner CDevice, ahead of the screen type.
        /// </summary>
        public CVideoDevice videodevice;
        public ScreenType type;
    }



    public enum CameraType
    {
        unknown_c = 0,      /** Unknown camera face. */
        front_c,            /** Front-facing camera face. */
        back_c              /** Back-facing camera face. */
    }

    public struct CameraCapability
    {
        /// <summary>
        /// Three uint fields, 4 + 4 + 4 = 12 bytes, the same size the eo_camera_capability_default
        /// comment gives.
        /// </summary>
        public uint width;
        public uint height;
        public uint maxFPS;
    }

    public enum ScreenType
    {
        st_unknown = 0,
        st_desktop = 1,     /** vkDesktop*/
        st_application = 2     /** HWND */
    }

    // 原始数据结构
    public enum Status : uint
    {
        /// <summary>
        /// The flags use the top bits; microphone_has | camera_has | camera_on is 0x80000000 |
        /// 0x20000000 | 0x10000000 = 0xB0000000, and status_all sets all 32 bits.
        /// </summary>
        microphone_has = 0x80000000,    // 麦克风可用
        microphone_on = 0x40000000,     // 麦克风使用
        camera_has = 0x20000000,        // 摄像头可用
        camera_on = 0x10000000,         // 摄像头使用
        screen_on = 0x02000000,         // 屏幕共享使用
        status_all = 0xFFFFFFFF
    }
    public struct User
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string userId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_UserName)]
        public byte[] userName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserData)]
        public string userData;
        //自定义数据
        public UserStatus status;
    }

    public struct TUserId
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string userId;
    }


    /////////////////////////////////// 房间结构及状态常量
    public struct RoomInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_RoomId)]
        public string roomId;			//房间ID
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_RoomName)]
        public byte[] roomName;			//房间名称
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_RoomId)]
        public string appRoomId;		//应用房间ID
        /// <summary>
        /// roomTopic is sized with the literal 256; every other buffer in this struct takes its
        /// size from a Utils constant.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] roomTopic;		//主题

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string ownerId;			//创建人ID
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string hostId;			//主持人ID

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Password)]
        public string hostPassword;     //主持人密码
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Password)]
        public string confPassword;		//会议密码

        public uint startTime;			//预计开始时间
        public uint duration;			//会议时长(s)
        public uint bandwidth;			//带宽
        public uint maxAttendee;		//会议最大人数
        public uint maxAudio;			//最大音频人数
        public uint maxVideo;			//最大视频人数
        /// <summary>
        /// Declared as a raw uint, not RoomMode, so it accepts any bits, including values built by
        /// combining RoomMode members.
        /// </summary>
        public uint roomMode;			//会议模式
        public RoomStatus status;		//状态
    }

    public struct RoomStats
    {
        /// <summary>
        /// NetworkStats is nested inline first, so the bandwidth and address fields follow the
        /// whole counter block.
        /// </summary>
        public NetworkStats netstats;
        public Int32 available_receive_bandwidth;
        public Int32 available_send_bandwidth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Address)]
        public string local_address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_Address)]
        public string remote_address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_StringEnum)]
        public string transport_type;
    }

    public struct NetworkStats
    {
        public Int32 bps_received;
        public Int32 bps_sent;
        public Int32 lostpercent;
        public Int32 lostpercent_received;
        public Int32 lostpercent_sent;
        /// <summary>
        /// The 8-byte counters follow the five 4-byte rates and percentages, so widening or
        /// reordering any of them moves every later offset.
        /// </summary>
        public Int64 bytes_received;
        public Int64 bytes_sent;
        public Int64 packets_lost;
        public Int64 packets_lost_received;
        public Int64 packets_lost_sent;
        public Int64 packets_received;
        public Int64 packets_sent;
    }
    // 媒体信息  -- 视频为示例参考视频属性
    public struct MediaStats
    {
        /// <summary>
        /// Although private, this field still occupies the first slot of the marshaled layout,
        /// ahead of media_type.
        /// </summary>
        private NetworkStats netstats;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_StringEnum)]
        public string media_type;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_StringEnum)]
        public string codec_name;
        public Int32 audio_input_level;
        public Int32 audio_output_level;
        public Int32 frame_width;
        public Int32 frame_height;
        public Int32 frame_rate;
    }

    //      聊天消息
    public struct Message
    {
        public uint timestamp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Utils.Max_UserId)]
        public string fromId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_UserName)]
        public byte[] fromName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Utils.Max_Message)]
        public byte[] message;
    }
    /// <summary>
    /// Managed counterpart of Message with ordinary strings and no MarshalAs sizes, so it has no
    /// fixed native layout.
    /// </summary>
    public struct cMessage
    {
        public uint timestamp;
        public string fromId;
        public string fromName;
        public string message;
    }
}
