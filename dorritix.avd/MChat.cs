/*
 * Wraps a room's native text-chat module. It sends public and private messages, raises events for
 * incoming ones, and reads message history. The constructor registers the two incoming-message
 * callbacks with the engine and allocates an unmanaged block that the history calls fill with
 * Message records. Each record read there, or received through a callback, becomes a cMessage
 * through converMsgStruc. The paged getters call the Inner getters repeatedly, and growing the
 * block also raises once_max_item, the page size they use. The finalizer frees the block, while
 * clearNative releases the native handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using dorritix.avd.imp;
namespace dorritix.avd
{
    /// <summary>
    /// 文字聊天
    /// </summary>
    public class MChat : MModule
    {
        /// <summary>
        /// The two callback delegates are stored in this field before the struct goes by reference
        /// to avd_chat_init, so they stay referenced as long as this object lives.
        /// </summary>
        private AVDChat_Callback apiCB;
        public delegate void D_onPublicMessage( cMessage message);
        public delegate void D_onPrivateMessage( cMessage message);
        /// <summary>
        /// 接到公聊消息时调用
        /// <param name="message">消息体</param>
        /// </summary>
        public event D_onPublicMessage onPublicMessage;

        /// <summary>
        /// 接到私聊消息时调用
        /// <param name="message">消息体</param>
        /// </summary>
        public event D_onPrivateMessage onPrivateMessage;

        /// <summary>
        /// Number of Message records the unmanaged block holds, and also the page size used by the
        /// paged getters. It starts at 20 and can only grow, through reinitPtBuff.
        /// </summary>
        private int once_max_item = 20;
        /// <summary>
        /// Upper bound on count in getPublicHistoryMessage and getPrivateHistoryMessage; a larger
        /// request is cut to this value.
        /// </summary>
        public int all_max_item = 1000;
        /// <summary>
        /// ptArray[0] holds the start address of the record block. pt points to a pointer-sized
        /// unmanaged cell holding a copy of that address, and pt is what the history calls receive.
        /// </summary>
        private IntPtr[] ptArray;
        private int msgSize;
        private IntPtr pt;

        /// <summary>
        /// 构造一个文字消息聊天模块对象。
        /// </summary>
        public MChat(Room room) : base(room, Type.chat)
        {

            this.apiCB.onPrivateMessage = new imp.imp_onPrivateMessage(this.OnPrivateMessage);
            this.apiCB.onPublicMessage = new imp.imp_onPublicMessage(this.OnPublicMessage);
            CApi.avd_chat_init(room.getHandle(), ref this.apiCB, ref this.handle);
            initPtBuff();
            System.Diagnostics.Trace.WriteLine($"MChat handle：{this.handle}");
        }

        ~MChat()
        {
            // Frees both unmanaged allocations; the native chat handle is released separately, by
            // clearNative.
            uninitPtBuff();
            System.Diagnostics.Trace.WriteLine($"~MChat handle：{this.handle}");
        }

        public override void clearNative()
        {
            System.Diagnostics.Trace.WriteLine($"MChat clearNative handle：{this.handle}");
            // The native module is released only while the handle is nonzero; base.clearNative
            // runs in either case.
            if(this.handle != 0)
            {
                CApi.avd_chat_uninit(this.handle);
            }
            base.clearNative();
        }

        /// <summary>
        /// 获取聊天模块对象。
        /// </summary>
        public static MChat getChat(Room room)
        {
            return (MChat)room.getModule(Type.chat);
        }

        /// <summary>
        /// 发送公聊消息。
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <returns></returns>
        public int sendPublicMessage(string message)
        {
            this.checkStatus();
            // The text is converted to UTF-8 bytes bounded by Utils.Max_Message, and the byte
            // length, not the character count, goes to the engine.
            byte[] utf8String = Utils.StrToUtf8ByteArray(message, Utils.Max_Message, false);
            return CApi.avd_chat_sendPublicMessage(this.handle, utf8String, (uint)utf8String.Length);
        }

        /// <summary>
        /// 发送私聊消息。
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="toId">指定的私聊接收者ID</param>
        public int sendPrivateMessage(string message, string toId)
        {
            this.checkStatus();
            byte[] utf8String = Utils.StrToUtf8ByteArray(message, Utils.Max_Message, false);
            return CApi.avd_chat_sendPrivateMessage(this.handle, utf8String, (uint)utf8String.Length, toId);
        }

        public void converMsgStruc(Message msg, ref cMessage cmsg)
        {
            cmsg.timestamp = msg.timestamp;
            cmsg.fromId = msg.fromId;
            // The whole byte field is decoded, so NUL characters such as zero padding are removed
            // from both the name and the text.
            cmsg.fromName = GetDefaultString(msg.fromName).Replace("\0", "");
            cmsg.message = GetDefaultString(msg.message).Replace("\0", "");
        }

        private void initPtBuff()
        {
            ptArray = new IntPtr[1];
            msgSize = Marshal.SizeOf(typeof(Message));
            // Room for once_max_item records laid back to back, msgSize bytes each; with the
            // initial 20, the block is 20 * msgSize bytes.
            ptArray[0] = Marshal.AllocHGlobal(msgSize * once_max_item);
            pt = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
            // Writes the block address into the cell at pt, so the engine gets a pointer to the
            // pointer.
            Marshal.Copy(ptArray, 0, pt, 1);
        }

        private void reinitPtBuff(int max_size)
        {
            // The block is replaced only when more records are asked for than it holds; a smaller
            // or equal request reuses it. Growing frees the old block, so records from an earlier
            // call must already be copied out.
            if(max_size > once_max_item)
            {
                uninitPtBuff();
                once_max_item = max_size;
                initPtBuff();
            }
        }

        private void uninitPtBuff()
        {
            Marshal.FreeHGlobal(ptArray[0]);
            Marshal.FreeHGlobal(pt);
            // Both pointers are zeroed after freeing, so no stale address stays in the fields.
            pt = IntPtr.Zero;
            ptArray[0] = IntPtr.Zero;
        }
        /// <summary>
        /// 获取公聊历史记录（最多50条）。
        /// </summary>
        /// <param name="latest">增序（从最旧到最新）或倒序（从最新到最旧）</param>
        /// <param name="beginIndex">记录的起始索引位置，比如获取最近记录，一般传0</param>
        /// <param name="count">一次获取的记录数量（最大50条）</param>
        public List<cMessage> getPublicHistoryMessageInner(bool latest, uint beginIndex, uint count)
        {
            this.checkStatus();
            List<cMessage> list = new List<cMessage>();
            if (count == 0)
                return list;
            // The buffer grows first to hold count records. count is passed by reference. The
            // engine replaces it with the number of records it actually wrote, which can be 0.
            reinitPtBuff((int)count);
            CApi.avd_chat_getPublicHistoryMessage(this.handle, latest, beginIndex, ref count, pt);
            if (count == 0)
                return list;

            for (int i = 0; i < count; ++i)
            {
                // Records sit back to back, one every msgSize bytes. Record i starts at i *
                // msgSize from the block start.
                Message msg = (Message)Marshal.PtrToStructure(IntPtr.Add(ptArray[0], i * msgSize), typeof(Message));
                cMessage cmsg = new cMessage();
                converMsgStruc(msg, ref cmsg);
                list.Add(cmsg);
            }
            return list;
        }

        /// <summary>
        /// 获取私聊历史记录（最多50条）。
        /// </summary>
        /// <param name="userId">用户的 userID</param>
        /// <param name="latest">增序（从最旧到最新）或倒序（从最新到最旧）</param>
        /// <param name="beginIndex">记录的起始索引位置，比如获取最近记录，一般传0</param>
        /// <param name="count">一次获取的记录数量（最大50条）</param>

        public List<cMessage> getPrivateHistoryMessageInner(string userId, bool latest, uint beginIndex, uint count)
        {
            this.checkStatus();
            List<cMessage> list = new List<cMessage>();
            if (count == 0)
                return list;
            // The buffer grows first to hold count records. count is replaced by the number of
            // records returned, and the loop below reads exactly that many.
            reinitPtBuff((int)count);
            CApi.avd_chat_getPrivateHistoryMessage(this.handle, userId, latest, beginIndex, ref count, pt);

            // When the engine returns 0 records, this loop runs zero times and the empty list is
            // returned.
            for (int i = 0; i < count; ++i)
            {
                Message msg = (Message)Marshal.PtrToStructure(IntPtr.Add(ptArray[0], i * msgSize), typeof(Message));
                cMessage cmsg = new cMessage();
                converMsgStruc(msg, ref cmsg);
                list.Add(cmsg);
            }
            return list;
        }

        /// <summary>
        /// 获取公聊历史记录。
        /// </summary>
        /// <param name="latest">增序（从最旧到最新）或倒序（从最新到最旧）</param>
        /// <param name="beginIndex">记录的起始索引位置，比如获取最近记录，一般传0</param>
        /// <param name="count">记录数量</param>
        public List<cMessage> getPublicHistoryMessage(bool latest, uint beginIndex, uint count)
        {
            uint bi = beginIndex;
            int result_count = 0;

            // A count of 1000 or more becomes all_max_item, so at most that many records are
            // gathered.
            if(count >= all_max_item)
            {
                count = (uint)all_max_item;
            }
            // Pages are fetched in the order latest asks for, once_max_item at a time.
            List<cMessage> list = getPublicHistoryMessageInner(latest, bi, (uint)once_max_item);
            result_count = list.Count();
            // If the first page already covers count, it is cut to count. For example, count 5
            // with a 20-record page keeps the first 5, and count 0 yields an empty list.
            if (result_count > count)
            {
                list.RemoveRange((int)count, (int)(result_count - count));
                return list;
            }
            // bi is the next record index to ask for, so bi - beginIndex is how many records have
            // been fetched so far.
            bi += (uint)result_count;

            // Stops when a page comes back empty or enough records have been fetched. Trace with
            // count 45 and page size 20: pages give 20, then 20, then 20 trimmed to the 5 still
            // missing, and 45 are returned.
            while(result_count > 0 && bi - beginIndex < count)
            {
                List<cMessage> temp = getPublicHistoryMessageInner(latest, bi, (uint)once_max_item);
                result_count = temp.Count();
                bi += (uint)result_count;

                if (list.Count() >= count)
                {
                    return list;
                }

                // notget_max is how many records are still missing. A page at least that large is
                // cut to it, and the list is then complete.
                int notget_max = (int)count - list.Count();

                if(temp.Count() >= notget_max)
                {
                    temp.RemoveRange(notget_max, temp.Count() - notget_max);
                    list.AddRange(temp);
                    return list;
                }

                list.AddRange(temp);
            }
            return list;
        }

         /// <summary>
        /// 获取私聊历史记录。
        /// </summary>
        /// <param name="userId">用户的 userID</param>
        /// <param name="latest">增序（从最旧到最新）或倒序（从最新到最旧）</param>
        /// <param name="beginIndex">记录的起始索引位置，比如获取最近记录，一般传0</param>
        /// <param name="count">记录数量</param>
        public List<cMessage> getPrivateHistoryMessage(string userId, bool latest, uint beginIndex, uint count)
        {
            uint bi = beginIndex;
            int result_count = 0;

            if (count >= all_max_item)
            {
                count = (uint)all_max_item;
            }

            // Same paging as getPublicHistoryMessage, with userId passed to every page request.
            List<cMessage> list = getPrivateHistoryMessageInner(userId, latest, bi, (uint)once_max_item);
            result_count = list.Count();
            if (result_count > count)
            {
                list.RemoveRange((int)count, (int)(result_count - count));
                return list;
            }
            bi += (uint)result_count;

            while (result_count > 0 && bi - beginIndex < count)
            {
                List<cMessage> temp = getPrivateHistoryMessageInner(userId, latest, bi, (uint)once_max_item);
                result_count = temp.Count();
                bi += (uint)result_count;
                

                
                if (list.Count >= count)
                {
                    return list;
                }

                int notget_max = (int)count - list.Count();

                if(temp.Count >= notget_max)
                {
                    temp.RemoveRange(notget_max, temp.Count - notget_max);
                    list.AddRange(temp);

                    return list;
                }

                list.AddRange(temp);
            }
            return list;
        }

        /// <summary>
        /// Decodes the whole array as UTF-8, zero bytes included; a null array makes
        /// Encoding.UTF8.GetString throw.
        /// </summary>
        public static string GetDefaultString(byte[] utf8String)
        {
            return Encoding.UTF8.GetString(utf8String);
        }
        private void OnPublicMessage(int handle, ref Message message)
        {
            // The native record is converted only when a handler is attached, and the handle
            // argument is not passed to subscribers.
            if (this.onPublicMessage != null)
            {
                cMessage msg = new cMessage();
                converMsgStruc(message, ref msg);

                this.onPublicMessage(msg);
            }
        }

        private void OnPrivateMessage(int handle, ref Message message)
        {
            if (this.onPrivateMessage != null)
            {
                cMessage msg = new cMessage();
                converMsgStruc(message, ref msg);
                this.onPrivateMessage(msg);
            }
        }
    }
}
