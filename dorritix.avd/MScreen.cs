/*
 * Wraps a native screen-sharing module tied to a Room. The constructor registers eight managed
 * handlers with the native library and stores the handle it returns; each public call then checks
 * status and forwards to the matching CApi function with that handle. Requests such as publishing,
 * subscribing and attaching renders return a native result code at once, while their outcomes and
 * remote changes arrive later through the callback table and are re-raised as public events.
 * Screen lists are built by asking native code for a count and then copying each entry by index
 * into a managed ScreenWindow. The native module is uninitialised in clearNative, not in the
 * finalizer.
 */
using System;
using System.Collections.Generic;
using dorritix.avd.imp;
using System.Diagnostics;
namespace dorritix.avd
{
    public class MScreen:MModule
    {
        public MScreen(Room room):base(room, MModule.Type.screen)
        {
            // Every handler is set before avd_screen_init because the filled callback table is
            // handed to native code in that call.
            apiCB = new AVDScreen_Callback();
            apiCB.onScreenStatusNotify = OnScreenStatusNotify;
            apiCB.onScreenDataNotify = OnScreenDataNotify;
            apiCB.onPublishScreenNotify = OnPublishScreenNotify;
            apiCB.onUnpublishScreenNotify = OnUnpublishScreenNotify;
            apiCB.onPublishScreenResult = OnPublishLocalResult;
            apiCB.onUnpublishScreenResult = OnUnpublishLocalResult;
            apiCB.onSubscribeResult = OnSubscribeResult;
            apiCB.onUnsubscribeResult = OnUnsubscribeResult;
            // Native code writes the new module handle into handle through the ref argument, and
            // the room's handle ties this module to that room.
            CApi.avd_screen_init(room.getHandle(), ref apiCB, ref handle);
            Trace.WriteLine(String.Format("MScreen handle：{0}", handle));
        }
        /// <summary>
        /// Only logs; the native screen module is released in clearNative, so that method has to be
        /// called explicitly.
        /// </summary>
        ~MScreen()
        {
            Trace.WriteLine(String.Format("~MScreen handle：{0}", handle));
        }

        /// <summary>
        /// Skips avd_screen_uninit when handle is 0, so a module whose init produced no handle is
        /// never passed to native code, then lets the base class do its own cleanup.
        /// </summary>
        override public void clearNative()
        {
            Trace.WriteLine(String.Format("MScreen clearNative handle：{0}", handle));
            if (handle != 0)
            {
                CApi.avd_screen_uninit(handle);
            }
            base.clearNative();
        }

        /// <summary>
        /// Looks the module up by the same MModule.Type.screen key given to the base constructor;
        /// the cast throws InvalidCastException if that slot holds another module type.
        /// </summary>
        public static MScreen getScreen(Room room)
        {
            return (MScreen)room.getModule(MModule.Type.screen);
        }

        /// <summary>
        /// The managed window description is converted to the native CScreenWindow layout before
        /// the call; the later outcome is delivered through onPublishLocalResult, which the native
        /// onPublishScreenResult callback feeds.
        /// </summary>
        public int publishScreenAsync(ScreenWindow win)
        {
            checkStatus();
            CScreenWindow nwin = new CScreenWindow();
            MVideo.converCScreenWindowFromSCrrenWnd(ref nwin, win);
            return CApi.avd_screen_publishScreen(handle, ref nwin);
        }
        /// <summary>
        /// The later outcome is delivered through onUnpublishLocalResult.
        /// </summary>
        public int unpublishScreenAsync()
        {
            checkStatus();
            return CApi.avd_screen_unpublishScreen(handle);
        }

        public int swithToScreen(string winId)
        {
            checkStatus();
            return CApi.avd_screen_swithToScreen(handle, winId);
        }

        /// <summary>
        /// The later outcome for this device id comes back through onSubscribeResult, and
        /// unsubscribeAsync's through onUnsubscribeResult.
        /// </summary>
        public int subscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_screen_subscribe(handle, deviceid);
        }
        public int unsubscribeAsync(string deviceid)
        {
            checkStatus();
            return CApi.avd_screen_unsubscribe(handle, deviceid);
        }
        /// <summary>
        /// Native code reports the count first, and a zero or negative count yields an empty list.
        /// Otherwise each index from 0 to count-1 is copied into a fresh native struct and
        /// converted; a count of 3 fetches entries 0, 1 and 2. Per-entry return codes are not
        /// examined, so the list holds exactly count items.
        /// </summary>
        public List<ScreenWindow> getPublishedScreens()
        {
            checkStatus();
            List<ScreenWindow> screens = new List<ScreenWindow>();

            int count = CApi.avd_screen_getPublishedScreenCount(handle);
            if (count <= 0)
            {
                return screens;
            }
            // i is uint and count is int; count is already known to be positive here, so the
            // comparison stays in range.
            for (uint i = 0; i < count; i++)
            {
                ScreenWindow window = new ScreenWindow();
                CScreenWindow nwindow = new CScreenWindow();
                CApi.avd_screen_getPublishedScreen(handle, i, ref nwindow);
                MVideo.converCScreenWindowToSCrrenWnd(nwindow, ref window);
                screens.Add(window);
            }
            return screens;
        }

        /// <summary>
        /// Same count-then-index pattern as getPublishedScreens, but over the subscribed screens.
        /// </summary>
        public List<ScreenWindow> getSubsrcibedScreens()
        {
            checkStatus();
            List<ScreenWindow> screens = new List<ScreenWindow>();

            int count = CApi.avd_screen_getSubscribedScreenCount(handle);
            if (count <= 0)
            {
                return screens;
            }
            for (uint i = 0; i < count; i++)
            {
                ScreenWindow window = new ScreenWindow();
                CScreenWindow nwindow = new CScreenWindow();
                CApi.avd_screen_getSubscribedScreen(handle, i, ref nwindow);
                MVideo.converCScreenWindowToSCrrenWnd(nwindow, ref window);
                screens.Add(window);
            }
            return screens;
        }

        /// <summary>
        /// The null check comes before checkStatus, so a null render returns Err_Null_Pointer
        /// without touching module state. Native code identifies the render by its native handle,
        /// bound to the given deviceid.
        /// </summary>
        public int attachRender(string deviceid, VideoRender render)
        {
            if (render == null)
            {
                return ErrorCode.Err_Null_Pointer;
            }
            checkStatus();
            return CApi.avd_screen_attachRender(handle, deviceid, render.nativeHandle());
        }
        /// <summary>
        /// Uses attachRender's order: a null render returns Err_Null_Pointer before any status
        /// check; otherwise the render is removed by its native handle alone, with no device id.
        /// </summary>
        public int detachRender(VideoRender render)
        {
            if (render != null)
            {
                checkStatus();
                return CApi.avd_screen_detachRender(handle, render.nativeHandle());
            }
            return ErrorCode.Err_Null_Pointer;
        }

        /// <summary>
        /// Removes by device id, so no VideoRender reference is needed.
        /// </summary>
        public int detachRenderWithDeviceId(string deviceId)
        {
            checkStatus();
            return CApi.avd_screen_detachRenderWithDeviceId(handle, deviceId);
        }
        public List<ScreenWindow> getScreenWindow()
        {
            checkStatus();
            List<ScreenWindow> screens = new List<ScreenWindow>();

            // This count is unsigned, so count <= 0 only catches 0.
            uint count = CApi.avd_screen_getScreenWindowCount(handle);
            if (count <= 0)
            {
                return screens;
            }
            for (uint i = 0; i < count; i++)
            {
                ScreenWindow window = new ScreenWindow();
                CScreenWindow nwindow = new CScreenWindow();
                CApi.avd_screen_getScreenWindow(handle, i, ref nwindow);
                MVideo.converCScreenWindowToSCrrenWnd(nwindow, ref window);
                screens.Add(window);
            }
            return screens;
        }


        /// <summary>
        /// The public events re-raise the native callbacks without the native handle; raising one
        /// has no effect while no handler is attached.
        /// </summary>
        public delegate void D_onScreenStatusNotify(DeviceStatus status, String fromId);
        public event D_onScreenStatusNotify onScreenStatusNotify;

        public delegate void D_onScreenDataNotify(int level, String description, String fromId);
        public event D_onScreenDataNotify onScreenDataNotify;

        /// <summary>
        /// Listeners receive a fresh ScreenWindow, filled from the native struct for each
        /// notification.
        /// </summary>
        public delegate void D_onPublishScreenNotify(ref ScreenWindow from);
        public event D_onPublishScreenNotify onPublishScreenNotify;

        public delegate void D_onUnpublishScreenNotify(ref ScreenWindow from);
        public event D_onUnpublishScreenNotify onUnpublishScreenNotify;

        public delegate void D_onPublishLocalResult(int result, String deviceId);
        public event D_onPublishLocalResult onPublishLocalResult;

        public delegate void D_onUnpublishLocalResult(int result, String deviceId);
        public event D_onUnpublishLocalResult onUnpublishLocalResult;

        public delegate void D_onSubscribeResult(int result, String deviceId);
        public event D_onSubscribeResult onSubscribeResult;

        public delegate void D_onUnsubscribeResult(int result, String deviceId);
        public event D_onUnsubscribeResult onUnsubscribeResult;


        /// <summary>
        /// Held in a field so the delegates it contains stay referenced for this object's lifetime,
        /// while native code may still call them.
        /// </summary>
        private AVDScreen_Callback apiCB;
        private void OnScreenStatusNotify(int handle, DeviceStatus status, String fromId)
        {
            if (onScreenStatusNotify != null)
            {
                onScreenStatusNotify(status, fromId);
            }
        }
        private void OnScreenDataNotify(int handle, int level, String description, String fromId)
        {
            if (onScreenDataNotify != null)
            {
                onScreenDataNotify(level,description,fromId);
            }
        }
        /// <summary>
        /// Conversion to ScreenWindow happens only when a listener is attached, so no copy is made
        /// otherwise.
        /// </summary>
        private void OnPublishScreenNotify(int handle, ref CScreenWindow from)
        {
            if (onPublishScreenNotify != null)
            {
                ScreenWindow window = new ScreenWindow();
                MVideo.converCScreenWindowToSCrrenWnd(from, ref window);
                onPublishScreenNotify(ref window);
            }
        }
        private void OnUnpublishScreenNotify(int handle, ref CScreenWindow from)
        {
            if (onUnpublishScreenNotify != null)
            {
                ScreenWindow window = new ScreenWindow();
                MVideo.converCScreenWindowToSCrrenWnd(from, ref window);
                onUnpublishScreenNotify(ref window);
            }
        }
        private void OnPublishLocalResult(int handle, int result, String deviceId)
        {
            if (onPublishLocalResult != null)
            {
                onPublishLocalResult(result, deviceId);
            }
        }

        private void OnUnpublishLocalResult(int handle, int result, String deviceId)
        {
            if (onUnpublishLocalResult != null)
            {
                onUnpublishLocalResult(result, deviceId);
            }
        }

        private void OnSubscribeResult(int handle, int result, String deviceId)
        {
            if (onSubscribeResult != null)
            {
                onSubscribeResult(result, deviceId);
            }
        }

        private void OnUnsubscribeResult(int handle, int result, String deviceId)
        {
            if (onUnsubscribeResult != null)
            {
                onUnsubscribeResult(result, deviceId);
            }
        }

    }
}
