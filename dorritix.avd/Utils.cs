/*
 * Defines length limits for identifiers and text, and helpers that convert between strings and
 * UTF-8 byte arrays, including zero-terminated fixed-size buffers.
 */
using System;
using System.Linq;
using System.Text;

namespace dorritix.avd
{
    public class Utils
    {
		public  const int Max_RoomId = 64;//房间 ID 最大长度
        public const int Max_UserId = 40;//用户 ID 最大长度
        public const int Max_UserData = 128;//用户 data 最大长度
        public const int Max_DeviceId = 256;//设备 ID 最大长度
        public const int Max_StreamId = 64;//流 ID 最大长度
        public const int Max_UserName = 32;//用户名称最大长度
        public const int Max_DeviceName = 64;//设备名称最大长度
        public const int Max_DeviceDescription = 128; //设备描述最大长度
        public const int Max_RoomName = 256;	//群名称 最大长度
        public const int Max_Password = 16;	//加密密码最大长度
        public const int Max_Message = 1024;	//聊天消息最大长度
        public const int Max_Address = 64;	//服务器地址最大长度
        public const int Max_StringEnum = 32;	//设置项规定的最大长度
        public const int Max_UrlLen = 256;	//地址最大长度
        public const int Max_TimeLen = 64;	//时间戳长度

        public static byte[] StrToUtf8ByteArray(string str, int len, bool fixedlength = true)
        {
            var data = System.Text.Encoding.UTF8.GetBytes(str);
			if (fixedlength) {
				var result = new byte[len];
				// At most len-1 bytes are copied so the last byte stays zero; "abcd" with len 4
				// gives a, b, c, 0. A cut can split a multi-byte character.
				Buffer.BlockCopy(data, 0, result, 0, data.Length < len -1 ? data.Length : len -1);
				return result;
			} else {
				if (data.Length <= len)
				{
					return data;
				}

				// Without fixed length, the result has no terminator and is cut to exactly len
				// bytes.
				return data.Take(len).ToArray();
			}
        }

        public static string GetUtf8String(byte[] bytes)
        {
            // Decoding stops at the first zero byte, and an array with no zero byte is decoded in
            // full.
            var temp = bytes.TakeWhile(b => b != 0);
            return System.Text.Encoding.UTF8.GetString(temp.ToArray());
        }
    }
}
