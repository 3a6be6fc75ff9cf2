/*
 * Wraps the native fake video capturer. A caller creates a capturer handle, feeds it raw or
 * already-encoded frames, can ask whether it is running, attaches it to a video handle for preview
 * or publishing, and finally destroys it. Native start and stop notifications reach this object's
 * onStart and onStop events unless the caller supplies its own callbacks at creation. Static
 * helpers fill byte buffers and compute the byte size of a 4:2:0 frame.
 */
using System;
using System.Diagnostics;
using System.Linq;
using dorritix.avd.imp;
namespace dorritix.avd
{
	public class FakeVideo
	{
		public delegate bool D_onStart();
		public delegate void D_onStop();
		public event D_onStart onStart;
		public event D_onStop onStop;

		/// <summary>
		/// Filled in by the constructor. fakeVideoCapturer_create registers it in each slot that the
		/// caller's cb leaves empty, so OnStart and OnStop then raise onStart and onStop.
		/// </summary>
		AVDFakeVideo_Callback apiFakeCB;
		
		//create FakeCapturer
		public FakeVideo()
		{
			apiFakeCB.onStart = OnStart;
			apiFakeCB.onStop = OnStop;
		}

		~FakeVideo()
		{
			Trace.WriteLine(String.Format("~FakeVideo"));
		}

		public int fakeVideoCapturer_create(ref int videoCapturerHandle, uint fourFormat, int isScreen, ref AVDFakeVideo_Callback cb)
		{
			AVDFakeVideo_Callback reg = cb;
			// A callback set by the caller takes precedence; only a null slot falls back to this
			// object's handler.
			reg.onStart = cb.onStart ?? apiFakeCB.onStart;
			reg.onStop = cb.onStop ?? apiFakeCB.onStop;
			return imp.CApi.avd_fakeVideoCapturer_create(ref videoCapturerHandle, fourFormat, isScreen, ref  reg);
		}
		//input raw
		public int fakeVideoCapturer_inputCapturedFrame(int videoCapturerHandle, ulong timestamp_ns, uint format, int w, int h, byte[] data, int len, int rotation, bool mirror)
		{
			return imp.CApi.avd_fakeVideoCapturer_inputCapturedFrame(videoCapturerHandle, timestamp_ns, format,	w, h,	data, len, rotation,	mirror);
		}
		//input encoded
		public int fakeVideoCapturer_inputEncodedFrame(int videoCapturerHandle, ulong timestamp_ns, int w, int h, byte[] sample, int sample_size)
		{
			return imp.CApi.avd_fakeVideoCapturer_inputEncodedFrame(videoCapturerHandle, timestamp_ns,	   w,    h,	sample,	sample_size);
		}

		public bool fakeVideoIsRunning(int videoCapturerHandle)
		{
			return imp.CApi.avd_fakeVideoisRunning(videoCapturerHandle);
		}
		public int fakeVideoCapturer_destory(ref int videoCapturerHandle)
		{
			int res = imp.CApi.avd_fakeVideoCapturer_destory(videoCapturerHandle);
			// The handle is zeroed whatever the native result, so even after a failed destroy the
			// caller no longer holds the old handle.
			videoCapturerHandle = 0;
			return res;
		}

		//---功能方法
		public int video_previewLocalCameraWithFakeCapturer(int videoHandle, ref CCamera fakeDevice, int videoCapturerHandle, int renderHandle)
		{
			return imp.CApi.avd_video_previewLocalCameraWithFakeCapturer(videoHandle, ref fakeDevice,	videoCapturerHandle, renderHandle);
		}

		public int video_publishLocalCameraWithFakeCapturer(int videoHandle, ref CCamera fakeDevice, int videoCapturerHandle)
		{
			return imp.CApi.avd_video_publishLocalCameraWithFakeCapturer(videoHandle, ref fakeDevice,	videoCapturerHandle);
		}

		public static void memset(byte[] buf, byte val, int size, int istart) {
			// end is clamped to the buffer length so writing never runs past the array. For
			// example, a buffer of length 8 with istart 6 and size 10 writes only indices 6 and 7.
			int i, end = istart+size;
			int bufSize = buf.Length;
			if (end > bufSize) {
				end = bufSize;
			}
			for (i=istart; i < end; i++) {
				buf[i] = val;
			}
		}

		public static void setString(byte[] buf, string str) 
		{
			int bufSize = buf.Length;
			int size = str.Length;
			int i;
			// The string is cut to leave room for a zero byte: a buffer of 4 and "hello" stores
			// "hel" and then 0 at index 3. Each char keeps only its low 8 bits, and bytes after
			// the zero are left as they were.
			if (bufSize <= size) {
				size = bufSize - 1;
			}
			buf[size] = 0;
			for (i=0; i < size; i++) {
				buf[i] = (byte)str.ElementAt(i);
			}
		}
		/*
		 * YUV420P : YUV420planar YYYYYYYY UU VV
		 * I420=YUV420P : YUV420planar YYYYYYYY UU VV => YYYYYYYY VV UU,
		 * YUV420SP : YUV420SP YYYYYYYY VUVU
		 * NV21=YUV420SP : YUV420SP YYYYYYYY VUVU
		 * NV12 : YUV420SP YYYYYYYY UVUV
		 */
		public static int SizeOf(int w, int h)
		{
			// Luma takes w*h bytes, and each of the two chroma planes takes half the width by half
			// the height, rounded up. So w=5, h=3 gives 15 + 3*2*2 = 27, and w=4, h=4 gives 16 +
			// 2*2*2 = 24.
			return ( w * h + (w+1)/2*((h+1)/2)*2 );
		}

		private bool OnStart() {
			// Reports false when nobody has subscribed to onStart.
			return (onStart != null) && onStart();
		}
		private void OnStop() {
			if (onStop != null)
				onStop();
		}
	}
}
