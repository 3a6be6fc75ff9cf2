/*
 * Tests camera preview, publishing, subscribing and switching, fake-capturer video, local
 * recording, statistics, renders and video devices, each inside a joined Window. Several tests
 * compare w.calls, a list of strings describing attach, detach, bitrate and subscribe steps,
 * against an exact expected sequence, clearing it first when only later steps matter. The
 * fake-capturer tests follow a fixed order: create the capturer with a callback struct, publish or
 * preview with its handle, push frames, unpublish, then destroy. Frame content never matters, only
 * buffer length and declared format, so zeroed buffers are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using dorritix.avd;
using dorritix.avd.imp;
using Xunit;

namespace AVDTest.Tests
{
    // 摄像头的预览、发布、订阅与切换，导入视频，录制，状态，渲染与视频设备（MVideo、MVideoDevice、FakeVideo、VideoRender、MLocalrecord）。
    public class VideoTests
    {
        /// <summary>
        /// Joins device ids with commas, so both the set of cameras and their order are checked
        /// with one string compare.
        /// </summary>
        static string Ids(IEnumerable<Camera> cams) { return string.Join(",", cams.Select(c => c.videodevice.device.id)); }

        [Fact]
        public void PreviewAndUnpreview_DefaultCameraIntoRender1()
        {
            using (Window w = Window.Join())
            {
                Assert.Equal(0, w.mvideo.previewLocalCamera(w.render1));
                Assert.Equal(0, w.mvideo.unpreviewLocalCamera());
                // A null render gives Err_Null_Pointer; a render whose native handle was cleared
                // gives Err_Invalid_Arg.
                Assert.Equal(ErrorCode.Err_Null_Pointer, w.mvideo.previewLocalCamera(null));
                w.render2.clearNative();
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.mvideo.previewLocalCamera(w.render2));
            }
        }

        [Fact]
        public void PublishLocalCamera_WithDescriptionAttachedToRender1()
        {
            using (Window w = Window.Join())
            {
                Assert.Equal(0, w.PublishLocalCamera());
                Camera pub = w.mvideo.getPublishedCameras().Single();
                Assert.Equal("fddfdfdfdf辅导费大方点", pub.videodevice.description);
                Assert.Equal("Stand-in Camera 1", pub.videodevice.device.name);
                Assert.Equal("camera_1", w._came.videodevice.device.id);
                // Publishing attaches the camera to render1 and then applies bitrate and quality,
                // in that order.
                Assert.Equal(new[] { "attach camera_1 render1 0", "bitrate 0", "quality 0" }, w.calls);
                Assert.True(w.musers.getSelfUser().status.isCameraOn());
                // Publishing a second time while the camera is already published returns
                // Err_Duplicate_Publish.
                Assert.Equal(ErrorCode.Err_Duplicate_Publish, w.PublishLocalCamera());
            }
        }

        [Fact]
        public void UnpublishLocalCamera_DetachesRender1()
        {
            using (Window w = Window.Join())
            {
                w.PublishLocalCamera();
                // calls is cleared so the assert below sees only the steps taken by the unpublish.
                w.calls.Clear();
                Assert.Equal(0, w.mvideo.unpublishLocalCameraAsync());
                Assert.Equal(new[] { "detach render1 0" }, w.calls);
                Assert.Empty(w.mvideo.getPublishedCameras());
                // A second unpublish returns Err_Wrong_Status because nothing is published.
                Assert.Equal(ErrorCode.Err_Wrong_Status, w.mvideo.unpublishLocalCameraAsync());
            }
        }

        [Fact]
        public void RtspInvite_CameraSubscribedIntoRender2()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                // The invited user's camera is subscribed first, then attached to render2, and
                // only after that does the subscribe result arrive; the user's audio is also
                // published.
                Assert.Equal(new[] { "subscribed rtsp_user1_rtsp 0", "attach rtsp_user1_rtsp render2 0", "subscribe rtsp_user1_rtsp 0" }, w.calls);
                Assert.Equal("rtsp://camera.invalid:554/stream", w._came.videodevice.description);
                Assert.Equal("rtsp_user1_rtsp", Ids(w.mvideo.getSubsrcibedCameras()));
                Assert.Equal("rtsp_user1", w.maudio.getPubAudioUsers().Single().userId);

                w.calls.Clear();
                // Destroying the outgoing user detaches render2 and drops the subscription without
                // any explicit unsubscribe.
                AVDOutgoing.instance().destoryOutgoingUser(w.roomId, "rtsp_user1", "");
                w.rtsp_user.userId = null;
                Assert.Equal(new[] { "detach render2 0" }, w.calls);
                Assert.Empty(w.mvideo.getSubsrcibedCameras());
            }
        }

        [Fact]
        public void SwitchCamera_PublishedAndDefaultMoveToOtherCamera()
        {
            using (Window w = Window.Join())
            {
                w.PublishLocalCamera();
                // Button_switch
                List<Camera> cams = w.videoDevice.getLocalCameras();
                Camera device = w.videoDevice.getDefaultCamera();
                Camera other = cams.First(c => c.videodevice.device.id != device.videodevice.device.id);
                // A switch moves both the default camera and the published camera to the other
                // device.
                Assert.Equal(0, w.mvideo.switchLocalCamera(device.videodevice.device.id, other.videodevice.device.id));

                Assert.Equal("camera_2", w.videoDevice.getDefaultCamera().videodevice.device.id);
                Assert.Equal("camera_2", Ids(w.mvideo.getPublishedCameras()));
                // Switching to an unknown device returns Err_Not_Found, and camera_2 stays in
                // place.
                Assert.Equal(ErrorCode.Err_Not_Found, w.mvideo.switchLocalCamera("camera_2", "nothing"));
            }
        }

        [Fact]
        public void SwitchMirror_Flips()
        {
            using (Window w = Window.Join())
            {
                Assert.Equal(0, w.mvideo.switchMirror());
                // Each call toggles the mirror, so two calls end where they started, and each
                // returns 0.
                Assert.Equal(0, w.mvideo.switchMirror());
            }
        }

        [Fact]
        public void Record_LastPublishedCameraThenStopAll()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                string recordid = Guid.NewGuid().ToString();
                int result = 0;
                // Record_click, first click
                Assert.Equal(0, w.mlocal.createRecorder("D:/RecordSelfVideo.mp4", recordid, ref result, true));
                // _came here is the subscribed remote camera from RtspInvite, which can be
                // selected as the recorder's video.
                Assert.Equal(0, w.mlocal.selectVideo4Recorder(recordid, w._came.videodevice.device.id));
                Assert.Equal(0, w.mlocal.selectAllAudio4Recorder(recordid));
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.mlocal.createRecorder("D:/again.mp4", recordid, ref result, true));
                // second click
                Assert.Equal(0, w.mlocal.stopRecorderAll());
                // stopRecorderAll removes every recorder, so stopping this id afterwards returns
                // Err_Not_Found.
                Assert.Equal(ErrorCode.Err_Not_Found, w.mlocal.stopRecorder(recordid));
            }
        }

        [Fact]
        public void LocalRecordExtras_OneUserWithoutMeStopOneAndCache()
        {
            using (Window w = Window.Join())
            {
                int len = 30;
                Assert.Equal(0, w.mlocal.createRecorder("a.mp4", "r1", ref len, true));
                // createRecorder writes back through the ref argument: 30 goes in and 60 comes
                // out.
                Assert.Equal(60, len);
                Assert.Equal(0, w.mlocal.selectAudio4Recorder("r1", "test_001"));
                Assert.Equal(ErrorCode.Err_Not_Found, w.mlocal.selectAudio4Recorder("r1", "nobody"));
                // No camera is published or subscribed in this test, and selecting camera_1 as
                // video returns Err_Not_Found.
                Assert.Equal(ErrorCode.Err_Not_Found, w.mlocal.selectVideo4Recorder("r1", "camera_1"));
                Assert.Equal(0, w.mlocal.selectAllAudioWithoutMe4Recorder("r1"));
                // An empty file path is rejected with Err_Invalid_Arg.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.mlocal.createRecorder("", "r2", ref len, true));
                Assert.Equal(0, w.mlocal.createRecorderWithStreamOut(new AVDmlocalrecord_Callback(), "r3", 0));
                // stopRecorder removes only r1, so a repeat stop of r1 returns Err_Not_Found.
                Assert.Equal(0, w.mlocal.stopRecorder("r1"));
                Assert.Equal(ErrorCode.Err_Not_Found, w.mlocal.stopRecorder("r1"));
            }
        }

        [Fact]
        public void Status_RoomAndPublishedCameraStats()
        {
            using (Window w = Window.Join())
            {
                // The codec priority is set before publishing, so the published camera's stats
                // report h264.
                Window.Engine().setOption(EngineOption.eo_video_codec_priority, "h264");
                w.PublishLocalCamera();
                w.mchat.sendPublicMessage("hello");
                // Button_status
                RoomStats rs = w.room.getRoomStats();
                List<MediaStats> mss = w.mvideo.getPublishedCameras().Select(c => w.room.getMediaStats(c.videodevice.device.id)).ToList();
                // The expected bytes_sent of 5 matches the five bytes of "hello", the only message
                // sent.
                Assert.Equal(5, rs.netstats.bytes_sent);
                Assert.Equal("video", mss.Single().media_type);
                Assert.Equal("h264", mss[0].codec_name);
                // A camera that is not published gets stats with an empty media_type instead of an
                // error.
                Assert.Equal("", w.room.getMediaStats("camera_2").media_type);
            }
        }

        /// <summary>
        /// Returns a zero-filled buffer; the callee only checks its length against the declared
        /// format.
        /// </summary>
        static byte[] Frame(int size) { return new byte[size]; }

        [Fact]
        public void ImportAndStopFakeVideo_CapturerRunsThenStops()
        {
            using (Window w = Window.Join())
            {
                var events = new List<string>();
                FakeVideo fakeVideoModule = new FakeVideo();
                AVDFakeVideo_Callback fakeCallback = new AVDFakeVideo_Callback();
                int fakeVideoHandle = 0;
                // Button_import_Click
                fakeCallback.onStart += () => { events.Add("start"); return true; };
                fakeCallback.onStop += () => events.Add("stop");
                Assert.Equal(0, fakeVideoModule.fakeVideoCapturer_create(ref fakeVideoHandle, VideoFormat.FOURCC_I420, 0, ref fakeCallback));
                // initFakeCame；内存先清零（AllocHGlobal 不清零，Mono 读到非 UTF-8 字节会抛异常）
                IntPtr camptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CCamera)));
                Marshal.Copy(new byte[Marshal.SizeOf(typeof(CCamera))], 0, camptr, Marshal.SizeOf(typeof(CCamera)));
                CCamera fakeCame = (CCamera)Marshal.PtrToStructure(camptr, typeof(CCamera));
                Marshal.FreeHGlobal(camptr);
                // Init runs on the zeroed copy before the id and the fixed-size name are written;
                // setString fills the name field.
                fakeCame.Init();
                fakeCame.videodevice.device.id = "fake1234567890";
                FakeVideo.setString(fakeCame.videodevice.device.name, "fake_name_01");
                // Publishing with the fake handle fires onStart, and the capturer then reports
                // running.
                Assert.Equal(0, fakeVideoModule.video_publishLocalCameraWithFakeCapturer(w.mvideo.getMvideoHandle(), ref fakeCame, fakeVideoHandle));
                Assert.Equal(new[] { "start" }, events);
                Assert.True(fakeVideoModule.fakeVideoIsRunning(fakeVideoHandle));
                Assert.Equal("fake_name_01", w.mvideo.getPublishedCameras().Single().videodevice.device.name);

                // Refresh_Time：24BG 的 640x480 帧
                Assert.Equal(0, fakeVideoModule.fakeVideoCapturer_inputCapturedFrame(fakeVideoHandle, 0, VideoFormat.FOURCC_24BG, 640, 480, Frame(640 * 480 * 3), 640 * 480 * 3, 180, true));
                Assert.Equal(640, w.room.getMediaStats("fake1234567890").frame_width);

                // Button_stopfake_Click
                Assert.Equal(0, w.mvideo.unpublishLocalCameraWithDeviceIdAsync(fakeCame.videodevice.device.id));
                // Destroy fires onStop and writes 0 back into the handle, after the camera has
                // been unpublished.
                Assert.Equal(0, fakeVideoModule.fakeVideoCapturer_destory(ref fakeVideoHandle));
                Assert.Equal(new[] { "start", "stop" }, events);
                Assert.Equal(0, fakeVideoHandle);
                Assert.Empty(w.mvideo.getPublishedCameras());
                // Keeps fakeCallback and the delegates it holds from being collected before this
                // point, while the capturer can still call them.
                GC.KeepAlive(fakeCallback);

                // 回调结构留空时，FakeVideo 的 onStart、onStop 事件触发
                FakeVideo byEvents = new FakeVideo();
                byEvents.onStart += () => { events.Add("event start"); return true; };
                byEvents.onStop += () => events.Add("event stop");
                AVDFakeVideo_Callback empty = new AVDFakeVideo_Callback();
                // The callback struct passed here is empty, so start and stop are expected to
                // arrive through the FakeVideo instance's own events.
                byEvents.fakeVideoCapturer_create(ref fakeVideoHandle, VideoFormat.FOURCC_I420, 0, ref empty);
                byEvents.video_publishLocalCameraWithFakeCapturer(w.mvideo.getMvideoHandle(), ref fakeCame, fakeVideoHandle);
                byEvents.fakeVideoCapturer_destory(ref fakeVideoHandle);
                Assert.Equal(new[] { "start", "stop", "event start", "event stop" }, events);
                GC.KeepAlive(byEvents);
            }
        }

        [Fact]
        public void FakeFrames_CheckedAgainstFormatAndRunning()
        {
            using (Window w = Window.Join())
            {
                FakeVideo fake = new FakeVideo();
                int handle = 0;
                // The onStart lambda reads this local, so setting it to false later makes the
                // capturer refuse to start.
                bool start = true;
                AVDFakeVideo_Callback cb = new AVDFakeVideo_Callback();
                cb.onStart += () => start;
                fake.fakeVideoCapturer_create(ref handle, VideoFormat.FOURCC_I420, 0, ref cb);
                // I420 stores 1.5 bytes per pixel, 460800 for 640 by 480, against 921600 for 24BG;
                // this length is used as the I420 frame size below.
                int i420 = FakeVideo.SizeOf(640, 480);
                // Frames pushed before preview has started the capturer return Err_Wrong_Status.
                Assert.Equal(ErrorCode.Err_Wrong_Status, fake.fakeVideoCapturer_inputCapturedFrame(handle, 0, VideoFormat.FOURCC_I420, 640, 480, Frame(i420), i420, 0, false));

                CCamera cam = new CCamera();
                cam.videodevice.device.id = "fake_preview";
                Assert.Equal(0, fake.video_previewLocalCameraWithFakeCapturer(w.mvideo.getMvideoHandle(), ref cam, handle, w.render1.nativeHandle()));
                Assert.True(fake.fakeVideoIsRunning(handle));
                Assert.Equal(0, fake.fakeVideoCapturer_inputCapturedFrame(handle, 0, VideoFormat.FOURCC_I420, 640, 480, Frame(i420), i420, 0, false));
                // Refresh_Time 的合成帧按 I420 大小，却标为 24BG：比其格式短
                Assert.Equal(ErrorCode.Err_Invalid_Arg, fake.fakeVideoCapturer_inputCapturedFrame(handle, 0, VideoFormat.FOURCC_24BG, 640, 480, Frame(i420), i420, 0, false));
                // A raw frame declared as MJPG is refused even though its buffer is the same
                // length as an accepted I420 frame.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, fake.fakeVideoCapturer_inputCapturedFrame(handle, 0, VideoFormat.FOURCC_MJPG, 640, 480, Frame(i420), i420, 0, false));
                Assert.Equal(0, fake.fakeVideoCapturer_inputEncodedFrame(handle, 0, 640, 480, Frame(100), 100));
                // An encoded frame with a declared length of 0 is refused, even though the buffer
                // itself holds one byte.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, fake.fakeVideoCapturer_inputEncodedFrame(handle, 0, 640, 480, Frame(1), 0));
                fake.fakeVideoCapturer_destory(ref handle);

                start = false;
                fake.fakeVideoCapturer_create(ref handle, VideoFormat.FOURCC_I420, 0, ref cb);
                fake.video_previewLocalCameraWithFakeCapturer(w.mvideo.getMvideoHandle(), ref cam, handle, w.render1.nativeHandle());
                // With onStart returning false, preview leaves the capturer not running.
                Assert.False(fake.fakeVideoIsRunning(handle));
                fake.fakeVideoCapturer_destory(ref handle);
                GC.KeepAlive(cb);
            }
        }

        [Fact]
        public void VideoExtras_DefaultPublishRemoteCommandsAndRenders()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                MVideo mvideo = w.mvideo;
                // With no argument, publishLocalCameraAsync publishes the default camera,
                // camera_1.
                Assert.Equal(0, mvideo.publishLocalCameraAsync());
                Assert.True(mvideo.isCameraPublished("camera_1"));
                // Previewing a second device into render1 and then unpreviewing it works while
                // camera_1 stays published.
                Assert.Equal(0, mvideo.previewLocalCameraWithDevice("camera_2", w.render1));
                Assert.Equal(0, mvideo.unpreviewLocalCamera("camera_2", w.render1));

                // A remote command unpublishes the invited user's camera; publishing it again
                // returns Err_Duplicate_Publish the second time, and a local camera id is not
                // found by the remote unpublish.
                Assert.Equal(0, mvideo.remotecmdUnpublishCamera("rtsp_user1_rtsp"));
                Assert.False(mvideo.isCameraPublished("rtsp_user1_rtsp"));
                Camera rtspCam = w.videoDevice.getRemoteCameras("rtsp_user1").Single();
                Assert.Equal(0, mvideo.remotecmdPublishCamera(rtspCam));
                Assert.Equal(ErrorCode.Err_Duplicate_Publish, mvideo.remotecmdPublishCamera(rtspCam));
                Assert.Equal(ErrorCode.Err_Not_Found, mvideo.remotecmdUnpublishCamera("camera_1"));
                // The subscription survives the remote unpublish and republish.
                Assert.Equal("rtsp_user1_rtsp", Ids(mvideo.getSubsrcibedCameras()));

                Assert.Equal(0, mvideo.detachRenderWithDeviceId("rtsp_user1_rtsp"));
                // Once the render is detached from this device, a second detach returns
                // Err_Not_Found.
                Assert.Equal(ErrorCode.Err_Not_Found, mvideo.detachRenderWithDeviceId("rtsp_user1_rtsp"));

                Assert.Equal(0, w.render1.updateSize());
                Assert.Equal(0, w.render1.setScalingType(AVDScalingType.Scale_Aspect_Fit));
                // A scaling value outside the enum is refused, and createRender with a zero handle
                // returns null.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.render1.setScalingType((AVDScalingType)5));
                Assert.Null(VideoRender.createRender(IntPtr.Zero));
            }
        }

        [Fact]
        public void VideoDevices_CapabilitiesDefaultAndRemote()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                MVideoDevice d = w.videoDevice;
                Assert.Equal("Stand-in Camera 2", d.getLocalCameras()[1].videodevice.device.name);
                Assert.Equal(CameraType.back_c, d.getLocalCameras()[1].type);
                // camera_2 lists two capabilities and an unknown id lists none;
                // setCaptureCapability accepts 1280x720 and refuses 1920x1080 for camera_1.
                Assert.Equal(2, d.getCameraCapabilities("camera_2").Count);
                Assert.Empty(d.getCameraCapabilities("nothing"));
                Assert.Equal(0, d.setCaptureCapability("camera_1", new CameraCapability { width = 1280, height = 720, maxFPS = 30 }));
                Assert.Equal(ErrorCode.Err_Video_NotSupportResolution, d.setCaptureCapability("camera_1", new CameraCapability { width = 1920, height = 1080, maxFPS = 30 }));
                Assert.Equal(0, d.setDefaultCamera("camera_2"));
                Assert.Equal("camera_2", d.getDefaultCamera().videodevice.device.id);
                Assert.Equal(ErrorCode.Err_Not_Found, d.setDefaultCamera("nothing"));
                // Remote cameras are looked up by owner user id; an unknown user yields an empty
                // list.
                Assert.Equal("rtsp_user1_rtsp", Ids(d.getRemoteCameras("rtsp_user1")));
                Assert.Empty(d.getRemoteCameras("nobody"));
            }
        }
    }
}
