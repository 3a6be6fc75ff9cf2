/*
 * Exposes the native outgoing-user service as a lazily created singleton. The first instance()
 * call registers three callbacks with the native layer, and release() tears that registration
 * down. Each request method tags its native call with a new call id and returns the native result
 * code. Results come back through the private callbacks, which forward them to the matching public
 * events.
 */
using System;
using System.Diagnostics;

namespace dorritix.avd
{
	public class AVDOutgoing
	{
		/// <summary>
		/// Last call id handed out. generateCallId pre-increments it, so the first request gets 1
		/// and each later request of this instance gets the next number.
		/// </summary>
		uint callIdIdx = 0;
		/// <summary>
		/// Holds the delegates passed to avd_outgoing_init. Keeping them in a field keeps them
		/// reachable for as long as this instance is.
		/// </summary>
		dorritix.avd.imp.AVDOutgoing_Callback apiCB;
		public event onCreateOutgoingUser onCreateOutgoingUser;
		public event onDestoryOutgoingUser onDestoryOutgoingUser;
		public event onGetOutgoingUsers onGetOutgoingUsers;

		static private AVDOutgoing g_instance = null;
		private AVDOutgoing()
		{
			callIdIdx = 0;
			apiCB.onCreateOutgoingUser = OnCreateOutgoingUser;
			apiCB.onDestoryOutgoingUser = OnDestoryOutgoingUser;
			apiCB.onGetOutgoingUsers = OnGetOutgoingUsers;
			// A nonzero result throws before instance() can store the object, so g_instance stays
			// null and the next instance() call tries the init again.
			int res = imp.CApi.avd_outgoing_init(ref  apiCB);
			if (res != 0)
				throw new System.Exception(String.Format("AVDOutgoing 初始化失败, ret:{0}", res));
			Trace.WriteLine(String.Format("AVDOutgoing：{0}", this));
			
		}

		void checkStatus()
		{
			if (!isWorking())
			{
				throw new System.Exception("AVD引擎尚未初始化");
			}
		}

		uint generateCallId()
		{
			return ++callIdIdx;
		}

		static public AVDOutgoing instance()
		{
			if (g_instance == null)
				g_instance = new AVDOutgoing();

			return g_instance;
		}
		public void release()
		{
			imp.CApi.avd_outgoing_uninit();
			// Clearing the singleton makes the next instance() build a new object and run
			// avd_outgoing_init again.
			g_instance = null;

			Trace.WriteLine(String.Format("AVDOutgoing.release"));
		}

		public
		bool isWorking()
		{
			return 1 == imp.CApi.avd_engine_isWorking();
		}

		public int createOutgoingUser(string roomId, ref User user, string user_address, string loginName, string loginPass, string assist_address)
		{
			uint callId = generateCallId();
			// The return value is the native result code, not the call id; the outcome is reported
			// through onCreateOutgoingUser with its own callId argument.
			return imp.CApi.avd_outgoing_createOutgoingUser(ref callId, roomId, ref user, user_address, loginName, loginPass, assist_address);
		}
		public int destoryOutgoingUser(string roomId, string userid, string user_address)
		{
			uint callId = generateCallId();
			return imp.CApi.avd_outgoing_destoryOutgoingUser(ref callId, roomId, userid, user_address);
		}
		public int getOutgoingUsers(string roomId)
		{
			uint callId = generateCallId();
			return imp.CApi.avd_outgoing_getOutgoingUsers(ref callId, roomId);
		}

		private void OnCreateOutgoingUser(uint callId, int result, string roomId, string userid, string user_address)
		{
			// With no subscribers, the result reported by the native side is dropped.
			if (onCreateOutgoingUser != null)
				onCreateOutgoingUser(callId, result, roomId, userid, user_address);
		}
		private void OnDestoryOutgoingUser(uint callId, int result, string roomId, string userid, string user_address)
		{
			if (onDestoryOutgoingUser != null)
				onDestoryOutgoingUser(callId, result, roomId, userid, user_address);
		}
		private void OnGetOutgoingUsers(uint callId, int result
			, string roomId, IntPtr users, uint numOfItem)
		{
			// users is passed on unconverted, so handlers must read numOfItem items from that
			// native pointer themselves.
			if (onGetOutgoingUsers != null)
				onGetOutgoingUsers(callId, result, roomId, users, numOfItem);
		}


	}
}
