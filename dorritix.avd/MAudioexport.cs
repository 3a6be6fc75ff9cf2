using dorritix.avd.imp;
using System;

namespace dorritix.avd
{
    /// <summary>
    /// 音频导出
    /// </summary>
    public class MAudioexport : MModule
    {
        /// <summary>
        /// The native side calls back through the delegate stored here, so it lives in a field
        /// owned by this object and is not a local that could be collected while the engine still
        /// holds it.
        /// </summary>
        private Audioexport_Callback apiCB;
        public delegate void D_OnAudioStreamOut(string userId, ulong timestamp_ns, int sampleRate, int channels, byte[] data, uint len);
        /// <summary>
        /// 当音频数据写入音频输出设备时，会回调该事件。
        /// <param name="userId">需导出音频的用户ID</param>
        /// <param name="timestamp_ns">时间戳，单位纳秒</param>
        /// <param name="sampleRate">采样率</param>
        /// <param name="channels">通道数</param>
        /// <param name="data">码流数据, 使用详情请查看 **UserStreamUsage**</param>
        /// <param name="len">码流长度</param>
        /// </summary>
        public event D_OnAudioStreamOut onAudioStreamOut;

          /// <summary>
        /// 构造一个音频导出模块对象。
        /// </summary>
        public MAudioexport(Room room):base(room, Type.audioexport)
        {
            // The delegate has to be in the callback struct before init, because init takes the
            // struct by reference along with the handle it fills in.
            this.apiCB.audioStreamOut = new imp.imp_audioStreamOut(this.OnAudioStreamOut);
            CApi.avd_Audioexport_init(room.getHandle(), ref this.apiCB, ref this.handle);
            System.Diagnostics.Trace.WriteLine($"MAudioexport handle：{this.handle}");
        }

        /// <summary>
        /// The finalizer stops the export only while the handle is still held: once clearNative
        /// has zeroed it, stopExport would throw, and a finalizer must not throw.
        /// </summary>
        ~MAudioexport()
        {
            if (this.handle != 0)
            {
                stopExport();
            }
            System.Diagnostics.Trace.WriteLine($"~MAudioexport handle：{this.handle}");
        }

        /// <summary>
        /// 获取音频导出模块对象。
        /// </summary>
        public static MAudioexport getAudioexport(Room room)
        {
            return (MAudioexport)room.getModule(Type.audioexport);
        }

        /// <summary>
        /// 选择需导出音频的用户。
        /// </summary>
        /// <param name="userId">需导出音频的用户ID</param>
        /// <param name="freq">设定采样频率  取值固定 32000、44100、48000</param>
        /// <param name="channels">设定通道数  取值固定 1、2</param>
        public int selectUser4Export(string userId, int freq, int channels)
        {
            this.checkStatus();
            return CApi.avd_Audioexport_selectUser4Export(this.handle, userId, freq, channels);
        }

        /// <summary>
        /// 停止导出。
        /// </summary>
        public int stopExport()
        {
            this.checkStatus();
            return CApi.avd_Audioexport_stopExport(this.handle);
        }

        /// <summary>
        /// The native buffer is valid only for this call. It is copied into a managed array before
        /// the event is raised, so subscribers may keep the array. With no subscribers, nothing is
        /// copied.
        /// </summary>
        private void OnAudioStreamOut(int handle, string userId, ulong timestamp_ns, int sampleRate, int channels, IntPtr data, uint len)
        {
            if (this.onAudioStreamOut != null)
            {
                byte[] bytes = new byte[len];
                // len is cast to Int32, so a length above int.MaxValue would turn negative here.
                System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, (Int32)len);

                this.onAudioStreamOut(userId, timestamp_ns, sampleRate, channels, bytes, len);
            }
        }
    }
}
