/*
 * Wraps the native recording module as a lazily created singleton that creates, selects media for,
 * stops, queries, lists and deletes recordings. The constructor fills a callback table with
 * private E_ handlers and registers it through CApi.avd_record_init. Every request first checks
 * that the AVD engine itself is working, so AVDEngine must be initialised before requests are
 * made, though not before instance() is called. Each request takes an id from a counter, returns
 * the native code, and later receives its result through an E_ handler that re-raises a public
 * event. release uninitialises the native module and drops the singleton so the next instance()
 * registers afresh.
 */
using System;
using dorritix.avd.imp;

namespace dorritix.avd
{
    public class AVDRecord
    {
        /// <summary>
        /// Separate from AVDEngine's counter, so a call id here can equal one issued there; it
        /// starts at 1 and is reset each time a new instance is created after release.
        /// </summary>
        UInt32 callIdIdx;
        AVDRecord_Callback apiCB;

        public event onCreateRecord onCreateRecord;
        public event onSelectMedia4Record onSelectMedia4Record;
        public event onCreateUserRecord onCreateUserRecord;
        public event onStopRecord onStopRecord;
        public event onRecordInfo onRecordInfo;
        public event onRecordInfos onRecordInfos;
        public event onDeleteRecord onDeleteRecord;

        private static AVDRecord g_instance;

        private AVDRecord()
        {
            callIdIdx = 0;
            apiCB.onCreateRecord = E_onCreateRecord;
            apiCB.onSelectMedia4Record = E_onSelectMedia4Record;
            apiCB.onCreateUserRecord = E_onCreateUserRecord;
            apiCB.onStopRecord = E_onStopRecord;
            apiCB.onRecordInfo = E_onRecordInfo;
            apiCB.onRecordInfos = E_onRecordInfos;
            apiCB.onDeleteRecord = E_onDeleteRecord;

            // Registration happens inside the constructor, so it runs once per created instance.
            int ret = CApi.avd_record_init(ref apiCB);
            // The exception escapes through instance() before g_instance is assigned, so the next
            // instance() call tries construction and native init again.
            if (ret != 0) throw new Exception(String.Format("AVDRecord 初始化失败, ret:{0}", ret));
            System.Diagnostics.Trace.WriteLine(String.Format("AVDRecord：{0}", this));
        }
        //当没有初始化时，抛出异常
        private void checkStatus()
        {
            if (!isWorking()) throw new Exception("AVD引擎尚未初始化");
        }
        private UInt32 generateCallId() { return ++callIdIdx; }

        //单例模式
        public static AVDRecord instance()
        {
            // Lazy creation with no locking; the first caller builds and registers the instance.
            if (g_instance == null)
            {
                g_instance = new AVDRecord();
            }
            return g_instance;
        }
        //销毁对象
        public void release()
        {
            // The native module is uninitialised before the reference is cleared, so a following
            // instance() builds a new object and calls avd_record_init again.
            CApi.avd_record_uninit();
            g_instance = null;
            System.Diagnostics.Trace.WriteLine(String.Format("AVDRecord.release"));
        }

        public bool isWorking()
        {
            // Asks for the engine's working state, not the record module's, so recording calls
            // depend on AVDEngine.initAsync having succeeded.
            return 1 == CApi.avd_engine_isWorking();
        }
        /** 创建录制
        @param [in, out] info  录制信息
        @return 错误码
        */
        public int createRecord(ref RecordInfo info)
        {
            checkStatus();
            uint callId = generateCallId();
            // RecordInfo goes by reference and may be changed by native code during this call; the
            // final result arrives in onCreateRecord.
            return CApi.avd_record_createRecord(ref callId, ref info);
        }
        /** 为录制选择媒体
         * 录制视频和录制音频完成后，调用此接口
         @param recordId 录制ID
         @param roomId 房间ID
         @param selectedVideo_deviceId 录制结束时发布的视频的设备ID
         @return 错误码
        */
        public int selectMedia4Record(string recordId, string roomId, string selectedVideo_deviceId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_record_selectMedia4Record(ref callId, recordId, roomId, selectedVideo_deviceId);
        }
        /** 为录制音频创建专属视频
         @param [in, out] info  录制信息
         @return 错误码
        */
        public int createUserRecord(ref RecordInfo info)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_record_createUserRecord(ref callId, ref info);
        }
        /** 停止所有录制项
         @param recordId 录制ID
         @return 错误码
        */
        public int stopRecord(string recordId)
        {
            checkStatus();
            uint callId = generateCallId();
            return CApi.avd_record_stopRecord(ref callId, recordId);
        }
        /** 获取某个录制项的信息
         @param recordId 录制ID
         @return 错误码
        */
        public int getRecordInfo(string recordId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_record_getRecordInfo(ref callId, recordId);
        }
        /** 获取录制列表
         @param begindex 起始条目
         @param ncount 请求条目数
         @param filter 过滤条件
         @return 错误码
        */
        public int findRecordInfos(UInt32 begindex, UInt32 ncount, string filter)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            // begindex and ncount pass unchanged to native code; the page comes back in
            // onRecordInfos with the total, start index, an unmanaged pointer to the items and
            // their count.
            return CApi.avd_record_findRecordInfos(ref callId, begindex, ncount, filter);
        }
        /** 删除录制项
         @param recordId 录制ID
         @return 错误码
        */
        public int deleteRecord(string recordId)
        {
            checkStatus();
            UInt32 callId = generateCallId();
            return CApi.avd_record_deleteRecord(ref callId, recordId);
        }
        //下面是回调函数
        private void E_onCreateRecord(int callId, int result, ref RecordInfo info)
        {
            // With no subscriber the result is dropped; every handler below uses the same null
            // check.
            if (onCreateRecord != null) onCreateRecord(callId, result, ref info);
        }
        private void E_onSelectMedia4Record(UInt32 callId, int result, string recordId, string selectedVideo_deviceId)
        {
            if (onSelectMedia4Record != null) onSelectMedia4Record(callId, result, recordId, selectedVideo_deviceId);
        }
        private void E_onCreateUserRecord(UInt32 callId, int result, ref RecordInfo info)
        {
            if (onCreateUserRecord != null) onCreateUserRecord(callId, result, ref info);
        }
        private void E_onStopRecord(UInt32 callId, int result, string recordId)
        {
            if (onStopRecord != null) onStopRecord(callId, result,  recordId);
        }
        private void E_onRecordInfo(UInt32 callId, int result, ref RecordInfo info)
        {
            if (onRecordInfo != null) onRecordInfo(callId, result,  ref info);
        }
        private void E_onRecordInfos(UInt32 callId, int result, UInt32 total, UInt32 begin, IntPtr items, UInt32 numOfItem)
        {
            // items stays a raw IntPtr here; subscribers must read numOfItem entries from it
            // themselves.
            if (onRecordInfos != null) onRecordInfos(callId, result,  total, begin, items, numOfItem);
        }
        private void E_onDeleteRecord(UInt32 callId, int result, string recordId)
        {
            if (onDeleteRecord != null) onDeleteRecord(callId, result, recordId);
        }
    }
}
