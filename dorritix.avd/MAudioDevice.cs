/*
 * Wraps one native audio-device instance created from an audio module handle, and forwards each
 * public call to the native library by that handle. Native callbacks arrive through the apiCB
 * delegates, and the private On* methods raise them as the six public events; plug events first
 * copy the native CDevice into a managed Device. Lists of devices are built by reading a count and
 * then reading each index in its own native call. The handle is the shared state: init writes it,
 * checkStatus guards every public method with it, and clearNative or the finalizer set it back to
 * 0 after releasing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// Wraps the native audio device layer for an audio module handle: listing, selecting and
    /// setting the volume of microphones and speakers, and hot-plug notifications. Unlike MAudio,
    /// it owns its handle directly and frees it in both clearNative and the finalizer.
    /// </summary>
    public class MAudioDevice
    {
        /// <summary>
        /// Native device handle, written only by avd_audiodevice_init through ref. A value of 0
        /// means not initialised or already released, and checkStatus, clearNative and the
        /// finalizer all test for it.
        /// </summary>
        private int handle;
        /// <summary>
        /// Must stay a field for the object's lifetime: the native side stores these delegates, and
        /// a collected delegate called from native code would crash.
        /// </summary>
        private AVDAudioDevice_Callback apiCB; // 注：apiCB对象必须是MAudioDevice对象的字段（不能是局部变量），避免被C#垃圾回收器回收

        /// <summary>
        /// Plug events pass the managed Device by ref, so a subscriber can alter the copy it
        /// receives; the On* method discards that copy afterwards.
        /// </summary>
        public delegate void D_onMicrophonePlugin(ref Device item);
        public delegate void D_onMicrophonePlugout(ref Device item);
        public delegate void D_onSpeakerPlugin(ref Device item);
        public delegate void D_onSpeakerPlugout(ref Device item);
        /// <summary>
        /// Volume events carry the raw uint from the native callback, with no scaling or range
        /// check in this class.
        /// </summary>
        public delegate void D_onMicrophoneVolumeChanged(uint volume);
        public delegate void D_onSpeakerVolumeChanged(uint volume);

        /// <summary>
        /// Backing invocation lists for the events, each null while it has no subscriber. Only the
        /// add/remove accessors write them, and only the On* callbacks read them.
        /// </summary>
        private D_onMicrophonePlugin microphonePluginHandler;
        private D_onMicrophonePlugout microphonePlugoutHandler;
        private D_onSpeakerPlugin speakerPluginHandler;
        private D_onSpeakerPlugout speakerPlugoutHandler;
        private D_onMicrophoneVolumeChanged microphoneVolumeChangedHandler;
        private D_onSpeakerVolumeChanged speakerVolumeChangedHandler;

        /// <summary>
        /// Lock-free subscribe: retries until CompareExchange installs the combined list without
        /// another thread's change in between. All six events here follow this pattern.
        /// </summary>
        public event D_onMicrophonePlugin onMicrophonePlugin
        {
            add
            {
                D_onMicrophonePlugin oldHandler, newHandler;
                D_onMicrophonePlugin curHandler = this.microphonePluginHandler;
                do
                {
                    oldHandler = curHandler;
                    // Combine(null, h) returns h itself. Adding the same handler twice gives a
                    // list of two, so that handler then runs twice for each callback.
                    newHandler = (D_onMicrophonePlugin)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophonePlugin>(ref this.microphonePluginHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            // Retry loop mirrors add. Removing a handler that was never subscribed leaves the list
            // unchanged.
            remove
            {
                D_onMicrophonePlugin oldHandler, newHandler;
                D_onMicrophonePlugin curHandler = this.microphonePluginHandler;
                do
                {
                    oldHandler = curHandler;
                    // Remove drops the last matching occurrence. When the last handler goes, the
                    // result is null, so the callbacks skip the event again.
                    newHandler = (D_onMicrophonePlugin)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophonePlugin>(ref this.microphonePluginHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-exchange subscribe and unsubscribe as onMicrophonePlugin, applied to
        /// microphonePlugoutHandler.
        /// </summary>
        public event D_onMicrophonePlugout onMicrophonePlugout
        {
            add
            {
                D_onMicrophonePlugout oldHandler, newHandler;
                D_onMicrophonePlugout curHandler = this.microphonePlugoutHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onMicrophonePlugout)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophonePlugout>(ref this.microphonePlugoutHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onMicrophonePlugout oldHandler, newHandler;
                D_onMicrophonePlugout curHandler = this.microphonePlugoutHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onMicrophonePlugout)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophonePlugout>(ref this.microphonePlugoutHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same pattern, over speakerPluginHandler.
        /// </summary>
        public event D_onSpeakerPlugin onSpeakerPlugin
        {
            add
            {
                D_onSpeakerPlugin oldHandler, newHandler;
                D_onSpeakerPlugin curHandler = this.speakerPluginHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSpeakerPlugin)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSpeakerPlugin>(ref this.speakerPluginHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onSpeakerPlugin oldHandler, newHandler;
                D_onSpeakerPlugin curHandler = this.speakerPluginHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSpeakerPlugin)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSpeakerPlugin>(ref this.speakerPluginHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same pattern, over speakerPlugoutHandler.
        /// </summary>
        public event D_onSpeakerPlugout onSpeakerPlugout
        {
            add
            {
                D_onSpeakerPlugout oldHandler, newHandler;
                D_onSpeakerPlugout curHandler = this.speakerPlugoutHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSpeakerPlugout)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSpeakerPlugout>(ref this.speakerPlugoutHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onSpeakerPlugout oldHandler, newHandler;
                D_onSpeakerPlugout curHandler = this.speakerPlugoutHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSpeakerPlugout)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSpeakerPlugout>(ref this.speakerPlugoutHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same pattern, over microphoneVolumeChangedHandler.
        /// </summary>
        public event D_onMicrophoneVolumeChanged onMicrophoneVolumeChanged
        {
            add
            {
                D_onMicrophoneVolumeChanged oldHandler, newHandler;
                D_onMicrophoneVolumeChanged curHandler = this.microphoneVolumeChangedHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onMicrophoneVolumeChanged)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophoneVolumeChanged>(ref this.microphoneVolumeChangedHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onMicrophoneVolumeChanged oldHandler, newHandler;
                D_onMicrophoneVolumeChanged curHandler = this.microphoneVolumeChangedHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onMicrophoneVolumeChanged)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophoneVolumeChanged>(ref this.microphoneVolumeChangedHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same pattern, over speakerVolumeChangedHandler.
        /// </summary>
        public event D_onSpeakerVolumeChanged onSpeakerVolumeChanged
        {
            add
            {
                D_onSpeakerVolumeChanged oldHandler, newHandler;
                D_onSpeakerVolumeChanged curHandler = this.speakerVolumeChangedHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSpeakerVolumeChanged)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSpeakerVolumeChanged>(ref this.speakerVolumeChangedHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onSpeakerVolumeChanged oldHandler, newHandler;
                D_onSpeakerVolumeChanged curHandler = this.speakerVolumeChangedHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSpeakerVolumeChanged)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSpeakerVolumeChanged>(ref this.speakerVolumeChangedHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Handle 0 means init never produced a handle or clearNative or the finalizer already ran;
        /// every public call throws after that instead of calling native code.
        /// </summary>
        private void checkStatus()
        {
            if (this.handle == 0)
            {
                // Thrown as a plain Exception, so callers cannot tell it apart from other failures
                // by type.
                throw new Exception("MAudioDevice 尚未初始化");
            }
        }

        /// <summary>
        /// audioHandle is expected to come from MAudio.getAudioHandle. Callbacks are assigned
        /// before init because the native side reads the struct during init.
        /// </summary>
        public MAudioDevice(int audioHandle)
        {
            // Each delegate is bound to this instance's method, so callbacks reach this object.
            // The int handle argument the native side passes back is not used by any of the
            // handlers.
            this.apiCB.onMicrophonePlugin = new imp_onMicrophonePlugin(OnMicrophonePlugin);
            this.apiCB.onMicrophonePlugout = new imp_onMicrophonePlugout(OnMicrophonePlugout);
            this.apiCB.onSpeakerPlugin = new imp_onSpeakerPlugin(OnSpeakerPlugin);
            this.apiCB.onSpeakerPlugout = new imp_onSpeakerPlugout(OnSpeakerPlugout);
            this.apiCB.onMicrophoneVolumeChanged = new imp_onMicrophoneVolumeChanged(OnMicrophoneVolumeChanged);
            this.apiCB.onSpeakerVolumeChanged = new imp_onSpeakerVolumeChanged(OnSpeakerVolumeChanged);

            // Init reads apiCB and writes the new handle into this.handle. If it leaves the handle
            // at 0, the object exists but every public method throws and the cleanup paths skip
            // uninit.
            CApi.avd_audiodevice_init(audioHandle, ref apiCB, ref this.handle);
            
            Trace.WriteLine(string.Format("MAudioDevice handle：{0}", this.handle));
        }

        /// <summary>
        /// The handle is zeroed before uninit so no later use sees a freed handle. Finalizers run
        /// on the finalizer thread, so uninit is called from there.
        /// </summary>
        ~MAudioDevice()
        {
            Trace.WriteLine(string.Format("~MAudioDevice handle：{0}", this.handle));
            if (this.handle != 0)
            {
                // The handle is copied to a local so it can be released after the field has
                // already been set to 0.
                int freeHandle = this.handle;
                this.handle = 0;
                CApi.avd_audiodevice_uninit(freeHandle);
            }
        }

        /// <summary>
        /// Sets handle to 0 afterwards so the finalizer does not uninit it a second time; calling
        /// clearNative again is a no-op.
        /// </summary>
        public void clearNative()
        {
            Trace.WriteLine(string.Format("MAudioDevice clearNative handle：{0}", this.handle));
            // This skips uninit when init never produced a handle or when the finalizer already
            // released it.
            if (this.handle != 0)
            {
                CApi.avd_audiodevice_uninit(this.handle);
            }
            // Reset even when the handle was already 0, so repeated calls stay harmless.
            this.handle = 0;
        }

        /** 本地麦克风列表 */
        public List<Device> getLocalMicrophones()
        {
            this.checkStatus();

            List<Device> result = new List<Device>();
            // Read once. Each index below is fetched in its own native call, so the count and the
            // entries can disagree if devices change in between.
            uint icount = CApi.avd_audiodevice_getMicrophoneCount(handle);
            // icount is uint, so this matches only 0; an empty list is returned, never null.
            if (icount <= 0)
            {
                return result;
            }

            for (uint n = 0; n < icount; ++n)
            {
                Device item = new Device();
                CDevice obj = new CDevice();
                // Fills obj in place for index n; the return value of the native call is not
                // checked.
                CApi.avd_audiodevice_getMicrophone(handle, n, ref obj);

                // Uses the converter defined on MVideo; the audio and video paths share the same
                // CDevice layout.
                MVideo.convertCDeviceToDevice(obj, ref item);
                //过滤fake_audio_device
                if (!item.name.Contains("fake_audio_device"))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /** 本地扬声器列表 */
        public List<Device> getLocalSpeakers()
        {
            this.checkStatus();

            List<Device> result = new List<Device>();
            // Same count-then-index pattern as getLocalMicrophones, with an empty list for a count
            // of 0.
            uint icount = CApi.avd_audiodevice_getSpeakerCount(handle);
            if (icount <= 0)
            {
                return result;
            }

            for (uint n = 0; n < icount; ++n)
            {
                Device item = new Device();
                CDevice obj = new CDevice();
                CApi.avd_audiodevice_getSpeaker(handle, n, ref obj);
                MVideo.convertCDeviceToDevice(obj, ref item);
                // Unlike the microphone list, no names are filtered here, so the result has
                // exactly icount entries.
                result.Add(item);
            }

            return result;
        }

        /** 当前使用的麦克风 */
        public Device getRecordingMicrophone()
        {
            this.checkStatus();

            // If the native call fills nothing, the converter receives a default CDevice, so the
            // result is a default-filled Device rather than null.
            Device result = new Device();
            CDevice obj = new CDevice();
            // The native call writes the current device into obj, and the native result code is
            // ignored.
            CApi.avd_audiodevice_getRecordingMicrophone(handle, ref obj);
            MVideo.convertCDeviceToDevice(obj, ref result);
            return result;
        }

        /** 设置当前使用的麦克风,不支持该调用时返回错误码-1002 */
        public int setRecordingMicrophone(string deviceId)
        {
            this.checkStatus();

            // Returns the native result code unchanged. Apart from checkStatus, no failure is
            // turned into an exception.
            return CApi.avd_audiodevice_setRecordingMicrophone(handle, deviceId);
        }

        /** 当前使用的扬声器 */
        public Device getPlayoutSpeaker()
        {
            this.checkStatus();

            Device result = new Device();
            CDevice obj = new CDevice();

            // Same pattern as getRecordingMicrophone, for the current playout device.
            CApi.avd_audiodevice_getPlayoutSpeaker(handle, ref obj);
            MVideo.convertCDeviceToDevice(obj, ref result);
            return result;
        }

        /** 设置当前使用的扬声器,不支持该调用时返回错误码-1002 */
        public int setPlayoutSpeaker(string deviceId)
        {
            this.checkStatus();

            // deviceId goes to native code as it stands; this method checks it neither for null
            // nor against the speaker list.
            return CApi.avd_audiodevice_setPlayoutSpeaker(handle, deviceId);
        }

        /** 获取话筒音量 */
        public uint getRecordingVolume()
        {
            this.checkStatus();

            // Returned exactly as the native side reports it, with no conversion.
            return CApi.avd_audiodevice_getRecordingVolume(handle);
        }

        /** 设置话筒音量,不支持该调用时返回错误码-1002 */
        public int setRecordingVolume(uint volume)
        {
            this.checkStatus();

            // No clamping here; any uint value is passed through, and the native code decides
            // whether it is valid.
            return CApi.avd_audiodevice_setRecordingVolume(handle, volume);
        }

        /** 获取扬声器音量 */
        public uint getPlayoutVolume()
        {
            this.checkStatus();

            // Same as getRecordingVolume, for the playout device.
            return CApi.avd_audiodevice_getPlayoutVolume(handle);
        }

        /** 设置扬声器音量,不支持该调用时返回错误码-1002 */
        public int setPlayoutVolume(uint volume)
        {
            this.checkStatus();

            // Passed through unclamped like setRecordingVolume, and the native code returns the
            // result.
            return CApi.avd_audiodevice_setPlayoutVolume(handle, volume);
        }

        /** 启动本地录制或播放 */
        public int recordPlayStart()
        {
            this.checkStatus();

            // The result code comes straight from native code; this class keeps no state about
            // whether recording or playback is running.
            return CApi.avd_audiodevice_recordPlayStart(handle);
        }

        /** 停止本地录制或播放 */
        public int recordPlayStop()
        {
            this.checkStatus();

            // Pairs with recordPlayStart. The native code decides what a stop without an earlier
            // start does.
            return CApi.avd_audiodevice_recordPlayStop(handle);
        }

        /** 播放语音 */
        public int playVoice(string file, Boolean loop)
        {
            this.checkStatus();

            // The file path and loop flag are forwarded unchanged; this method does not check that
            // the file exists.
            return CApi.avd_audiodevice_playVoice(handle, file, loop);
        }

        /** 停止播放语音 */
        public int stopVoice()
        {
            this.checkStatus();

            // Returns the native code as is, whether or not a voice is playing.
            return CApi.avd_audiodevice_stopVoice(handle);
        }

        /// <summary>
        /// Converts the native device to a managed Device before raising the event, so subscribers
        /// do not keep a reference into native memory. Nothing is converted when there is no
        /// subscriber.
        /// </summary>
        private void OnMicrophonePlugin(int handle, ref CDevice device)
        {
            // The local copy keeps a handler list that a concurrent remove empties between the
            // null check and the call from being invoked as null.
            var tmp = this.microphonePluginHandler;
            if (tmp != null)
            {
                Device item = new Device();
                MVideo.convertCDeviceToDevice(device, ref item);
                tmp(ref item);
            }
        }

        private void OnMicrophonePlugout(int handle, ref CDevice device)
        {
            // Same conversion as OnMicrophonePlugin, raised on the unplug handler list.
            if (this.microphonePlugoutHandler != null)
            {
                Device item = new Device();
                MVideo.convertCDeviceToDevice(device, ref item);
                this.microphonePlugoutHandler(ref item);
            }
        }

        private void OnSpeakerPlugin(int handle, ref CDevice device)
        {
            // Converts the native device and raises onSpeakerPlugin with the managed copy.
            if (this.speakerPluginHandler != null)
            {
                Device item = new Device();
                MVideo.convertCDeviceToDevice(device, ref item);
                this.speakerPluginHandler(ref item);
            }
        }

        private void OnSpeakerPlugout(int handle, ref CDevice device)
        {
            // Converts the native device and raises onSpeakerPlugout with the managed copy.
            if (this.speakerPlugoutHandler != null)
            {
                Device item = new Device();
                MVideo.convertCDeviceToDevice(device, ref item);
                this.speakerPlugoutHandler(ref item);
            }
        }

        /// <summary>
        /// Raised from the native callback thread; subscribers that update UI must marshal to the
        /// UI thread themselves.
        /// </summary>
        private void OnMicrophoneVolumeChanged(int handle, uint volume)
        {
            // Copied to a local for the same reason as in OnMicrophonePlugin.
            var tmp = this.microphoneVolumeChangedHandler;
            if (tmp != null)
            {
                tmp(volume);
            }
        }

        private void OnSpeakerVolumeChanged(int handle, uint volume)
        {
            // Forwards the volume unchanged to onSpeakerVolumeChanged subscribers.
            if (this.speakerVolumeChangedHandler != null)
            {
                this.speakerVolumeChangedHandler(volume);
            }
        }
    }
}
