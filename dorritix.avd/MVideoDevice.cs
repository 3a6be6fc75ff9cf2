/*
 * Wraps the native video-device layer. The constructor registers camera plug-in and plug-out
 * handlers and initializes against a given video handle, which fills this object's own handle.
 * Each query or setter throws while that handle is 0 and otherwise calls CApi. List queries either
 * walk indices or have native code fill an unmanaged buffer that is copied out and then freed.
 * Native camera structs are turned into managed ones with MVideo's static converters. clearNative
 * releases the native object and zeroes the handle, after which every query and setter throws.
 */
using System;
using dorritix.avd.imp;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace dorritix.avd
{
    public class MVideoDevice
    {
        /// <summary>
        /// A value of 0 means not initialized or already cleared; checkStatus relies on this.
        /// </summary>
        int handle;
        /// <summary>
        /// Keeps the handler delegates reachable for this object's lifetime while native code holds
        /// them.
        /// </summary>
        AVDVideoDevice_Callback apiCB;

        public delegate void D_onCameraPlugin(ref Camera item);
        public event D_onCameraPlugin onCameraPlugin;

        public delegate void D_onCameraPlugout(ref Camera item);
        public event D_onCameraPlugout onCameraPlugout;

        private void checkStatus()
        {
            if (handle == 0)
            {
                throw new Exception("MVideoDevice 尚未初始化");
            }
        }

        /// <summary>
        /// The handlers must be in apiCB before avd_videodevice_init receives it; init writes this
        /// object's handle through the ref argument.
        /// </summary>
        public MVideoDevice(int videoHandle)
        {
            //注册回调
            apiCB.onCameraPlugin = new imp_onCameraPlugin(OnCameraPlugin);
            apiCB.onCameraPlugout = new imp_onCameraPlugout(OnCameraPlugout);
            
            CApi.avd_videodevice_init(videoHandle, ref apiCB, ref handle);
            Trace.WriteLine(String.Format("MVideoDevice handle：{0}", handle));
        }

        ~MVideoDevice()
        {
            Trace.WriteLine(String.Format("~MVideoDevice handle：{0}", handle));
        }

        /// <summary>
        /// Zeroing the handle makes a second call skip uninit and makes later queries throw through
        /// checkStatus.
        /// </summary>
        public void clearNative()
        {
            Trace.WriteLine(String.Format("MVideoDevice clearNative handle：{0}", handle));

            if (handle != 0)
                CApi.avd_videodevice_uninit(handle);
            handle = 0;
        }

        /// <summary>
        /// Fetches indices 0 to count-1 one at a time into fresh CCamera structs; a count of 0
        /// returns an empty list.
        /// </summary>
        public List<Camera> getLocalCameras()
        {
            checkStatus();
            List<Camera> retLst = new List<Camera>();
            uint count = CApi.avd_videodevice_getLocalCameraCount(handle);
            if (count <= 0)
                return retLst;
            for (uint i = 0; i < count; ++i)
            {
                CCamera ccam = new CCamera();
                Camera cam = new Camera();
                CApi.avd_videodevice_getLocalCamera(handle, i, ref ccam);
                MVideo.convertCCamertToCamer(ccam, ref cam);
                retLst.Add(cam);
            }

            return retLst;
        }

        /// <summary>
        /// Native code writes capabilities into a managed-allocated block. It receives a pointer to
        /// a pointer-sized cell that holds the block address, plus the count in and out. Example: a
        /// reported count of 130 is capped to 100, and if 100 come back, 100 entries are read.
        /// </summary>
        public List<CameraCapability> getCameraCapabilities(string deviceId)
        {
            checkStatus();
            uint count = CApi.avd_videodevice_getCameraCapabilitiesCount(handle, deviceId);
            if (count <= 0)
                return new List<CameraCapability>();
             
            List<CameraCapability> retLst    =   new List<CameraCapability>();

            IntPtr [] pCaps    =   new IntPtr[1];
            int structureSize = Marshal.SizeOf(typeof(CameraCapability));
            // Room for 100 capability structs; the cap below keeps count within this space.
            pCaps[0] = Marshal.AllocHGlobal(structureSize * 100);

            IntPtr intPtr      =    Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));

            // Stores the block address in the pointer cell that is passed to the native call.
            Marshal.Copy(pCaps, 0, intPtr, 1);
            // Never writes or reads past the 100 entries allocated.
            if (100 < count)
            {
                count = 100;
            }
            // count goes in as the number reported above, at most 100, and comes back as the
            // number actually written.
            CApi.avd_videodevice_getCameraCapabilities(handle, deviceId, ref count, intPtr);

            for (int i = 0; i < count; ++i)
            {

                // Entry i starts i struct sizes past the block start, so with a struct size s,
                // entry 2 is read at offset 2*s.
                CameraCapability cap = (CameraCapability)Marshal.PtrToStructure(pCaps[0] + i * structureSize, typeof(CameraCapability));
                retLst.Add(cap);
            }
            // Both unmanaged blocks are freed only after every entry has been copied into managed
            // structs.
            Marshal.FreeHGlobal(pCaps[0]);
            Marshal.FreeHGlobal(intPtr);

            return retLst;
        }

        /// <summary>
        /// Same buffer scheme as getCameraCapabilities but with room for 20 CCamera entries, each
        /// converted to a Camera. Example: a reported count of 25 is capped to 20.
        /// </summary>
        public List<Camera> getRemoteCameras(string userid)
        {
            checkStatus();
            uint count = CApi.avd_videodevice_getRemoteCameraCount(handle, userid);
            if (count <= 0)
                return new List<Camera>();

            List<Camera> retLst = new List<Camera>();

            IntPtr[] pCams = new IntPtr[1];
            int structureSize = Marshal.SizeOf(typeof(CCamera));
            pCams[0] = Marshal.AllocHGlobal(structureSize * 20);

            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));

            Marshal.Copy(pCams, 0, intPtr, 1);
            // Never writes or reads past the 20 entries allocated.
            if (20 < count)
            {
                count = 20;
            }
            CApi.avd_videodevice_getRemoteCameras(handle, userid, ref count, intPtr);

            for (int i = 0; i < count; ++i)
            {
                CCamera ccam = (CCamera)Marshal.PtrToStructure(pCams[0] + i * structureSize, typeof(CCamera));
                Camera cam = new Camera();
                MVideo.convertCCamertToCamer(ccam, ref cam);
                retLst.Add(cam);
            }
            Marshal.FreeHGlobal(pCams[0]);
            Marshal.FreeHGlobal(intPtr);

            return retLst;
        }

        public int setCaptureCapability(string deviceId, CameraCapability capability)
        {
            checkStatus();
            return  CApi.avd_videodevice_setCaptureCapability(handle, deviceId, ref capability);
        }

        /// <summary>
        /// Native code fills a fresh CCamera, which is converted and returned as a managed Camera.
        /// </summary>
        public Camera getDefaultCamera()
        {
            checkStatus();
            CCamera ccam = new CCamera();
            Camera cam = new Camera();
            CApi.avd_videodevice_getDefaultCamera(handle, ref ccam);
            MVideo.convertCCamertToCamer(ccam, ref cam);

            return cam;
        }

        public int setDefaultCamera(string deviceId)
        {
            checkStatus();
            return CApi.avd_videodevice_setDefaultCamera(handle, deviceId);
        }

        #region 回调

        /// <summary>
        /// The camera is converted only when a handler is attached; the local copy of the event
        /// guards against a concurrent unsubscribe.
        /// </summary>
        private void OnCameraPlugin(int handle, ref CCamera camera)
        {
            var tmp = onCameraPlugin;
            if (tmp != null)
            {
                Camera item = new Camera();
                MVideo.convertCCamertToCamer(camera, ref item);
                tmp(ref item);
            }
        }

        private void OnCameraPlugout(int handle, ref CCamera camera)
        {
            var tmp = onCameraPlugout;
            if (tmp != null)
            {
                Camera item = new Camera();
                MVideo.convertCCamertToCamer(camera, ref item);
                tmp(ref item);
            }
        }
        #endregion
    }
}
