/*
 * Drives the microphone, audio subscription, audio controls, audio devices and audio export
 * through a joined Window and checks results, statuses and exported chunks. Each test relies on
 * result handlers having run by the time the Async call returns, since it asserts straight after
 * the call. RtspInvite brings in rtsp_user1 as the remote publisher; with automatic audio
 * subscription on, that user is subscribed at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorritix.avd;
using Xunit;

namespace AVDTest.Tests
{
    // 打开、关闭麦克风，订阅音频，音频控制、音频设备与音频导出（MAudio、MAudioDevice、MAudioexport）。
    public class AudioTests
    {
        /// <summary>
        /// Projects a user-id list to plain strings so it can be compared against string arrays.
        /// </summary>
        static List<string> Ids(List<TUserId> ids) { return ids.Select(i => i.userId).ToList(); }

        [Fact]
        public void OpenMicrophone_PublishesAndExportsUserAudio()
        {
            using (Window w = Window.Join())
            {
                var opened = new List<int>();
                // The handler is attached before the call, so the list shows whether the result
                // fired during openMicrophoneAsync.
                w.maudio.onOpenMicrophoneResult += opened.Add;
                Assert.Equal(0, w.maudio.openMicrophoneAsync());
                Assert.Equal(new[] { 0 }, opened);
                Assert.Equal(DeviceStatus.ds_published, w.maudio.getMicrophoneStatus());
                Assert.True(w.maudio.isAudioPublished("test_001"));
                // Opening the microphone also exports the local user's audio: one chunk recorded
                // as user, sample rate, channels and byte length.
                Assert.Equal(new[] { "test_001 16000 1 320" }, w.exported);
                // fs holds exactly the bytes of that one exported chunk.
                Assert.Equal(320, w.fs.Length);
                // A second open while already published is refused, and the status stays
                // ds_published.
                Assert.Equal(ErrorCode.Err_Wrong_Status, w.maudio.openMicrophoneAsync());
            }
        }

        [Fact]
        public void CloseMicrophone_BackToReady()
        {
            using (Window w = Window.Join())
            {
                var closed = new List<int>();
                w.maudio.onCloseMicrophoneResult += closed.Add;
                w.maudio.openMicrophoneAsync();
                Assert.Equal(0, w.maudio.closeMicrophoneAsync());
                Assert.Equal(new[] { 0 }, closed);
                Assert.Equal(DeviceStatus.ds_ready, w.maudio.getMicrophoneStatus());
                // Closing again from ds_ready is refused in the same way as opening twice.
                Assert.Equal(ErrorCode.Err_Wrong_Status, w.maudio.closeMicrophoneAsync());
            }
        }

        [Fact]
        public void SubscribeAudio_FirstPublisherSubscribed()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                // rtsp_user1 was already auto-subscribed by the invite. Unsubscribing first makes
                // the following subscribe a real change, and because the handler is attached only
                // afterwards, the unsubscribe result is not recorded.
                w.maudio.unsubscribeAudioAsync("rtsp_user1");
                var results = new List<string>();
                w.maudio.onSubscribeResult += (r, uid) => results.Add(r + " " + uid);

                // ButtonSubAudio_Click
                List<TUserId> pubUsers = w.maudio.getPubAudioUsers();
                // Takes the first publishing user only if there is one, so an empty list
                // subscribes nothing and the assertions below fail.
                if (pubUsers.Count() > 0) w.maudio.subscribeAudioAsync(pubUsers.First().userId);

                Assert.Equal(new[] { "0 rtsp_user1" }, results);
                Assert.Equal(new[] { "rtsp_user1" }, Ids(w.maudio.getSubAudioUsers()));
                Assert.True(w.maudio.isAudioSubscribed("rtsp_user1"));
            }
        }

        [Fact]
        public void UnsubscribeAudio_FirstSubscribedUnsubscribed()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite(); // ro_audio_auto_subscribe "true": subscribed at once
                Assert.Equal(1u, w.maudio.getSubAudioUsersCount());
                var results = new List<string>();
                w.maudio.onUnsubscribeResult += (r, uid) => results.Add(r + " " + uid);

                // ButtonUnSubAudio_Click
                List<TUserId> subUsers = w.maudio.getSubAudioUsers();
                if (subUsers.Count() > 0) w.maudio.unsubscribeAudioAsync(subUsers.First().userId);

                Assert.Equal(new[] { "0 rtsp_user1" }, results);
                Assert.Empty(w.maudio.getSubAudioUsers());
            }
        }

        [Fact]
        public void SubscribeAudio_ManualWhenAutoOff_RefusedForSelfOrSilentUser()
        {
            // issubAuto "false" turns automatic audio subscription off for this room.
            using (Window w = Window.Join(issubAuto: "false"))
            {
                var results = new List<string>();
                // Attached before the invite, so the first recorded result is the window's own
                // manual subscribe.
                w.maudio.onSubscribeResult += (r, uid) => results.Add(r + " " + uid);
                w.RtspInvite(); // the window's handler subscribes by hand
                // Once rtsp_user1's microphone is closed remotely, that user no longer publishes
                // audio and is dropped from the subscribed list.
                w.maudio.remotecmdCloseMicrophone("rtsp_user1");
                Assert.Empty(w.maudio.getSubAudioUsers());
                w.maudio.subscribeAudioAsync("rtsp_user1");
                w.maudio.subscribeAudioAsync("test_001");
                // Expected order: the manual subscribe succeeds, then subscribing a non-publisher
                // gives Err_Not_Found and subscribing oneself gives Err_Invalid_Arg.
                Assert.Equal(new[] { "0 rtsp_user1", ErrorCode.Err_Not_Found + " rtsp_user1", ErrorCode.Err_Invalid_Arg + " test_001" }, results);
            }
        }

        [Fact]
        public void AudioControls_MuteRemoteCommandsAndLevels()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                MAudio maudio = w.maudio;
                maudio.openMicrophoneAsync();
                maudio.muteMicrophone();
                Assert.True(maudio.isMuteMicrophone());
                // Muting keeps the microphone open but reports ds_muted, and unmuting returns it
                // to ds_published.
                Assert.Equal(DeviceStatus.ds_muted, maudio.getMicrophoneStatus());
                maudio.unmuteMicrophone();
                Assert.Equal(DeviceStatus.ds_published, maudio.getMicrophoneStatus());
                maudio.muteSpeaker();
                Assert.True(maudio.isMuteSpeaker());
                maudio.unmuteSpeaker();
                Assert.False(maudio.isMuteSpeaker());

                Assert.Equal(0, maudio.remotecmdCloseMicrophone("rtsp_user1"));
                Assert.Equal(DeviceStatus.ds_ready, maudio.getRemoteMicrophoneStatus("rtsp_user1"));
                Assert.Equal(0, maudio.remotecmdOpenMicrophone("rtsp_user1"));
                Assert.Equal(DeviceStatus.ds_published, maudio.getRemoteMicrophoneStatus("rtsp_user1"));
                // Remote microphone commands refuse the local user (Err_Invalid_Arg) and unknown
                // ids (Err_Not_Found).
                Assert.Equal(ErrorCode.Err_Invalid_Arg, maudio.remotecmdOpenMicrophone("test_001"));
                Assert.Equal(ErrorCode.Err_Not_Found, maudio.remotecmdOpenMicrophone("nobody"));

                var levels = new List<AudioInfo>();
                maudio.onAudioLevelMonitorNotify += (ref AudioInfo info) => levels.Add(info);
                // Closing the remote microphone first leaves only the local microphone open, so
                // the level report below lists exactly one user, test_001.
                maudio.remotecmdCloseMicrophone("rtsp_user1");
                maudio.monitorAudioLevel();
                Assert.True(maudio.ismonitorAudioLevel());
                Assert.Equal(1, levels.Single().count);
                Assert.Equal("test_001", levels[0].userids.Single());
                maudio.unmonitorAudioLevel();
                Assert.False(maudio.ismonitorAudioLevel());
            }
        }

        [Fact]
        public void AudioDevices_SelectVolumesAndVoice()
        {
            using (Window w = Window.Join())
            {
                MAudioDevice d = w.audioDevice;
                Assert.Equal("Stand-in Speaker", d.getLocalSpeakers().Single().name);
                Assert.Equal(0, d.setRecordingMicrophone("microphone_1"));
                Assert.Equal("Stand-in Microphone", d.getRecordingMicrophone().name);
                Assert.Equal(ErrorCode.Err_Not_Found, d.setRecordingMicrophone("nothing"));
                Assert.Equal(0, d.setPlayoutSpeaker("speaker_1"));
                Assert.Equal("speaker_1", d.getPlayoutSpeaker().id);

                var volumes = new List<uint>();
                d.onMicrophoneVolumeChanged += volumes.Add;
                // Speaker volumes are offset by 1000 so both events can share one list and stay
                // distinguishable.
                d.onSpeakerVolumeChanged += v => volumes.Add(1000 + v);
                // The new value always differs from the current one (200 becomes 201, anything
                // else becomes 200), so a changed event is always expected.
                Assert.Equal(0, d.setRecordingVolume(d.getRecordingVolume() == 200u ? 201u : 200u));
                Assert.Equal(0, d.setPlayoutVolume(d.getPlayoutVolume() == 10u ? 11u : 10u));
                Assert.Equal(new[] { d.getRecordingVolume(), 1000 + d.getPlayoutVolume() }, volumes);
                // 256 is refused, so the accepted recording volume stops below it.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, d.setRecordingVolume(256));

                Assert.Equal(0, d.recordPlayStart());
                // A second recordPlayStart while one is running is refused.
                Assert.Equal(ErrorCode.Err_Wrong_Status, d.recordPlayStart());
                Assert.Equal(0, d.recordPlayStop());

                // GetTempFileName creates an empty file on disk, which playVoice accepts.
                string file = Path.GetTempFileName();
                try
                {
                    Assert.Equal(0, d.playVoice(file, false));
                    Assert.Equal(0, d.stopVoice());
                }
                finally { File.Delete(file); }
                // The file has been deleted by now, so playVoice reports Err_Not_Found.
                Assert.Equal(ErrorCode.Err_Not_Found, d.playVoice(file, true));
            }
        }

        [Fact]
        public void AudioExport_StopAndRules()
        {
            using (Window w = Window.Join())
            {
                w.RtspInvite();
                // Three channels are refused, and so is exporting the local user, with
                // Err_Not_Found.
                Assert.Equal(ErrorCode.Err_Invalid_Arg, w.maudioexport.selectUser4Export("rtsp_user1", 48000, 3));
                Assert.Equal(ErrorCode.Err_Not_Found, w.maudioexport.selectUser4Export("test_001", 48000, 2));
                Assert.Equal(0, w.maudioexport.selectUser4Export("rtsp_user1", 48000, 2));
                // 1920 bytes is 320 × 3 × 2: triple the 16000 sample rate and twice the channel
                // count of the first export.
                Assert.Equal("rtsp_user1 48000 2 1920", w.exported.Last());
                Assert.Equal(0, w.maudioexport.stopExport());
            }
        }
    }
}
