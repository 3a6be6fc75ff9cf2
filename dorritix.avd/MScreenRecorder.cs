/*
 * Wraps a native screen recorder behind an integer handle that the constructor gets from
 * CApi.avd_screenrecorder_create and the finalizer passes to CApi.avd_screenrecorder_destroy.
 * Every instance method first calls checkStatus, which throws while the handle is 0. It then logs
 * through Trace and forwards its arguments, together with the handle, to the matching CApi
 * function, returning the native result unchanged. The class enforces no order between the setters
 * and the start, pause, restore and stop calls; it only requires a nonzero handle. The static
 * getScreenWindows needs no recorder instance and lists capturable screens and windows through a
 * fixed-size unmanaged buffer.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// 屏幕录制
    /// </summary>
    public class MScreenRecorder
    {
        /// <summary>
        /// Native recorder handle, where 0 means not created; checkStatus makes every instance
        /// method except the finalizer throw while it stays 0.
        /// </summary>
        protected int handle = 0;
        
        ///
        /// 检查状态 确保 native 初始化
        /// 
        protected void checkStatus()
        {
            if (this.handle == 0)
            {
                throw new Exception("MScreenRecorder 尚未初始化");
            }
        }

        /// <summary>
        /// MScreenRecorder 构造函数
        /// </summary> 
        public MScreenRecorder()
        {
            if (this.handle == 0)
            {
                // avd_screenrecorder_create writes the new handle through ref; a fresh object
                // always starts with 0, so this call runs for every instance.
                CApi.avd_screenrecorder_create(ref this.handle);
            }
            Trace.WriteLine(String.Format("MScreenRecorder handle：{0}", this.handle));
        }
        /// <summary>
        /// The native recorder is released only here, when the garbage collector finalizes the
        /// object; the class has no method that frees it earlier.
        /// </summary>
        ~MScreenRecorder()
        {
            Trace.WriteLine(String.Format("~MScreenRecorder handle：{0}", this.handle));
            CApi.avd_screenrecorder_destroy(this.handle);
        }

        /// <summary>
        /// 设置录像文件
        /// </summary>
        public int setRecorderFile(String filename)
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder filename：{0}", filename));
            return CApi.avd_screenrecorder_setRecorderFile(this.handle,filename);
        }

        /// <summary>
        /// 设置录像帧率
        /// </summary>
        public int setVideoFps(UInt32 fps)
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder fps：{0}", fps));
            return CApi.avd_screenrecorder_setVideoFps(this.handle, fps);
        }

        /// <summary>
        /// 设置录像码率
        /// </summary>
        public int setVideoBitRate(UInt32 bitRate)
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder bitRate：{0}", bitRate));
            return CApi.avd_screenrecorder_setVideoBitRate(this.handle, bitRate);
        }

        /// <summary>
        /// 设置录像分辨率
        /// </summary>
        public int setVideoResolution(UInt32 width,UInt32 height)
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder bitRate：{0}{1}", width,height));
            return CApi.avd_screenrecorder_setVideoResolution(this.handle, width, height);
        }

        /// <summary>
        /// 设置录制设备
        /// </summary>
        public int setRecordedAudio(RecordAudioType recordedAudio)
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder bitRate：{0}", recordedAudio));
            return CApi.avd_screenrecorder_setRecordedAudio(this.handle, recordedAudio);
        }

        /// <summary>
        /// 设置录制屏幕
        /// </summary>
        public int setRecordedScreen(ScreenWindow win)
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder setRecordedScreen"));
            CScreenWindow cwinfo = new CScreenWindow();
            // Copies the managed ScreenWindow into the interop struct layout before it is passed
            // by reference to the native setter.
            MVideo.converCScreenWindowFromSCrrenWnd(ref cwinfo, win);
            return CApi.avd_screenrecorder_setRecordedScreen(this.handle, ref cwinfo);
        }

        /// <summary>
        /// 开始录屏
        /// </summary>
        public int startScreenRecord()
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder startScreenRecord"));
            return CApi.avd_screenrecorder_startScreenRecord(this.handle);
        }

        /// <summary>
        /// 停止录屏
        /// </summary>
        public int stopScreenRecord()
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder stopScreenRecord"));
            return CApi.avd_screenrecorder_stopScreenRecord(this.handle);
        }

        /// <summary>
        /// 暂停录屏
        /// </summary>
        public int pauseScreenRecord()
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder pauseScreenRecord"));
            return CApi.avd_screenrecorder_pauseScreenRecord(this.handle);
        }

        /// <summary>
        /// 恢复录屏
        /// </summary>
        public int restoreScreenRecord()
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder restoreScreenRecord"));
            return CApi.avd_screenrecorder_restoreScreenRecord(this.handle);
        }

        /// <summary>
        /// 是否录制
        /// </summary>
        public bool isStarted()
        {
            this.checkStatus();
            Trace.WriteLine(String.Format("MScreenRecorder isStarted"));
            return CApi.avd_screenrecorder_isStarted(this.handle);
        }

        /// <summary>
        /// 获取屏幕&窗口列表
        /// </summary>
        public static List<ScreenWindow> getScreenWindows()
        {
            int size = 0;//返回屏幕数量
            List<ScreenWindow> screenWindows = new List<ScreenWindow>();
            // ptrs[0] is an unmanaged block sized for 100 CScreenWindow entries; pt is a
            // pointer-sized block holding that block's address, and pt is what the native call
            // receives.
            IntPtr[] ptrs = new IntPtr[1];
            int wsize = Marshal.SizeOf(typeof(CScreenWindow));
            ptrs[0] = Marshal.AllocHGlobal(wsize*100);//指定屏幕最大数量为100
            IntPtr pt = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            Marshal.Copy(ptrs, 0, pt, 1);
            // The native call returns the entry count through size; the entries are then read from
            // the block that pt points to.
            CApi.avd_getScreenWindows(ref size, pt);
            // Clamp to the buffer capacity: if the native side reports, say, 120 entries, only the
            // first 100 are read.
            if (100 < size)
            {
                size = 100;//给定屏幕数量
            }
            for (int i = 0; i < size&&i<100; i++)
            {
                // Entry i is at the buffer start plus i * wsize; e.g. with a 200-byte struct entry
                // 3 is at offset 600. The offset is added to the IntPtr itself, as MVideoDevice does.
                CScreenWindow ctmp = (CScreenWindow)Marshal.PtrToStructure(ptrs[0]+i*wsize, typeof(CScreenWindow));
                ScreenWindow cinfo = new ScreenWindow();
                // Each raw struct is converted into a new managed ScreenWindow before the block is
                // freed below.
                MVideo.converCScreenWindowToSCrrenWnd(ctmp,ref cinfo);
                screenWindows.Add(cinfo);
            }
            // Both blocks are freed before returning; PtrToStructure produced copies, so the list
            // does not depend on them afterwards.
            Marshal.FreeHGlobal(ptrs[0]);
            Marshal.FreeHGlobal(pt);
            return screenWindows;
        }
    }
}
