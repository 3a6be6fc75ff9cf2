/*
 * Owns a native video renderer created for a window handle. Outside a subclass, createRender is
 * the only way to get one, and it returns null when the native call yields no positive handle. The
 * renderer is released by clearNative, called explicitly or by the finalizer; after that,
 * checkStatus makes the other calls throw.
 */
using System;
using System.Diagnostics;

namespace dorritix.avd
{
    using dorritix.avd.imp;

    /// <summary>
    /// 视频渲染
    /// </summary>
    public class VideoRender
    {
        protected int handle = 0;
        
        ///
        /// 检查状态 确保 native 初始化
        /// 
        protected void checkStatus()
        {
            if (this.handle == 0)
            {
                throw new Exception("VideoRender 尚未初始化");
            }
        }

        protected VideoRender(int ahandle) {
            this.handle = ahandle;
            Trace.WriteLine(String.Format("VideoRender handle：{0}", this.handle));
        }
        ~VideoRender()
        {
            Trace.WriteLine(String.Format("~VideoRender handle：{0}", this.handle));

            // Only positive handles are released here; clearNative resets the handle to 0, so a
            // renderer cleared earlier is not destroyed twice.
            if (this.handle > 0) {
                this.clearNative();
            }
        }

        /**
    	 * 获取Native句柄
    	 * @return 句柄
    	 */
        public int nativeHandle()
        {
            return this.handle;
        }

        /// <summary>
        /// 创建渲染
        /// </summary>
        public static VideoRender createRender(IntPtr window, bool isFullscreen = false, bool isgdi = false) {
            int render = 0;

            CApi.avd_render_create(ref render, window, isFullscreen, isgdi);
            
            // A handle of 0 or below means creation failed, and no object is built for it.
            if (render > 0)
            {
                return new VideoRender(render);
            }
            return null;
        }

        /**
         * 清理底层资源对象.
         */
        public void clearNative()
        {
            Trace.WriteLine(String.Format("VideoRender clearNative handle：{0}", this.handle));

            // The native destroy runs only for a nonzero handle, and the handle is reset to 0
            // either way, so repeated calls are harmless.
            if (this.handle != 0)
            {
                CApi.avd_render_destory(this.handle);
            }

            this.handle = 0;
        }

        /// <summary>
        /// 嵌入窗体后，若窗体尺寸变更时内部动态更新相应的渲染尺寸
        /// </summary>
        public int updateSize() {
            checkStatus();
            return CApi.avd_render_updateSize(this.handle);
        }
        /// <summary>
        /// 设置视频缩放模式
        /// </summary>
        public int setScalingType(AVDScalingType sctype)
        {
            checkStatus();
            // The scaling enum is passed to the native side as its integer value.
            return CApi.avd_render_setScalingType(this.handle, (int)sctype);
        }

        /// <summary>
        /// enable内部capture,用于触发render截图
        /// </summary>
        public int enableCapture(bool enable) {
            checkStatus();
            return CApi.avd_render_enableCapture(this.handle, enable);
        }

        /// <summary>
        /// 截取图片
        /// </summary>
        public int captureImage(String fileName,int quality)
        {
            checkStatus();
            return CApi.avd_render_captureImage(this.handle,fileName,quality);
        }
    }
}
