/*
 * Wraps a room's native video module. The constructor puts managed handlers into a callback struct
 * and passes it to the native init, which fills the module handle that the instance methods pass
 * to CApi. Most instance methods call checkStatus and forward to CApi, returning the native
 * integer code. The publish, unpublish, subscribe and unsubscribe Async calls each have a matching
 * result event. Static converters move device data both ways between the native C-layout structs,
 * whose text fields are fixed-size UTF-8 byte arrays, and the managed Device, VideoDevice, Camera
 * and ScreenWindow structs. Native notifications arrive in the private handlers, which convert any
 * camera and raise the matching public event.
 */
using System;
using dorritix.avd.imp;
using System.Collections.Generic;
using System.Text;

using System.Diagnostics;

namespace dorritix.avd
{
    public class MVideo : MModule
    {
        /// <summary>
        /// Holds the handler delegates given to native code. Keeping them in a field keeps them
        /// reachable for as long as this object lives, so they are not collected while native code
        /// can still call them.
        /// </summary>
        AVDVideo_Callback apiCB;

        public delegate void D_onCameraDataNotify(int level, string description, string fromId);
        public event D_onCameraDataNotify onCameraDataNotify;

        public delegate void D_onCameraStatusNotify(DeviceStatus status, string fromId);
        public event D_onCameraStatusNotify onCameraStatusNotify;

        /// <summary>
        /// Handlers get a managed Camera converted from the native struct. Passing it by ref shares
        /// only that local copy, so changes a handler makes are not written back to the native
        /// struct.
        /// </summary>
        public delegate void D_onPublishCameraNotify(ref Camera from);
        public event D_onPublishCameraNotify onPublishCameraNotify;

        public delegate void D_onUnpublishCameraNotify(ref Camera from);
        public event D_onUnpublishCameraNotify onUnpublishCameraNotify;

        /// <summary>
        /// The result events pass on the native result code and device id unchanged; this class
        /// does not interpret the code.
        /// </summary>
        public delegate void D_onPublishLocalResult(int result, string deviceId);
        public event D_onPublishLocalResult onPublishLocalResult;

        public delegate void D_onUnpublishLocalResult(int result, string deviceId);
        public event D_onUnpublishLocalResult onUnpublishLocalResult;

        public delegate void D_onSubscribeResult(int result, string deviceId);
        public event D_onSubscribeResult onSubscribeResult;

        public delegate void D_onUnsubscribeResult(int result, string deviceId);
        public event D_onUnsubscribeResult onUnsubscribeResult;

        /// <summary>
        /// Every apiCB field must be set before avd_video_init runs, because the struct is handed
        /// to the native side in that call.
        /// </summary>
        public MVideo(Room room)
            : base(room, Type.video)
        {
            //注册回调
            apiCB.onCameraStatusNotify = new imp_onCameraStatusNotify(this.OnCameraStatusNotify);
            apiCB.onCameraDataNotify = new imp_onCameraDataNotify(this.OnCameraDataNotify);
            apiCB.onPublishCameraNotify = new imp_onPublishCameraNotify(this.OnPublishCameraNotify);
            apiCB.onUnpublishCameraNotify = new imp_onUnpublishCameraNotify(this.OnUnpublishCameraNotify);
            apiCB.onPublishLocalResult = new imp_onPublishLocalResult(OnPublishLocalResult);
            apiCB.onUnpublishLocalResult = new imp_onUnpublishLocalResult(OnUnpublishLocalResult);
            apiCB.onSubscribeResult = new imp_onSubscribeResult(OnSubscribeResult);
            apiCB.onUnsubscribeResult = new imp_onUnsubscribeResult(OnUnsubscribeResult);

            // Passes the room's native handle so this module is created inside that room; the
            // native side writes the new module handle through the ref argument.
            CApi.avd_video_init(room.getHandle(), ref apiCB, ref handle);

            Trace.WriteLine(String.Format("MVideo handle：{0}", handle));

        }

        /// <summary>
        /// The finalizer only logs. Releasing the native module happens only through clearNative.
        /// </summary>
        ~MVideo()
        {
            Trace.WriteLine(String.Format("~MVideo handle：{0}", handle));
        }

        /// <summary>
        /// Returns the raw native module handle that every CApi call in this class receives.
        /// </summary>
        public int getMvideoHandle()
        {
            return handle;
        }

        /// <summary>
        /// Calls avd_video_uninit only for a non-zero handle; the base cleanup runs in both cases.
        /// </summary>
        public override void clearNative()
        {
            Trace.WriteLine(String.Format("MVideo clearNative handle：{0}", handle));

            if (handle != 0)
                CApi.avd_video_uninit(handle);
            base.clearNative();
        }

        /// <summary>
        /// Looks the module up under Type.video and casts it. A module of another class stored
        /// under that key makes the cast throw InvalidCastException; a null result passes through
        /// as null.
        /// </summary>
        public static MVideo getVideo(Room room)
        {
            return (MVideo)room.getModule(Type.video);
        }

        /// <summary>
        /// Builds a zero-padded buffer of exactly max bytes for a fixed-size native text field,
        /// truncating by byte count. Example with max 8: a 3-byte string gives those 3 bytes plus 5
        /// zeros, and a 10-byte string gives its first 8 bytes with no zero terminator. Because the
        /// cut is by bytes, it can fall inside a multi-byte character. When max is positive, a null
        /// str makes the encoder throw ArgumentNullException.
        /// </summary>
        public static byte[] GetUtf8Bytes(string str, int max)
        {
            if (max > 0)
            {
                byte[] buffer = new byte[max];
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
                int length = (buffer.Length > bytes.Length) ? bytes.Length : buffer.Length;
                Array.Copy(bytes, buffer, length);
                return buffer;
            }
            else
            {
                // A max of 0 or less yields a single zero byte. The From converters reject that
                // buffer because its length does not match their field size.
                return new byte[1];
            }

        }

        /// <summary>
        /// Decodes up to the first zero byte, as Utils.GetUtf8String does, so the zero padding of
        /// a fixed-size native field does not stay in the returned string.
        /// </summary>
        public static string GetDefaultString(byte[] utf8String)
        {
            return Utils.GetUtf8String(utf8String);
        }

        #region 数据型转换

        /// <summary>
        /// Native-to-managed direction. The id and status are copied as they are, and the
        /// fixed-size name bytes are decoded to a string.
        /// </summary>
        public static void convertCDeviceToDevice(CDevice cdv, ref Device dv)
        {
            dv.id = cdv.id;
            dv.name = GetDefaultString(cdv.name);
            dv.status = cdv.status;
        }

        /// <summary>
        /// Fills the nested device first, then the video fields. Level and both quality values are
        /// copied unchanged, and the description is decoded like the name.
        /// </summary>
        public static void convertCVideoDeviceToVideoDevice(CVideoDevice cdv, ref VideoDevice dv)
        {
            convertCDeviceToDevice(cdv.device, ref dv.device);
            dv.level = cdv.level;
            dv.description = GetDefaultString(cdv.description);
            dv.deviceQualities = cdv.deviceQualities;
            dv.publishedQualities = cdv.publishedQualities;
        }

        /// <summary>
        /// Camera and ScreenWindow differ from VideoDevice only by a type field, so each one
        /// delegates to the video device converter and then copies type.
        /// </summary>
        public static void convertCCamertToCamer(CCamera ccam, ref Camera cam)
        {
            convertCVideoDeviceToVideoDevice(ccam.videodevice, ref cam.videodevice);
            cam.type = ccam.type;
        }

        public static void converCScreenWindowToSCrrenWnd(CScreenWindow cscrn, ref ScreenWindow scrn)
        {
            convertCVideoDeviceToVideoDevice(cscrn.videodevice, ref scrn.videodevice);
            scrn.type = cscrn.type;
        }

        /// <summary>
        /// Managed-to-native direction; true means every field was set. It returns false before
        /// setting status when the encoded name is not exactly Max_DeviceName bytes long. With
        /// GetUtf8Bytes that happens only if Max_DeviceName is 0 or less.
        /// </summary>
        public static bool convertCDeviceFromDevice(ref CDevice cdv, Device dv)
        {
            cdv.id = dv.id;
            cdv.name = GetUtf8Bytes(dv.name, Utils.Max_DeviceName);
            if (cdv.name.Length != Utils.Max_DeviceName)
                return false;
            cdv.status = dv.status;
            return true;
        }

        /// <summary>
        /// Stops at the first failed field and leaves the fields after it untouched in cdv.
        /// </summary>
        public static bool convertCVideoDeviceFromVideoDevice(ref CVideoDevice cdv, VideoDevice dv)
        {
            bool ret = convertCDeviceFromDevice(ref cdv.device, dv.device);
            if (!ret)
                return ret;
            cdv.level = dv.level;
            cdv.description = GetUtf8Bytes(dv.description, Utils.Max_DeviceDescription);
            if (cdv.description.Length != Utils.Max_DeviceDescription)
                return false;
            cdv.deviceQualities = dv.deviceQualities;
            cdv.publishedQualities = dv.publishedQualities;

            return true;
        }

        /// <summary>
        /// type is copied even when the video device conversion failed, so callers must check the
        /// returned flag before handing ccam to native code.
        /// </summary>
        public static bool convertCCamertFromCamer(ref CCamera ccam, Camera cam)
        {
            bool ret = convertCVideoDeviceFromVideoDevice(ref ccam.videodevice, cam.videodevice);
            ccam.type = cam.type;
            return ret;
        }

        public static bool converCScreenWindowFromSCrrenWnd(ref CScreenWindow cscrn, ScreenWindow scrn)
        {
            bool ret = convertCVideoDeviceFromVideoDevice(ref cscrn.videodevice, scrn.videodevice);
            cscrn.type = scrn.type;
            return ret;
        }

        #endregion

        /// <summary>
        /// 本地摄像头预览
        /// </summary>
        /// <param name="render"></param>
        /// <returns></returns>
        public int previewLocalCamera(VideoRender render)
        {
            // The null check runs before checkStatus, so a null render returns Err_Null_Pointer
            // even when the module is not initialized.
            if (render == null)
                return ErrorCode.Err_Null_Pointer;

            checkStatus();
            return CApi.avd_video_previewLocalCamera(handle, render.nativeHandle());
        }

        /// <summary>
        /// 本地摄像头取消预览
        /// </summary>
        /// <returns></returns>
        public int unpreviewLocalCamera()
        {
            checkStatus();
            return CApi.avd_video_unpreviewLocalCamera(handle);
        }

        /// <summary>
        /// 本地摄像头取消预览 
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="render"></param>
        /// <returns></returns>
        public int unpreviewLocalCamera(string deviceId, VideoRender render)
        {
            if (render == null)
                return ErrorCode.Err_Null_Pointer;

            checkStatus();
            return CApi.avd_video_unpreviewLocalCameraWithDeviceId(handle, deviceId);
        }

        /// <summary>
        /// 发布本地摄像头数据 (异步执行)
        /// </summary>
        /// <returns></returns>
        public int publishLocalCameraAsync()
        {
            // Returns only the code of starting the request; the final outcome arrives through
            // onPublishLocalResult.
            checkStatus();
            return CApi.avd_video_publishLocalCamera(handle);
        }

        /// <summary>
        /// 取消发布本地摄像头(异步执行)
        /// </summary>
        /// <returns></returns>
        public int unpublishLocalCameraAsync()
        {
            checkStatus();
            return CApi.avd_video_unpublishLocalCamera(handle);
        }

        /// <summary>
        /// 订阅用户的摄像设备(异步执行)
        /// </summary>
        /// <param name="deviceid">订阅用户摄像设备 id</param>
        /// <returns></returns>
        public int subscribeAsync(string deviceid)
        {
            checkStatus();
            // The outcome of the subscription arrives later through onSubscribeResult, carrying
            // the device id.
            return CApi.avd_video_subscribe(handle, deviceid);
        }

        /// <summary>
        /// 取消订阅用户的摄像设备(异步执行)
        /// </summary>
        /// <param name="deviceid">取消订阅用户摄像设备id </param>
        /// <returns></returns>
        public int unsubscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_video_unsubscribe(handle, deviceid);
        }

        /// <summary>
        /// 设置摄像设备占用最大带宽
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="minBitrateBps">视频流的最小码率</param>
        /// <param name="maxBitrateBps">视频流的最大码率</param>
        /// <returns></returns>
        public int setVideoBitrate(string deviceId, int minBitrateBps, int maxBitrateBps)
        {
            checkStatus();
            // Both bounds go to native code unchanged, in bits per second.
            return CApi.avd_video_setVideoBitrate(handle, deviceId, minBitrateBps, maxBitrateBps);
        }

        /// <summary>
        /// 修改已经订阅的摄像设备的视频质量
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public int changeSubscribedVideoQuality(string deviceId, VideoQuality quality)
        {
            checkStatus();
            // The enum crosses to native code as its underlying integer value.
            return CApi.avd_video_changeSubscribedVideoQuality(handle, deviceId, (int)quality);
        }

        /// <summary>
        /// 获取发布的摄像设备
        /// </summary>
        /// <returns></returns>
        public List<Camera> getPublishedCameras()
        {
            // Reads the published count, then fetches each index from 0 to count-1 into a fresh
            // CCamera and converts it into a managed Camera. Example: a count of 2 fetches indices
            // 0 and 1 and returns two cameras. A count of 0 returns an empty list.
            checkStatus();
            List<Camera> retLst = new List<Camera>();
            if (this.handle == 0)
            {
                throw new Exception("视频模块尚未初始化");
            }
            uint count = CApi.avd_video_getPublishedCameraCount(handle);
            if (count <= 0)
                return retLst;

            for (uint i = 0; i < count; ++i)
            {
                CCamera ccam = new CCamera();
                Camera cam = new Camera();
                CApi.avd_video_getPublishedCamera(handle, i, ref ccam);
                convertCCamertToCamer(ccam, ref cam);
                retLst.Add(cam);
            }

            return retLst;
        }

        /// <summary>
        /// 获取订阅的摄像设备
        /// </summary>
        /// <returns></returns>
        public List<Camera> getSubsrcibedCameras()
        {
            // Same index walk as getPublishedCameras, over the subscribed cameras.
            checkStatus();
            List<Camera> retLst = new List<Camera>();
            if (this.handle == 0)
            {
                throw new Exception("视频模块尚未初始化");
            }
            uint count = CApi.avd_video_getSubscribedCameraCount(handle);
            if (count <= 0)
                return retLst;

            for (uint i = 0; i < count; ++i)
            {
                CCamera ccam = new CCamera();
                Camera cam = new Camera();
                CApi.avd_video_getSubscribedCamera(handle, i, ref ccam);
                convertCCamertToCamer(ccam, ref cam);
                retLst.Add(cam);
            }

            return retLst;
        }

        /// <summary>
        /// 切换本地摄像头
        /// </summary>
        /// <param name="fromId"></param>
        /// <param name="toId"></param>
        /// <returns></returns>
        public int switchLocalCamera(string fromId, string toId)
        {
            checkStatus();
            // Both ids are forwarded unchanged, naming the camera to leave and the camera to use.
            return CApi.avd_video_switchLocalCamera(handle, fromId, toId);
        }

        /// <summary>
        /// 本地摄像头预览指定摄像头
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="render"></param>
        /// <returns></returns>
        public int previewLocalCameraWithDevice(string deviceId, VideoRender render)
        {
            checkStatus();
            // The render is passed to native code through its native handle, the same way
            // previewLocalCamera does.
            return CApi.avd_video_previewLocalCameraWithDeviceId(handle, deviceId, render.nativeHandle());
        }

        /// <summary>
        /// 发布本地某摄像头数据
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public int publishLocalCameraWithDeviceAsync(Camera camera)
        {
            // Encodes the camera into a fresh CCamera first. If any text field cannot be encoded
            // it returns -1 without calling native code.
            checkStatus();
            CCamera ccam = new CCamera();
            bool ret = convertCCamertFromCamer(ref ccam, camera);
            if (ret)
                return CApi.avd_video_publishLocalCameraWithDevice(handle, ref ccam);

            return -1;
        }

        /// <summary>
        /// 取消指定摄像头数据发送
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public int unpublishLocalCameraWithDeviceIdAsync(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_unpublishLocalCameraWithDeviceId(handle, deviceId);
        }

        /// <summary>
        /// 指定发布远程摄像头
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        public int remotecmdPublishCamera(Camera camera)
        {
            // Uses the same encode-then-send steps as publishLocalCameraWithDeviceAsync, including
            // the -1 result on a failed conversion.
            checkStatus();
            CCamera ccam = new CCamera();
            bool ret = convertCCamertFromCamer(ref ccam, camera);
            if (ret)
                return CApi.avd_video_remotecmdPublishCamera(handle, ref ccam);

            return -1;
        }

        /// <summary>
        /// 终止发布远程摄像头
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public int remotecmdUnpublishCamera(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_remotecmdUnpublishCamera(handle, deviceId);
        }

        /// <summary>
        /// 切换摄像头镜像
        /// </summary>
        /// <returns></returns>
        public int switchMirror()
        {
            checkStatus();
            return CApi.avd_switch_mirror(handle);
        }

        /// <summary>
        /// 数据渲染到render
        /// </summary>
        /// <param name="deviceid"></param>
        /// <param name="render"></param>
        /// <returns></returns>
        public int attachRender(string deviceid, VideoRender render)
        {
            if (render == null)
                return ErrorCode.Err_Null_Pointer;

            checkStatus();
            // Binds the stream of deviceid to the render's native handle.
            return CApi.avd_video_attachRender(handle, deviceid, render.nativeHandle());
        }

        /// <summary>
        /// 取消数据渲染到 render
        /// </summary>
        /// <param name="render"></param>
        /// <returns></returns>
        public int detachRender(VideoRender render)
        {
            // Detaches by render; detachRenderWithDeviceId detaches by device id instead.
            if (render == null)
                return ErrorCode.Err_Null_Pointer;

            checkStatus();
            return CApi.avd_video_detachRender(handle, render.nativeHandle());
        }

        /// <summary>
        /// 根据 设备 id 取消数据渲染到 render
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public int detachRenderWithDeviceId(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_detachRenderWithDeviceId(handle, deviceId);
        }


        /// <summary>
        /// 检查摄像头是否已发布
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool isCameraPublished(string deviceId)
        {
            checkStatus();
            return CApi.avd_video_isCameraPublished(handle, deviceId);
        }
        

        #region 回调

        /// <summary>
        /// The event is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null delegate being invoked. The native handle
        /// argument is not forwarded.
        /// </summary>
        private void OnCameraStatusNotify(int handle, DeviceStatus status, string fromId)
        {
            var tmp = onCameraStatusNotify;
            if (tmp != null)
            {
                tmp(status, fromId);
            }
        }

        private void OnCameraDataNotify(int handle, int level, string description, string fromId)
        {
            var tmp = onCameraDataNotify;
            if (tmp != null)
            {
                tmp(level, description, fromId);
            }
        }

        /// <summary>
        /// The native camera is converted only when a handler is attached, so no conversion work is
        /// done when nobody listens.
        /// </summary>
        private void OnPublishCameraNotify(int handle, ref CCamera from)
        {
            var tmp = onPublishCameraNotify;
            if (tmp != null)
            {
                Camera item = new Camera();
                convertCCamertToCamer(from, ref item);
                tmp(ref item);
            }
        }

        /// <summary>
        /// Forwards the native publish result code and device id to onPublishLocalResult, using the
        /// same local-copy null check.
        /// </summary>
        private void OnPublishLocalResult(int handle, int result, string deviceId)
        {
            var tmp = onPublishLocalResult;
            if (tmp != null)
            {
                tmp(result, deviceId);
            }
        }

        private void OnSubscribeResult(int handle, int result, string deviceId)
        {
            var tmp = onSubscribeResult;
            if (tmp != null)
            {
                tmp(result, deviceId);
            }
        }

        private void OnUnpublishCameraNotify(int handle, ref CCamera from)
        {
            var tmp = onUnpublishCameraNotify;
            if (tmp != null)
            {
                Camera item = new Camera();
                convertCCamertToCamer(from, ref item);
                tmp(ref item);
            }
        }

        private void OnUnpublishLocalResult(int handle, int result, string deviceId)
        {
            var tmp = onUnpublishLocalResult;
            if (tmp != null)
            {
                tmp(result, deviceId);
            }
        }

        private void OnUnsubscribeResult(int handle, int result, string deviceId)
        {
            var tmp = onUnsubscribeResult;
            if (tmp != null)
            {
                tmp(result, deviceId);
            }
        }

        #endregion

    }
}
