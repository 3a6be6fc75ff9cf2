using System;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    ///  录制
    /// </summary>
    public class MLocalrecord : MModule
    {
        /// <summary>
        /// This callback struct is filled in by createRecorderWithStreamOut and handed to the
        /// native call, so the delegates in it stay reachable while the recorder runs.
        /// </summary>
        private AVDmlocalrecord_Callback apiCB;

        /// <summary>
        /// 构造一个本地录制模块对象。
        /// </summary>
        public MLocalrecord(Room room) : base(room, Type.localrecord)
        {
            // Only the handle is set up here. Recording callbacks are registered when a recorder
            // is created.
            CApi.avd_localrecord_init(room.getHandle(), ref this.handle);
            System.Diagnostics.Trace.WriteLine($"MLocalrecord rchandle：{this.handle}");
         }

        ~MLocalrecord()
        {
            System.Diagnostics.Trace.WriteLine($"~MLocalrecord rchandle：{this.handle}");
        }

        /// <summary>
        /// 获取本地录制模块对象。
        /// </summary>
        public static MLocalrecord getMlocalRecoard(Room room)
        {
            return (MLocalrecord)room.getModule(Type.localrecord);
        }

        /// <summary>
        /// The native recorder module is released only if init produced a nonzero handle. Base
        /// cleanup runs afterwards either way.
        /// </summary>
        public override void clearNative()
        {
            System.Diagnostics.Trace.WriteLine($"MLocalrecord clearNative handle：{this.handle}");
            if (this.handle != 0)
            {
                CApi.avd_localrecord_uninit(this.handle);
            }
            base.clearNative();
        }

        /// <summary>
        /// 创建一个本地录制器 一个MLocalrecord 支持1个路录制。调用此API后需使用 `AVDModule::setCallback()` 设置当前模块的回调
        /// </summary>
        /// <param name="filePath">本地存储录像的文件路径（支持文件名，相对路径，绝对路径，repeat文件自动用序列号重命名）</param>
        /// <param name="recorderId">录制器的标识ID（自定义，可以与userId等一致）</param>
        /// <param name="len">0表示缓存不限制，>0表示最大缓存收到的视频帧个数（不低于60）</param>
        /// <param name="continueDecode">用户不在视频房间时，接着录制 视频是否永一直解码（需要占用cpu运算）</param>
        public int createRecorder(string filePath, string recorderId, ref int len, bool continueDecode)
        {
            this.checkStatus();
            // len is passed by reference, so the native side can write back a changed cache
            // length. The final argument is always true here.
            return CApi.avd_localrecord_createRecorder(this.handle, filePath, recorderId, ref len, continueDecode, true);
        }

        /// <summary>
        /// 创建一个本地录制器 一个MLocalrecord 支持1个录制回调。
        ///  调用此API后需使用 `AVDModule::setCallback()` 设置当前模块的回调
        /// </summary>
        /// <param name="recorderId">录制器的标识ID（自定义，可以与userId等一致）</param>
        /// <param name="len">0表示缓存不限制，>0表示最大缓存收到的视频帧个数（不低于60）</param>
        /// <param name="continueDecode">用户不在视频房间时，接着录制 视频是否永一直解码（需要占用cpu运算）</param>
        public int createRecorderWithStreamOut(AVDmlocalrecord_Callback cb, string recorderId, int len, bool continueDecode = true)
        {
            this.checkStatus();
            // The caller's delegates, or this module's own where cb leaves a slot empty, are stored
            // in the apiCB field so they stay reachable while this object exists.
            this.apiCB.onRecordvideoStreamOut = cb.onRecordvideoStreamOut ?? new imp.imp_record_videoStreamOut(this.onRecordvideoStreamOut);
            this.apiCB.onRecordaudioStreamOut = cb.onRecordaudioStreamOut ?? new imp.imp_record_audioStreamOut(this.onRecordaudioStreamOut);
            return CApi.avd_localrecord_createRecorderWithStreamOut(this.handle, ref this.apiCB, recorderId, ref len, continueDecode);
        }

        /// <summary>
        /// 录制指定摄像头，注意调用 `sdk_localrecord::createRecorder` 时使用的 recorderId参数。
        /// </summary>
        /// <param name="recorderId">录制器ID</param>
        /// <param name="deviceId">设备ID（从 sdk_device::enumVideoCapture 获得</param>
        public int selectVideo4Recorder(string recorderId, string deviceId)
        {
            this.checkStatus();
            return CApi.avd_localrecord_selectVideo4Recorder(this.handle, recorderId, deviceId);
        }

        /// <summary>
        /// 录制指定用户的音频，注意调用 `sdk_localrecord::createRecorder` 时使用的 recorderId参数。
        /// </summary>
        /// <param name="recorderId">录制器ID</param>
        /// <param name="userId">用户ID</param>
        public int selectAudio4Recorder(string recorderId, string userId)
        {
            this.checkStatus();
            return CApi.avd_localrecord_selectAudio4Recorder(this.handle, recorderId, userId);
        }

        /// <summary>
        /// 录制所有其它用户的音频(包括电脑发出声音和其它用户的声音)，注意调用 
        ///             `sdk_localrecord::createRecorder` 时使用的 recorderId参数。
        /// </summary>
        /// <param name="recorderId">录制器ID</param>
        public int selectAllAudio4Recorder(string recorderId)
        {
            this.checkStatus();
            return CApi.avd_localrecord_selectAllAudio4Recorder(this.handle, recorderId);
        }

        /// <summary>
        /// 录制除了本地音频外的所有用户的音频(包括电脑发出声音和其它用户的声音)，注意调用 
        ///             `sdk_localrecord::createRecorder` 时使用的 recorderId参数。
        /// </summary>
        /// <param name="recorderId">录制器ID</param>
        public int selectAllAudioWithoutMe4Recorder(string recorderId)
        {
            this.checkStatus();
            return CApi.avd_localrecord_selectAllAudioWithoutMe4Recorder(this.handle, recorderId);
        }

        /// <summary>
        /// 停止录制
        /// </summary>
        /// <param name="recorderId">录制器ID</param>
        public int stopRecorder(string recorderId)
        {
            this.checkStatus();
            return CApi.avd_localrecord_stopRecorder(this.handle, recorderId);
        }

        /// <summary>
        /// 停止所有录制
        /// </summary>
        public int stopRecorderAll()
        {
            this.checkStatus();
            return CApi.avd_localrecord_stopRecorderAll(this.handle);
        }

        private void onRecordvideoStreamOut(string recorderId, ulong timestamp_ns, int w, int h, bool isKeyFrame, byte[] data, uint len)
        {
            System.Diagnostics.Trace.WriteLine($"MLocalrecord record video recorderId：{recorderId}");
        }
        private void onRecordaudioStreamOut(string recorderId, ulong timestamp_ns, int sampleRate, int channels, bool isKeyFrame, byte[] data, uint len)
        {
            System.Diagnostics.Trace.WriteLine($"MLocalrecord record audio recorderId：{recorderId}");
        }
    }
}
