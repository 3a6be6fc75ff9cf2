/*
 * Serves as the base for a room's feature modules, which are built through createModule.
 * createModule picks the subclass for a Type and registers the new module with the room. Each
 * module keeps its room and that room's user manager, and forwards identity and owner lookups to
 * the manager. Those lookups throw while handle is zero, which is its value at construction and
 * after clearNative.
 */
using System;

namespace dorritix.avd
{
	public class MModule
	{
		public enum Type : int
		{
			chat = 0,//聊天
			audio = 1,//音频
			video = 2,//视频
			screen = 3,//屏幕共享
			localrecord = 4,//本地录制
			whiteboard = 5,//白板
			audioexport = 6// 音频文件转推
		}

		protected int handle = 0;
		protected Room room;
		protected MUserManager usermanager;
		protected Type type ;

		protected void checkStatus()
		{
			if (handle == 0)
			{
				throw new System.Exception("MModule 尚未初始化");
			}
		}

		protected MModule(Room aroom, Type atype)
		{
			room = aroom;
			type = atype;
			// The user manager is fetched once here, so later lookups go to the manager the room
			// returned when the module was made.
			usermanager = aroom.getUserManager();
		}

		public Type getType()
		{
			return type;
		}

		static public MModule createModule(Room room, Type type)
		{
			MModule m = null;
			switch (type)
			{
				case Type.chat:
					m = new MChat(room);
					break;
				case Type.audio:
					m = new MAudio(room);
					break;
				case Type.video:
					m = new MVideo(room);
					break;
				case Type.screen:
					m = new MScreen(room);
					break;
				case Type.localrecord:
					m = new MLocalrecord(room);
					break;
                case Type.whiteboard:
                    m = new MWhiteBoard(room);
                    break;
                case Type.audioexport:
                    m = new MAudioexport(room);
                    break;
			}
			// A Type with no case leaves m null, so nothing is added to the room and null is
			// returned.
			if (m != null)
			{
				room.addModule(m);
			}
			return m;
		}

		public bool isSelfUser(string userId)
		{
			checkStatus();
			return usermanager.isSelfUser(userId);
		}

		public bool isSelfDevice(string deviceId)
		{
			checkStatus();
			return usermanager.isSelfDevice(deviceId);
		}

		public string getOwnerId(string deviceId)
		{
			checkStatus();
			return usermanager.getOwnerId(deviceId);
		}

		public string getOwnerName(string deviceId)
		{
			checkStatus();
			return usermanager.getOwnerName(deviceId);
		}

		public virtual void clearNative()
		{
			handle = 0;
		}
	}
}
