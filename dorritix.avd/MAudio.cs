/*
 * Wraps a native audio module for one room. The constructor fills a callback record with six
 * private handlers and asks CApi for a handle. Each public method runs checkStatus and then passes
 * that handle to one CApi call. Native callbacks arrive in the private On* methods, which forward
 * them to the public events. Opening or closing the microphone, and subscribing or unsubscribing,
 * only report whether the request was accepted; the real outcome comes later through an event. The
 * shared handle is released in clearNative, but only when it is non-zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using dorritix.avd.imp;

namespace dorritix.avd
{
    /// <summary>
    /// A room-bound audio module that builds on MModule with Type.audio. Callers subscribe to the
    /// events below and then use the methods, which act on the native handle obtained in the
    /// constructor.
    /// </summary>
    public class MAudio : MModule
    {
        private AVDAudio_Callback apiCB; // 注：apiCB对象必须是MAudio对象的字段（不能是局部变量），避免被C#垃圾回收器回收

        // 事件

        /** 麦克风状态变化通知 */
        public delegate void D_onMicrophoneStatusNotify(DeviceStatus status, string deviceId);
        /** 音量强度事件通知 */
        public delegate void D_onAudioLevelMonitorNotify(ref AudioInfo info);
        /** 本地麦克风开启响应函数 
         *结果，0:成功
        */
        public delegate void D_onOpenMicrophoneResult(int result);
        /** 本地麦克风关闭响应函数 
         *结果，0:成功
        */
        public delegate void D_onCloseMicrophoneResult(int result);
        /**订阅成功
        *@param result	0	成功
        *1	失败
        *@param uid 对端用户ID
        */
        public delegate void D_onSubscribeResult(int result, string uid);
        /**取消成功，如果没有订阅就直接调用取消订阅返回成功
        *@param result	0	成功
        *@param uid 对端设备ID
        */
        public delegate void D_onUnsubscribeResult(int result, string uid);

        /// <summary>
        /// Backing fields for the six custom events. They are null while no handler is attached.
        /// The event accessors replace them as whole delegates rather than changing them in place,
        /// so a copy read by a callback stays consistent.
        /// </summary>
        private D_onMicrophoneStatusNotify microphoneStatusNotifyHandler;
        private D_onAudioLevelMonitorNotify audioLevelMonitorNotifyHandler;
        private D_onOpenMicrophoneResult openMicrophoneResultHandler;
        private D_onCloseMicrophoneResult closeMicrophoneResultHandler;
        private D_onSubscribeResult subscribeResultHandler;
        private D_onUnsubscribeResult unsubscribeResultHandler;

        /// <summary>
        /// Lock-free add/remove: build a new combined delegate from the current one, then install
        /// it only if the field has not changed meanwhile. If two threads add at once, one
        /// CompareExchange loses, gets the other thread's value back, and loops to combine again,
        /// so neither handler is lost.
        /// </summary>
        public event D_onMicrophoneStatusNotify onMicrophoneStatusNotify
        {
            add
            {
                D_onMicrophoneStatusNotify oldHandler, newHandler;
                D_onMicrophoneStatusNotify curHandler = this.microphoneStatusNotifyHandler;
                do
                {
                    oldHandler = curHandler;
                    // Delegate.Combine with a null oldHandler simply returns value, so the first
                    // subscriber needs no special case.
                    newHandler = (D_onMicrophoneStatusNotify)System.Delegate.Combine(oldHandler, value);
                    // CompareExchange returns the value the field held before the call. The loop
                    // ends only when that value equals oldHandler, meaning the swap really
                    // happened.
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophoneStatusNotify>(ref this.microphoneStatusNotifyHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onMicrophoneStatusNotify oldHandler, newHandler;
                D_onMicrophoneStatusNotify curHandler = this.microphoneStatusNotifyHandler;
                do
                {
                    oldHandler = curHandler;
                    // Delegate.Remove removes the last occurrence of value. If value is absent,
                    // oldHandler comes back unchanged. If it was the only handler, the result is
                    // null.
                    newHandler = (D_onMicrophoneStatusNotify)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onMicrophoneStatusNotify>(ref this.microphoneStatusNotifyHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap add/remove loop as onMicrophoneStatusNotify, applied to the audio
        /// level handler.
        /// </summary>
        public event D_onAudioLevelMonitorNotify onAudioLevelMonitorNotify
        {
            add
            {
                D_onAudioLevelMonitorNotify oldHandler, newHandler;
                D_onAudioLevelMonitorNotify curHandler = this.audioLevelMonitorNotifyHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onAudioLevelMonitorNotify)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onAudioLevelMonitorNotify>(ref this.audioLevelMonitorNotifyHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onAudioLevelMonitorNotify oldHandler, newHandler;
                D_onAudioLevelMonitorNotify curHandler = this.audioLevelMonitorNotifyHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onAudioLevelMonitorNotify)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onAudioLevelMonitorNotify>(ref this.audioLevelMonitorNotifyHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern; delivers the asynchronous result of openMicrophoneAsync.
        /// </summary>
        public event D_onOpenMicrophoneResult onOpenMicrophoneResult
        {
            add
            {
                D_onOpenMicrophoneResult oldHandler, newHandler;
                D_onOpenMicrophoneResult curHandler = this.openMicrophoneResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onOpenMicrophoneResult)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onOpenMicrophoneResult>(ref this.openMicrophoneResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onOpenMicrophoneResult oldHandler, newHandler;
                D_onOpenMicrophoneResult curHandler = this.openMicrophoneResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onOpenMicrophoneResult)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onOpenMicrophoneResult>(ref this.openMicrophoneResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern; delivers the asynchronous result of closeMicrophoneAsync.
        /// </summary>
        public event D_onCloseMicrophoneResult onCloseMicrophoneResult
        {
            add
            {
                D_onCloseMicrophoneResult oldHandler, newHandler;
                D_onCloseMicrophoneResult curHandler = this.closeMicrophoneResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onCloseMicrophoneResult)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onCloseMicrophoneResult>(ref this.closeMicrophoneResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onCloseMicrophoneResult oldHandler, newHandler;
                D_onCloseMicrophoneResult curHandler = this.closeMicrophoneResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onCloseMicrophoneResult)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onCloseMicrophoneResult>(ref this.closeMicrophoneResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern; fires with the result of subscribeAudioAsync for one user
        /// id.
        /// </summary>
        public event D_onSubscribeResult onSubscribeResult
        {
            add
            {
                D_onSubscribeResult oldHandler, newHandler;
                D_onSubscribeResult curHandler = this.subscribeResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSubscribeResult)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSubscribeResult>(ref this.subscribeResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onSubscribeResult oldHandler, newHandler;
                D_onSubscribeResult curHandler = this.subscribeResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onSubscribeResult)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onSubscribeResult>(ref this.subscribeResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern; fires with the result of unsubscribeAudioAsync for one
        /// user id.
        /// </summary>
        public event D_onUnsubscribeResult onUnsubscribeResult
        {
            add
            {
                D_onUnsubscribeResult oldHandler, newHandler;
                D_onUnsubscribeResult curHandler = this.unsubscribeResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onUnsubscribeResult)System.Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onUnsubscribeResult>(ref this.unsubscribeResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                D_onUnsubscribeResult oldHandler, newHandler;
                D_onUnsubscribeResult curHandler = this.unsubscribeResultHandler;
                do
                {
                    oldHandler = curHandler;
                    newHandler = (D_onUnsubscribeResult)System.Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<D_onUnsubscribeResult>(ref this.unsubscribeResultHandler, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// The callback slots must be filled before avd_audio_init, because apiCB is passed to it
        /// by ref. avd_audio_init writes the native handle into this.handle, and every later method
        /// depends on that value.
        /// </summary>
        public MAudio(Room room) : base(room, Type.audio)
        {
            // Each slot wraps one private On* method. The delegates live inside apiCB for the life
            // of this object.
            apiCB.onMicrophoneStatusNotify = new imp_onMicrophoneStatusNotify(OnMicrophoneStatusNotify);
            apiCB.onAudioLevelMonitorNotify = new imp_onAudioLevelMonitorNotify(OnAudioLevelMonitorNotify);
            apiCB.onOpenMicrophoneResult = new imp_onOpenMicrophoneResult(OnOpenMicrophoneResult);
            apiCB.onCloseMicrophoneResult = new imp_onCloseMicrophoneResult(OnCloseMicrophoneResult);
            apiCB.onSubscribeResult = new imp_onSubscribeAudioResult(OnSubscribeResult);
            apiCB.onUnsubscribeResult = new imp_onUnsubscribeAudioResult(OnUnsubscribeResult);

            // No result is checked here. If init leaves handle at zero, clearNative skips uninit,
            // and getPubAudioUsers and getSubAudioUsers will throw.
            CApi.avd_audio_init(room.getHandle(), ref apiCB, ref this.handle);

            Trace.WriteLine(string.Format("MAudio handle：{0}", this.handle));
        }

        /// <summary>
        /// The finalizer only logs. Native release happens in clearNative, so that must be called
        /// explicitly.
        /// </summary>
        ~MAudio()
        {
            Trace.WriteLine(string.Format("~MAudio handle：{0}", this.handle));
        }

        /// <summary>
        /// Returns the raw native handle, which is zero when no init result was written.
        /// </summary>
        public int getAudioHandle()
        {
            return this.handle;
        }

        /// <summary>
        /// Releases the native audio module and then lets the base class do its own cleanup.
        /// </summary>
        public override void clearNative()
        {
            Trace.WriteLine(string.Format("MAudio clearNative handle：{0}", this.handle));
            // A zero handle means init produced nothing, so there is nothing to uninit.
            if (this.handle != 0)
            {
                CApi.avd_audio_uninit(this.handle);
            }

            // Runs after avd_audio_uninit, so the base cleanup happens once the audio side is
            // released.
            base.clearNative();
        }

        // 静态函数

        public static MAudio getAudio(Room room)
        {
            // Looks up the room's module registered under Type.audio. A null result stays null
            // through the cast; a module of another class would throw InvalidCastException.
            return (MAudio)room.getModule(Type.audio);
        }

        // 音频接口

        /** 打开麦克风
         * 调用openMicrophoneAsync后，不要马上调用getLocalMicrophoneStatus函数获取麦克风状态,
         *  需要监听onMicrophoneStatusNotify回调获取最终打开麦克风是否成功
         *
         * @return 返回0表示接口调用成功，其他表示调用接口失败
         *
         * 调用状态：
         * idle => opening => opened
         * 还有出错流程
         */
        public int openMicrophoneAsync()
        {
            // checkStatus runs before every native call in this class; its rules come from
            // MModule. A zero return means only that the open request was accepted.
            this.checkStatus();
            return CApi.avd_audio_openMicrophone(handle);
        }

        /** 关闭麦克风
         * 调用closeMicrophoneAsync后，不要马上调用getLocalMicrophoneStatus函数获取状态
         *  需要监听getLocalMicrophoneStatus获取最终结果
         *
         * @return 返回0表示接口调用成功，其他表示调用接口失败
         */
        public int closeMicrophoneAsync()
        {
            // As with opening, a zero return means only that the request was accepted.
            // onCloseMicrophoneResult reports the outcome.
            this.checkStatus();
            return CApi.avd_audio_closeMicrophone(handle);
        }

        /** 获取麦克风的状态 */
        public DeviceStatus getMicrophoneStatus()
        {
            // Returns the status the native side holds right now, which may still be a
            // transitional value during an open or close.
            this.checkStatus();
            return CApi.avd_audio_getMicrophoneStatus(handle);
        }

        /** 静音麦克风 */
        public int muteMicrophone()
        {
            // Muting is a separate control from opening and closing the microphone; the device
            // state is unaffected.
            this.checkStatus();
            return CApi.avd_audio_muteMicrophone(handle);
        }

        /** 取消静音麦克风 */
        public int unmuteMicrophone()
        {
            this.checkStatus();
            return CApi.avd_audio_unmuteMicrophone(handle);
        }

        /** 获取麦克风是否静音 */
        public bool isMuteMicrophone()
        {
            // Reports the mute flag set by muteMicrophone and unmuteMicrophone.
            this.checkStatus();
            return CApi.avd_audio_ismuteMicrophone(handle);
        }

        /** 静音扬声器 */
        public int muteSpeaker()
        {
            // Speaker mute controls playback, independently of the microphone calls above.
            this.checkStatus();
            return CApi.avd_audio_muteSpeaker(handle);
        }

        /** 取消静音扬声器 */
        public int unmuteSpeaker()
        {
            this.checkStatus();
            return CApi.avd_audio_unmuteSpeaker(handle);
        }

        /** 获取扬声器是否静音 */
        public bool isMuteSpeaker()
        {
            this.checkStatus();
            return CApi.avd_audio_ismuteSpeaker(handle);
        }

        /** 获取远端麦克风状态（收到该命令后，需要用户团队自行处理动作） */
        public DeviceStatus getRemoteMicrophoneStatus(string userId)
        {
            // userId names the remote user whose microphone state is queried.
            this.checkStatus();
            return CApi.avd_audio_getRemoteMicrophoneStatus(handle, userId);
        }

        /** 远端执行打开麦克风动作 */
        public int remotecmdOpenMicrophone(string userId)
        {
            // Sends a command telling the remote user identified by userId to open their
            // microphone. The return value says only whether the command was issued.
            this.checkStatus();
            return CApi.avd_audio_remotecmdOpenMicrophone(handle, userId);
        }

        /** 远端执行关闭麦克风动作 */
        public int remotecmdCloseMicrophone(string userId)
        {
            // Counterpart of remotecmdOpenMicrophone, asking the remote user to close their
            // microphone.
            this.checkStatus();
            return CApi.avd_audio_remotecmdCloseMicrophone(handle, userId);
        }

        /** 订阅音频
         * 调用subscribeAudioAsync后，不要马上调用isAudioSubscribed函数，
         *  需要监听onSubscribeResult接口返回值
         *
         * @return 返回0表示接口调用成功，其他表示调用接口失败
         */
        public int subscribeAudioAsync(string uid)
        {
            // uid is the remote user whose audio is requested. The final result arrives through
            // onSubscribeResult with the same uid.
            this.checkStatus();
            return CApi.avd_audio_subscribe(handle, uid);
        }

        /**取消订阅音频
         * 调用unsubscribeAudioAsync后，不要马上调用isAudioSubscribed函数，
         *  需要监听onUnsubscribeResult接口返回值
         *
         * @return 返回0表示接口调用成功，其他表示调用接口失败
         */
        public int unsubscribeAudioAsync(string uid)
        {
            // The result arrives through onUnsubscribeResult with the same uid.
            this.checkStatus();
            return CApi.avd_audio_unsubscribe(handle, uid);
        }

        /** 获取推送音频的用户个数 */
        public uint getPubAudioUsersCount()
        {
            // Number of users currently publishing audio; getPubAudioUsers iterates over this same
            // count.
            this.checkStatus();
            return CApi.avd_audio_getPubAudioUsersCount(handle);
        }

        /** 获取订阅音频的用户个数 */
        public uint getSubAudioUsersCount()
        {
            // Number of users whose audio is subscribed; getSubAudioUsers iterates over this same
            // count.
            this.checkStatus();
            return CApi.avd_audio_getSubAudioUsersCount(handle);
        }

        /** 获取推送音频时所有的用户 */
        public List<TUserId> getPubAudioUsers()
        {
            // Builds the list by first asking for the count and then fetching each user by index
            // from 0 to count - 1.
            this.checkStatus();

            List<TUserId> ret = new List<TUserId>();

            // Without a native handle, the index calls below would have nothing to read from, so
            // this throws instead.
            if (this.handle == 0)
            {
                throw new Exception("视频模块尚未初始化");
            }
            uint nTotal = CApi.avd_audio_getPubAudioUsersCount(this.handle);
            // nTotal is unsigned, so this only catches zero, which yields an empty list rather
            // than null.
            if (nTotal <= 0)
            {
                return ret;
            }

            // Example: with nTotal = 3, indices 0, 1 and 2 are fetched, and the list keeps that
            // index order.
            for (uint n = 0; n < nTotal; ++n)
            {
                TUserId id = new TUserId();
                // A fresh TUserId is filled by ref for each index, so every entry in ret holds its
                // own value.
                CApi.avd_audio_getPubAudioUserByIndex(this.handle, n, ref id);
                ret.Add(id);
            }
            return ret;

        }

        /** 获取订阅音频的所有用户 */
        public List<TUserId> getSubAudioUsers()
        {
            // Mirror of getPubAudioUsers for subscribed users, using the subscribed count and the
            // subscribed by-index call.
            this.checkStatus();

            List<TUserId> ret = new List<TUserId>();

            if (this.handle == 0)
            {
                throw new Exception("视频模块尚未初始化");
            }
            // Zero subscribed users gives an empty list.
            uint nTotal = CApi.avd_audio_getSubAudioUsersCount(this.handle);
            if (nTotal <= 0)
            {
                return ret;
            }

            for (uint n = 0; n < nTotal; ++n)
            {
                TUserId id = new TUserId();
                // Fills one TUserId per index, appended in index order.
                CApi.avd_audio_getSubdAudioUserByIndex(this.handle, n, ref id);
                ret.Add(id);
            }
            return ret;
        }

        /** 获取某个用户的音频是否推送 */
        public bool isAudioPublished(string uid)
        {
            this.checkStatus();

            // Asks the native side whether uid is currently publishing audio.
            return CApi.avd_audio_isAudioPublished(this.handle, uid);
        }

        /** 获取某个用户的是否订阅音频 */
        public bool isAudioSubscribed(string uid)
        {
            this.checkStatus();

            // Meant to be read after onSubscribeResult or onUnsubscribeResult has fired, not right
            // after the async call.
            return CApi.avd_audio_isAudioSubscribed(this.handle, uid);
        }

        /** 监控本地话筒和所有远端用户音量
         * 开启后，音量会通过回调onAudioLevelMonitorNotify 返回
         *
         * @return 0:success
         */
        public int monitorAudioLevel()
        {
            this.checkStatus();

            // Starts level reports, which are delivered through OnAudioLevelMonitorNotify to
            // onAudioLevelMonitorNotify.
            return CApi.avd_audio_monitorAudioLevel(this.handle);
        }

        /**停止监控本地话筒和所有远端用户音量
         *
         * @return 0:success
         */
        public int unmonitorAudioLevel()
        {
            this.checkStatus();

            // Stops the reports started by monitorAudioLevel.
            return CApi.avd_audio_unmonitorAudioLevel(this.handle);
        }

        /**获取监控相关设置是否开启
        *
        * @return false:关闭 true:开启
        */
        public bool ismonitorAudioLevel()
        {
            this.checkStatus();

            // Reports whether level monitoring is currently on.
            return CApi.avd_audio_ismonitorAudioLevel(this.handle);
        }

        // AudioCallback
        private void OnMicrophoneStatusNotify(int handle, DeviceStatus status, string deviceId)
        {
            // The handler is copied into a local first, so a concurrent remove between the null
            // check and the call cannot make the call hit null. The native handle argument is not
            // used.
            var tmp = this.microphoneStatusNotifyHandler;
            if (tmp != null)
            {
                tmp(status, deviceId);
            }
        }

        private void OnAudioLevelMonitorNotify(int handle, ref CAudioInfo info)
        {
            // Conversion work is done only when someone is listening; with no handler, the native
            // data is ignored.
            var tmp = this.audioLevelMonitorNotifyHandler;
            if (tmp != null)
            {
                // Builds a managed AudioInfo from the native CAudioInfo, using new lists so the
                // handler never touches native buffers.
                AudioInfo audio = new AudioInfo();
                audio.levels = new List<int>();
                audio.userids = new List<string>();

                audio.input_level = info.input_level;
                audio.output_level = info.output_level;
                // count decides how many user/level pairs are read below. userids and levels
                // always end up with exactly count entries each.
                audio.count = info.count;

                // Example: with count = 2, slots 0 and 1 of userids and levels[0] and levels[1]
                // are read, and the two lists stay aligned by index.
                for (int i = 0; i < info.count; i++)
                {
                    // User ids are packed into one char array in fixed 40-char slots, so slot i
                    // starts at i*40; for example, user 2 spans chars 80..119. An id shorter than
                    // 40 chars is cut at its first NUL, dropping the slot's padding.
                    string name = new string(info.userids, i * Utils.Max_UserId, Utils.Max_UserId).Split('\0')[0];
                    // levels[i] belongs to the user decoded from slot i, so both lists are filled
                    // in the same order.
                    int level = info.levels[i];
                    audio.userids.Add(name);
                    audio.levels.Add(level);
                }
                // audio is passed by ref, so changes one handler makes are visible to later
                // handlers in the same invocation list.
                tmp(ref audio);
            }
        }

        private void OnOpenMicrophoneResult(int handle, int result)
        {
            // Forwards the open result code, where 0 means success. The native handle argument is
            // dropped.
            if (this.openMicrophoneResultHandler != null)
            {
                this.openMicrophoneResultHandler(result);
            }
        }

        private void OnCloseMicrophoneResult(int handle, int result)
        {
            // Forwards the close result code, where 0 means success.
            if (this.closeMicrophoneResultHandler != null)
            {
                this.closeMicrophoneResultHandler(result);
            }
        }

        private void OnSubscribeResult(int handle, int result, string uid)
        {
            // Forwards the subscribe result, where 0 means success and 1 means failure, together
            // with the remote uid.
            if (this.subscribeResultHandler != null)
            {
                this.subscribeResultHandler(result, uid);
            }
        }

        private void OnUnsubscribeResult(int handle, int result, string uid)
        {
            // Forwards the unsubscribe result with its uid. Unsubscribing a user that was never
            // subscribed reports success.
            if (this.unsubscribeResultHandler != null)
            {
                this.unsubscribeResultHandler(result, uid);
            }
        }
    }
}
