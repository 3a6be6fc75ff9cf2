/*
 * Defines the engine's integer error codes in two disjoint ranges. Client-side codes run from 1001
 * to 1082, and server-side codes run from 401 to 807, so a code's origin can be told from its
 * range alone. Every value is a literal; neither base constant is added to anything at run time.
 */
namespace dorritix.avd
{
   public class ErrorCode
    {
		/// <summary>
		/// Client codes follow this base plus a small number, which the trailing comments give:
		/// 1001 is 1 and 1034 is 34. The numbers 10, 12 and 13 have no constant.
		/// </summary>
		public const int Err_Base = 1000;//————内部使用的常量
		public const int Err_Failure = 1001;	//1，失败
		public const int Err_Not_Initialized = 1002;	//2，没有初始化或已经释放
		public const int Err_Already_Initialized = 1003;	//3，已经初始化过或没有释放
		public const int Err_Not_Implemented = 1004;	//4，没有实现
		public const int Err_Null_Pointer = 1005;	//5，空指针
		public const int Err_UnExpected = 1006;	//6，未知错误
		public const int Err_Out_Of_Memory = 1007;	//7，内存分配失败
		public const int Err_Invalid_Arg = 1008;	//8，参数不正确
		public const int Err_Not_Available = 1009;	//9，配置信息不对
		public const int Err_Not_Found = 1011;	//11，没有找到
		public const int Err_TimeOut = 1014;	//14，超时
		public const int Err_Wrong_Status = 1015;	//15，状态不对
		public const int Err_Network_Failure = 1016;	//16，网路错误
		public const int Err_No_Token = 1017;	//17,没有token
		public const int Err_ImageConvert_Failed = 1018;	//18，图像格式转换失败
		public const int Err_Morebuff_Needed = 1019;	//19,需要更大的缓冲区
		public const int Err_DeviceOccupied = 1020;     //20,设备已被占用
		public const int Err_Operation_Completed = 1021;     //21,操作已完成

		/// <summary>
		/// Resumes after a gap, so 1022 to 1024 are not defined here.
		/// </summary>
		public const int Err_Function_Unauthorized = 1025;     //25,没有权限
		public const int Err_Cluster_Invalid = 1026;     //26,服务器集群通信问题
		/// <summary>
		/// Unlike its neighbours, this comment has no short number, but the value still follows the
		/// base-plus-offset pattern (27).
		/// </summary>
		public const int Err_McuConnection_Failure = 1027;     //被强制离开/mcu挂了
		public const int Err_Video_NotSupportResolution = 1028;     //视频分辨率不支持
		public const int Err_Room_Close = 1029;     //29,连接的房间被关闭
		public const int Err_Stream_Connection_TimeOut = 1030;     //30,视频/音频/数据/流连接超时
		public const int Err_Rest_GetMcu_Failure = 1031;     //31,http连接服务器失败
		public const int Err_Net_ChannelSignal_Failure = 1032;     //32,网络：信令通道失败
		public const int Err_Net_ChannelData_Failure = 1033;     //33,网络：数据通道失败
		public const int Err_Waiting_Data = 1034;     //34,当前房间中尚未载入指令集
		
		/// <summary>
		/// Importer codes sit apart at 1080 to 1082, which leaves 1035 to 1079 without a constant
		/// in this class.
		/// </summary>
		public const int Err_Importer_Video_Failure = 1080;     //80,导入的视频文件异常
        public const int Err_Importer_Audio_Failure = 1081;     //81,导入的音频文件异常
        public const int Err_Importer_BeKicked = 1082;     //82,视频导入被拒绝加入房间

		//服务端错误码
		public const int Err_Base_Srv = 0;//————内部使用的常量
		/// <summary>
		/// Server codes in the 400s carry a short number equal to the value minus 400, so 401 is 1
		/// and 422 is 22. Err_Base_Srv is zero, so these literals are not offsets from it.
		/// </summary>
		public const int Err_Unauthorized = 401;	//1，鉴权失败
		public const int Err_Rejoin = 402;  //2，重复登录
		public const int Err_Room_None = 404;   //4，房间不存在
		public const int Err_License_Expired = 405;     //5，许可证数据过期
		public const int Err_Mcu_NoRegister = 406;    //6，MCU未注册
		public const int Err_Rest_InvalidParam = 407;   //7，非法的请求参数
		public const int Err_Rest_Notsupported = 408;   //8，非法的请求方式
		public const int Err_Rest_TimeOut = 409;    //9，请求超时（MCU返回时）
		public const int Err_Server_NoAvailable = 410;  //10，找不到可用的服务器
		public const int Err_Server_OutofMaxUser = 411; //11，服务器超出最大用户数量


		public const int Err_Server_BoxVersion = 412;   //12，BOX版本号不匹配
		public const int Err_Room_InUsed = 413; //13，房间正在被的独占
		public const int Err_Schedule_Failed = 414; //14，房间安排（终端加入）失败
		public const int Err_NoMcu_ByRoomId = 415;  //15，没有找到房间ID对应的MCU
		public const int Err_NoRoom_InMcu = 416;    //16，MCU中没有对应的房间ID
		public const int Err_Mcu_Offline = 417; //17，MCU已掉线
		public const int Err_Master_RpcTimeout = 418;   //18，主进程的RPC服务超时


		public const int Err_Cluster_NoMaster = 419;    //19，集群没有主进程
		public const int Err_Cluster_Error = 420;   //20，集群同步时错误
		public const int Err_Server_NotLeader = 421;    //21，当前服务器是SLAVE模式
		public const int Err_Server_McuNone = 422;  //22，服务器中没有MCU
		/// <summary>
		/// Jumps to 434, leaving 423 to 433 undefined, and its comment has no short number.
		/// </summary>
		public const int Err_Outgoing_Assistant_Failed = 434;  //服务器的外部接入失败

		/// <summary>
		/// From 503 upward, the trailing comments repeat the full code instead of an offset.
		/// </summary>
		public const int Err_Service_Unavailable = 503; //503，服务请求超时
		public const int Err_Server_TimeOut = 504;  //504，服务器繁忙
		public const int Err_Version_Invalid = 505; //505，协议版本不匹配
		public const int Err_Server_OutofUser = 506;    //506，服务器超出最大用户数量限制
		public const int Err_Room_OutofUser = 507;  //507，房间超出最大用户数量限制
		public const int Err_License_OutofUser = 508;   //508，许可证数据超出最大用户数量限制

		/// <summary>
		/// The codes from 600 up come in sparse clusters: 601 and 602, then 612 and 613, then 700
		/// and 701, then 800 to 807.
		/// </summary>
		public const int Err_RoomId_Invalid = 601;  //601，房间号非法
		public const int Err_Auth_Failed = 602; //602，第三方鉴权失败
		public const int Err_GetMcu_NoRoom = 612;   //612，获取MCU时找不不识别的房间号（MCU非法的房间号）
		public const int Err_Proxy_UpConn_Failed = 613; //613，代理转发的上级服务器连接失败
		public const int Err_Database_Error = 700;  //700，系统无数据库
		public const int Err_Server_NoPermition = 701;  //701，服务器没有该权限
		/// <summary>
		/// 800 to 807 cover room publishing limits, duplicate publishing or joining, a wrong room
		/// token, and server, database and data-connection failures.
		/// </summary>
		public const int Err_Room_OutofVideo = 800; //800，房间中发布的视频超出最大数量限制
		public const int Err_Room_OutofAudio = 801; //801，房间中发布的音频超出最大数量限制
		public const int Err_Duplicate_Publish = 802;   //802，房间中发布的流重复
		public const int Err_Room_ErrToken = 803;   //803，房间口令错误
		public const int Err_User_DuplicateJoin = 804;  //804，同一个终端重复加入房间
		public const int Err_Server_InternalError = 805;    //805，服务器内部错误
		public const int Err_Server_DBConnTimeout = 806;    //806，数据库连接超时
		public const int Err_User_DataConnection_Failed = 807;  //807，用户数据连接建立失败
	}
}
