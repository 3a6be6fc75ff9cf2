/*
 * Wraps the native whiteboard API for one Room. The constructor registers private handlers through
 * a callback record and gets a native handle, which every later call passes back. Public
 * operations run checkStatus and then forward to imp.CApi; board descriptions go out as fixed-size
 * UTF-8 buffers built by GetUtf8Bytes and come back through GetDefaultString. Native notifications
 * arrive at the private On* methods, which convert any board data and raise the matching public
 * event. clearNative releases the native side, and the finalizer only logs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;


namespace dorritix.avd
{
    //////////////////////////////////////////////////////////////////
    //
    //  白板模块API 接口类 
    //      MWhiteBoard
    //
    //  白板相关创建设置等操作 & 回调
    //      onCreateBoardNotify
    //      onRemoveBoardNotify
    //      onUpdateBoardNotify
    //      onShareBoardNotify
    //      onCloseBoardNotify
    //      onSaveBmpNotify 
    //
    //////////////////////////////////////////////////////////////////
    public class MWhiteBoard : MModule
    {
        /// <summary>
        /// Holds the handlers given to native code; this field references them for the object's
        /// lifetime, keeping those delegates reachable while the instance lives.
        /// </summary>
        private imp.MWhiteBoard_Callback apiCB;
        /// <summary>
        /// Each event is raised by its matching private On* handler; with no subscriber the
        /// notification is dropped.
        /// </summary>
        public event D_onCreateBoardNotify onCreateBoardNotify;
        public event D_onRemoveBoardNotify onRemoveBoardNotify;
        public event D_onUpdateBoardNotify onUpdateBoardNotify;
        public event D_onShareBoardNotify onShareBoardNotify;
        public event D_onCloseBoardNotify onCloseBoardNotify;
        public event D_onSaveBmpNotify onSaveBmpNotify;

        /// <summary>
        /// apiCB is filled before avd_whitebord_init because the init call receives it by ref; the
        /// handle written back by that call is the one every method here forwards.
        /// </summary>
        public MWhiteBoard(Room room) : base(room, MModule.Type.whiteboard)
        {
            apiCB.onCloseBoardNotify = OnCloseBoardNotify;
            apiCB.onCreateBoardNotify = OnCreateBoardNotify;
            apiCB.onRemoveBoardNotify = OnRemoveBoardNotify;
            apiCB.onSaveBmpNotify = OnSaveBmpNotify;
            apiCB.onShareBoardNotify = OnShareBoardNotify;
            apiCB.onUpdateBoardNotify = OnUpdateBoardNotify;
            imp.CApi.avd_whitebord_init(room.getHandle(), ref apiCB, ref handle);
            Trace.WriteLine(String.Format("MWhiteboard handle：{0}", this.handle));
        }

        /// <summary>
        /// Only writes a trace line; releasing the native whiteboard is left to clearNative.
        /// </summary>
        ~MWhiteBoard()
        {
            Trace.WriteLine(String.Format("~MWhiteBoard handle：{0}", this.handle));
        }

        public int getWhiteboardHandle()
        {
            return handle;
        }

        public override void clearNative()
        {
            Trace.WriteLine(String.Format("MWhiteBoard clearNative handle：{0}", this.handle));
            // Skips avd_whitebord_uninit when the handle is 0, then always lets the base class
            // finish its own cleanup.
            if (handle != 0)
            {
                imp.CApi.avd_whitebord_uninit(handle);
            }
            base.clearNative();
        }

        /** get MWhiteBoard from room */
        public static MWhiteBoard getWhiteboard(Room room)
        {
            // The cast throws InvalidCastException if the room's whiteboard slot holds another
            // module type; a null module comes back as null.
            return (MWhiteBoard)room.getModule(MModule.Type.whiteboard);
        }

        /** 创建白板 */
        public int createBoard(Whiteboard wb)
        {
            // checkStatus runs before the board is copied into fixed buffers, and the native call
            // gets the filled struct by ref.
            checkStatus();
            TWhiteboard twb = new TWhiteboard();
            twb.Init();
            convertWhiteboard2C(wb, ref twb);
            return imp.CApi.avd_createBoard(handle, ref twb);
        }

        /** 共享白板 */
        public int shareBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_shareBoard(handle, id);
        }

        /** 移除白板 */
        public int removeBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_removeBoard(handle, id);
        }

        ///** 关闭白板 */
        public int closeBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_closeBoard(handle, id);
        }

        ///** 更新白板信息 */
        public int updateBoard(string id, Whiteboard wb)
        {
            checkStatus();
            TWhiteboard twb = new TWhiteboard();
            twb.Init();
            convertWhiteboard2C(wb, ref twb);
            // The target board is chosen by id, while wb's own boardId is also copied into twb.
            return imp.CApi.avd_updateBoard(handle, id, twb);
        }


        /** 设置白板背景 */
        public int setBackground(string id, string filepathname)
        {
            checkStatus();
            // Returns -1 without calling native code when either string is null or empty;
            // checkStatus has already run by then.
            if (string.IsNullOrEmpty(filepathname) || string.IsNullOrEmpty(id))
                return -1;
            return imp.CApi.avd_setBackground(handle, id, filepathname);
        }

        /** 设置白板背景 */
        public int setBackground(string id, char r, char g, char b, char a)
        {
            checkStatus();
            // This overload has no empty-id check and passes the four colour components straight
            // through.
            return imp.CApi.avd_setBackground(handle, id, r, g, b, a);
        }

        /** 设置白板宽度 */
        public int setWidth(string id, int width)
        {
            checkStatus();
            return imp.CApi.avd_setWidth(handle, id, width);
        }

        /** 设置白板高度 */
        public int setHeight(string id, int height)
        {
            checkStatus();
            return imp.CApi.avd_setHeight(handle, id, height);
        }

        /** 将白板绑定到窗口 */
        public int attachBoard(string id, uint winid)
        {
            checkStatus();
            return imp.CApi.avd_attachBoard(handle, id, winid);
        }

        /** 解绑白板绑定到窗口 */
        public int detachBoard(string id)
        {
            checkStatus();
            return imp.CApi.avd_detachBoard(handle, id);
        }

        /// <summary>
        /// Decodes up to the first zero byte, as Utils.GetUtf8String does, so the zero padding of
        /// the fixed buffer does not stay in board ids, owner ids and titles.
        /// </summary>
        public static string GetDefaultString(byte[] utf8String)
        {
            return Utils.GetUtf8String(utf8String);
        }

        /// <summary>
        /// Always returns exactly max bytes, zero-padded; a longer UTF-8 encoding is cut, e.g. max
        /// 5 with "héllo" (6 bytes, é takes 2) keeps "héll", and a cut can split a multi-byte
        /// character, since max 2 with "hé" keeps 0x68 0xC3.
        /// </summary>
        public static byte[] GetUtf8Bytes(string str, int max)
        {
            // A non-positive max yields a single zero byte whatever str holds; a null or empty str
            // yields max zero bytes.
            if (max <= 0)
            {
                Trace.WriteLine(String.Format("GetUtf8Bytes erro ,max = {0}", max));
                return new byte[1];
            }
            else if (string.IsNullOrEmpty(str))
                return new byte[max];
            byte[] ret = new byte[max];
            byte[] strbytes = Encoding.UTF8.GetBytes(str);
            // Copies the shorter of the two lengths, so a string that exactly fills the buffer
            // leaves no trailing zero byte.
            int len = ret.Length > strbytes.Length ? strbytes.Length : ret.Length;
            Array.Copy(strbytes, ret, len);
            return ret;
        }

        public void convertWhiteboard2C(Whiteboard wb, ref TWhiteboard cwb)
        {
            // Text fields get 128-byte buffers except ownId, which gets Utils.Max_UserId bytes;
            // numeric fields and window ids are copied unchanged.
            cwb.boardId = GetUtf8Bytes(wb.boardId, 128);
            cwb.ownId = GetUtf8Bytes(wb.ownId, Utils.Max_UserId);
            cwb.title = GetUtf8Bytes(wb.title, 128);
            cwb.description = GetUtf8Bytes(wb.description, 128);
            cwb.filenamebkg = GetUtf8Bytes(wb.filenamebkg, 128);
            cwb.displayheight = wb.displayheight;
            cwb.displaywidth = wb.displaywidth;
            cwb.height = wb.height;
            cwb.width = wb.width;
            cwb.wndid = wb.wndid;
            cwb.parentid = wb.parentid;
            cwb.toolbar = wb.toolbar;
            cwb.clr.setColor(wb.clr.r, wb.clr.g, wb.clr.b, wb.clr.a);
        }

        public void convertWhiteboard2Csharp(TWhiteboard cwb, ref Whiteboard wb)
        {

            // Each fixed buffer is decoded only up to its first zero byte, so the padding added by
            // GetUtf8Bytes does not come back.
            wb.boardId = GetDefaultString(cwb.boardId);
            wb.ownId = GetDefaultString(cwb.ownId);
            wb.title = GetDefaultString(cwb.title);
            wb.description = GetDefaultString(cwb.description);
            wb.filenamebkg = GetDefaultString(cwb.filenamebkg);

            wb.displayheight = cwb.displayheight;
            wb.displaywidth = cwb.displaywidth;
            wb.height = cwb.height;
            wb.width = cwb.width;
            wb.wndid = cwb.wndid;
            wb.parentid = cwb.parentid;
            wb.toolbar = cwb.toolbar;
            wb.clr.setColor(cwb.clr.r, cwb.clr.g, cwb.clr.b, cwb.clr.a);
        }

        /** 获取白板列表 */
        public List<Whiteboard> getWhiteBoards()
        {
            checkStatus();
            List<Whiteboard> retWBs = new List<Whiteboard>();
            if (this.handle == 0)
                throw new Exception("视频模块尚未初始化");
            // Count is unsigned, so the <= 0 test only catches 0; it is read once, and boards are
            // then fetched by index 0 to count - 1 into fresh structs.
            uint count = imp.CApi.avd_getWhiteBoardCount(this.handle);
            if (count <= 0)
                return retWBs;
            for (uint i = 0; i < count; ++i)
            {
                TWhiteboard cwb = new TWhiteboard();
                Whiteboard wb = new Whiteboard();
                imp.CApi.avd_getWhiteBoard(this.handle, i, ref cwb);
                convertWhiteboard2Csharp(cwb, ref wb);
                retWBs.Add(wb);
            }
            return retWBs;
        }


        /** 获取共享的白板列表 */
        public List<Whiteboard> getSharedWhiteBoards()
        {
            checkStatus();
            List<Whiteboard> retWBs = new List<Whiteboard>();
            if (this.handle == 0)
                throw new Exception("视频模块尚未初始化");
            // Same index walk as getWhiteBoards, but over the shared-board count and accessor.
            uint count = imp.CApi.avd_getSharedWhiteCount(this.handle);
            if (count <= 0)
                return retWBs;
            for (uint i = 0; i < count; ++i)
            {
                TWhiteboard cwb = new TWhiteboard();
                Whiteboard wb = new Whiteboard();
                imp.CApi.avd_getSharedWhiteBoard(this.handle, i, ref cwb);
                convertWhiteboard2Csharp(cwb, ref wb);
                retWBs.Add(wb);
            }
            return retWBs;
        }

        public void redrawallannotaiton()
        {
            // Unlike the other operations, this one does not run checkStatus before forwarding the
            // handle.
            imp.CApi.avd_redrawall(handle);
        }

        /// <summary>
        /// Passes the native handle and board id through unchanged to subscribers.
        /// </summary>
        private void OnCloseBoardNotify(int handle, string bid)
        {
            if (onCloseBoardNotify != null)
                onCloseBoardNotify(handle, bid);
        }

        /// <summary>
        /// The board is converted before the subscriber check, so conversion runs even when nobody
        /// listens; share and update handlers follow the same order.
        /// </summary>
        private void OnCreateBoardNotify(int handle, TWhiteboard board)
        {
            Whiteboard wb = new Whiteboard();
            convertWhiteboard2Csharp(board, ref wb);
            if (onCreateBoardNotify != null)
                onCreateBoardNotify(handle, wb);
        }

        private void OnRemoveBoardNotify(int handle, string bid)
        {
            if (onRemoveBoardNotify != null)
                onRemoveBoardNotify(handle, bid);
        }

        private void OnSaveBmpNotify(int handle, int ret, string filename)
        {
            if (onSaveBmpNotify != null)
                onSaveBmpNotify(handle, ret, filename);
        }

        private void OnShareBoardNotify(int handle, TWhiteboard board)
        {
            Whiteboard wb = new Whiteboard();
            convertWhiteboard2Csharp(board, ref wb);
            if (onShareBoardNotify != null)
                onShareBoardNotify(handle, wb);
        }

        private void OnUpdateBoardNotify(int handle, TWhiteboard board)
        {
            Whiteboard wb = new Whiteboard();
            convertWhiteboard2Csharp(board, ref wb);
            if (onUpdateBoardNotify != null)
                onUpdateBoardNotify(handle, wb);
        }

        /// <summary>
        /// Public event signatures receive the converted Whiteboard, not the native TWhiteboard.
        /// </summary>
        public delegate void D_onCloseBoardNotify(int handle, string bid);
        public delegate void D_onCreateBoardNotify(int handle, Whiteboard board);
        public delegate void D_onRemoveBoardNotify(int handle, string bid);
        public delegate void D_onSaveBmpNotify(int handle, int ret, string filename);
        public delegate void D_onShareBoardNotify(int handle, Whiteboard board);
        public delegate void D_onUpdateBoardNotify(int handle, Whiteboard board);
    }

}
