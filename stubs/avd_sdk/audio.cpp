// Stand-in for the native AVD SDK: microphones, audio subscription, audio devices and audio
// export. No sound is captured or played: the stand-in devices only keep their settings, and an
// export sends silence.
#include "avd_sdk.h"
#include <algorithm>
#include <sys/stat.h>

namespace avd {

static Client* audioClient(int h) { return clientOf(h, KAudio); }

// Turns a member's microphone on or off and tells every participant; with ro_audio_auto_subscribe
// "true", the others subscribe to a microphone that turns on.
void setMicrophone(ScheduledRoom& r, Member& m, bool on)
{
    m.micOn = on;
    std::string id = getStr(m.user.userId, sizeof m.user.userId);
    std::string roomId = getStr(r.info.roomId, sizeof r.info.roomId);
    int status = !on ? ds_ready : m.muted ? ds_muted : ds_published;
    eachModule(roomId, "", KAudio, [&](int mh, Module& a) {
        if (a.audio.onMicrophoneStatusNotify) a.audio.onMicrophoneStatusNotify(mh, status, id.c_str());
    });
    if (!on) return;
    eachModule(roomId, id, KAudio, [&](int mh, Module& a) {
        Client* c = client(a.room);
        if (!c || c->options[5] != "true") return; // RoomOption.ro_audio_auto_subscribe
        if (std::find(c->subscribedAudio.begin(), c->subscribedAudio.end(), id) == c->subscribedAudio.end())
            c->subscribedAudio.push_back(id);
        if (a.audio.onSubscribeResult) a.audio.onSubscribeResult(mh, Ok, id.c_str());
    });
}

} // namespace avd

using namespace avd;

AVD_API int avd_audio_init(int roomHandle, AudioCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KAudio, handle);
    if (ret == Ok && cb) engine().modules[*handle].audio = *cb;
    return ret;
}

AVD_API int avd_audio_uninit(int h) { AVD_GUARD; return dropModule(h, KAudio); }

static Member* self(int h, ScheduledRoom** room, int* ret) { return joinedSelf(audioClient(h), room, ret); }

static int microphone(int h, bool on)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = self(h, &r, &ret);
    if (!m) return ret;
    if (m->micOn == on) return ErrWrongStatus;
    setMicrophone(*r, *m, on);
    Module* a = module(h, KAudio);
    auto result = on ? a->audio.onOpenMicrophoneResult : a->audio.onCloseMicrophoneResult;
    if (result) result(h, Ok);
    return Ok;
}

AVD_API int avd_audio_openMicrophone(int h) { return microphone(h, true); }

AVD_API int avd_audio_closeMicrophone(int h) { return microphone(h, false); }

static int statusOfMic(const Member* m) { return !m ? ds_none : !m->micOn ? ds_ready : m->muted ? ds_muted : ds_published; }

AVD_API int avd_audio_getMicrophoneStatus(int h)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    return statusOfMic(self(h, &r, &ret));
}

static int mute(int h, bool muted)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = self(h, &r, &ret);
    if (!m) return ret;
    m->muted = muted;
    if (m->micOn) setMicrophone(*r, *m, true);
    return Ok;
}

AVD_API int avd_audio_muteMicrophone(int h) { return mute(h, true); }

AVD_API int avd_audio_unmuteMicrophone(int h) { return mute(h, false); }

AVD_API cbool avd_audio_ismuteMicrophone(int h)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = self(h, &r, &ret);
    return m && m->muted;
}

static std::map<int, bool> speakerMuted; // by room handle

static int muteSpeaker(int h, bool muted)
{
    AVD_GUARD;
    Module* a = module(h, KAudio);
    if (!a) return ErrNotInitialized;
    speakerMuted[a->room] = muted;
    return Ok;
}

AVD_API int avd_audio_muteSpeaker(int h) { return muteSpeaker(h, true); }

AVD_API int avd_audio_unmuteSpeaker(int h) { return muteSpeaker(h, false); }

AVD_API cbool avd_audio_ismuteSpeaker(int h)
{
    AVD_GUARD;
    Module* a = module(h, KAudio);
    return a && speakerMuted[a->room];
}

AVD_API int avd_audio_getRemoteMicrophoneStatus(int h, const char* userId)
{
    AVD_GUARD;
    return statusOfMic(member(roomOf(audioClient(h)), str(userId)));
}

static int remoteMicrophone(int h, const char* userId, bool on)
{
    AVD_GUARD;
    Client* c = audioClient(h);
    if (!c) return ErrNotInitialized;
    ScheduledRoom* r = roomOf(c);
    if (str(userId) == selfId(c)) return ErrInvalidArg;
    Member* m = member(r, str(userId));
    if (!m) return ErrNotFound;
    if (m->micOn != on) setMicrophone(*r, *m, on);
    return Ok;
}

AVD_API int avd_audio_remotecmdOpenMicrophone(int h, const char* userId) { return remoteMicrophone(h, userId, true); }

AVD_API int avd_audio_remotecmdCloseMicrophone(int h, const char* userId) { return remoteMicrophone(h, userId, false); }

AVD_API int avd_audio_subscribe(int h, const char* userId)
{
    AVD_GUARD;
    Client* c = audioClient(h);
    if (!c) return ErrNotInitialized;
    std::string id = str(userId);
    Member* m = member(roomOf(c), id);
    int result = id == selfId(c) ? ErrInvalidArg : !m || !m->micOn ? ErrNotFound : Ok;
    if (result == Ok && std::find(c->subscribedAudio.begin(), c->subscribedAudio.end(), id) == c->subscribedAudio.end())
        c->subscribedAudio.push_back(id);
    Module* a = module(h, KAudio);
    if (a->audio.onSubscribeResult) a->audio.onSubscribeResult(h, result, id.c_str());
    return Ok;
}

AVD_API int avd_audio_unsubscribe(int h, const char* userId)
{
    AVD_GUARD;
    Client* c = audioClient(h);
    if (!c) return ErrNotInitialized;
    std::string id = str(userId);
    c->subscribedAudio.erase(std::remove(c->subscribedAudio.begin(), c->subscribedAudio.end(), id), c->subscribedAudio.end());
    Module* a = module(h, KAudio);
    if (a->audio.onUnsubscribeResult) a->audio.onUnsubscribeResult(h, Ok, id.c_str());
    return Ok;
}

static std::vector<std::string> publishers(int h)
{
    std::vector<std::string> ids;
    if (ScheduledRoom* r = roomOf(audioClient(h)))
        for (const Member& m : r->members)
            if (m.micOn) ids.push_back(getStr(m.user.userId, sizeof m.user.userId));
    return ids;
}

static std::vector<std::string> subscribed(int h)
{
    Client* c = audioClient(h);
    return c ? c->subscribedAudio : std::vector<std::string>();
}

static int userAt(const std::vector<std::string>& ids, uint32_t index, TUserId* id)
{
    std::vector<TUserId> all(ids.size());
    for (size_t i = 0; i < ids.size(); ++i) putStr(all[i].userId, sizeof all[i].userId, ids[i]);
    return itemAt(all, index, id);
}

AVD_API uint32_t avd_audio_getPubAudioUsersCount(int h) { AVD_GUARD; return (uint32_t)publishers(h).size(); }

AVD_API uint32_t avd_audio_getSubAudioUsersCount(int h) { AVD_GUARD; return (uint32_t)subscribed(h).size(); }

AVD_API int avd_audio_getPubAudioUserByIndex(int h, uint32_t index, TUserId* id) { AVD_GUARD; return userAt(publishers(h), index, id); }

AVD_API int avd_audio_getSubdAudioUserByIndex(int h, uint32_t index, TUserId* id) { AVD_GUARD; return userAt(subscribed(h), index, id); }

AVD_API cbool avd_audio_isAudioPublished(int h, const char* userId)
{
    AVD_GUARD;
    auto ids = publishers(h);
    return std::find(ids.begin(), ids.end(), str(userId)) != ids.end();
}

AVD_API cbool avd_audio_isAudioSubscribed(int h, const char* userId)
{
    AVD_GUARD;
    auto ids = subscribed(h);
    return std::find(ids.begin(), ids.end(), str(userId)) != ids.end();
}

static std::map<int, bool> monitoring; // by audio module

AVD_API int avd_audio_monitorAudioLevel(int h)
{
    AVD_GUARD;
    Module* a = module(h, KAudio);
    if (!a) return ErrNotInitialized;
    monitoring[h] = true;
    CAudioInfo info{};
    auto ids = publishers(h);
    for (size_t i = 0; i < ids.size() && i < 16; ++i, ++info.count)
        memcpy(info.userids + i * 40, ids[i].data(), std::min<size_t>(ids[i].size(), 40));
    if (a->audio.onAudioLevelMonitorNotify) a->audio.onAudioLevelMonitorNotify(h, &info);
    return Ok;
}

AVD_API int avd_audio_unmonitorAudioLevel(int h)
{
    AVD_GUARD;
    if (!module(h, KAudio)) return ErrNotInitialized;
    monitoring[h] = false;
    return Ok;
}

AVD_API cbool avd_audio_ismonitorAudioLevel(int h) { AVD_GUARD; return module(h, KAudio) && monitoring[h]; }

///////////////////////////// audio devices

struct AudioDevices {
    std::string recording = "microphone_1", playout = "speaker_1";
    uint32_t recordingVolume = 128, playoutVolume = 128;
    bool recordPlay = false;
    std::string voice;
};
static AudioDevices devices;

static const char* const Microphones[][2] = {{"microphone_1", "Stand-in Microphone"}, {"fake_audio_device", "fake_audio_device"}};
static const char* const Speakers[][2] = {{"speaker_1", "Stand-in Speaker"}};

static int putDevice(const char* const d[2], CDevice* out)
{
    if (!out) return ErrInvalidArg;
    *out = CDevice{};
    putStr(out->id, sizeof out->id, d[0]);
    putStr(out->name, sizeof out->name, d[1]);
    out->status = ds_ready;
    return Ok;
}

template <size_t N> static int deviceAt(const char* const (&list)[N][2], uint32_t index, CDevice* out)
{
    return index < N ? putDevice(list[index], out) : ErrNotFound;
}

template <size_t N> static int deviceById(const char* const (&list)[N][2], const std::string& id, CDevice* out)
{
    for (size_t i = 0; i < N; ++i)
        if (id == list[i][0]) return out ? putDevice(list[i], out) : Ok;
    return ErrNotFound;
}

static Module* adev(int h) { return module(h, KAudioDevice); }

AVD_API int avd_audiodevice_init(int audioHandle, AudioDeviceCallback* cb, int* handle)
{
    AVD_GUARD;
    Module* a = module(audioHandle, KAudio);
    int ret = newModule(a ? a->room : 0, KAudioDevice, handle);
    if (ret == Ok && cb) engine().modules[*handle].adev = *cb;
    return ret;
}

AVD_API int avd_audiodevice_uninit(int h) { AVD_GUARD; return dropModule(h, KAudioDevice); }

AVD_API uint32_t avd_audiodevice_getMicrophoneCount(int h) { AVD_GUARD; return adev(h) ? 2 : 0; }

AVD_API int avd_audiodevice_getMicrophone(int h, uint32_t index, CDevice* d) { AVD_GUARD; return adev(h) ? deviceAt(Microphones, index, d) : ErrNotInitialized; }

AVD_API uint32_t avd_audiodevice_getSpeakerCount(int h) { AVD_GUARD; return adev(h) ? 1 : 0; }

AVD_API int avd_audiodevice_getSpeaker(int h, uint32_t index, CDevice* d) { AVD_GUARD; return adev(h) ? deviceAt(Speakers, index, d) : ErrNotInitialized; }

AVD_API int avd_audiodevice_getRecordingMicrophone(int h, CDevice* d) { AVD_GUARD; return adev(h) ? deviceById(Microphones, devices.recording, d) : ErrNotInitialized; }

AVD_API int avd_audiodevice_setRecordingMicrophone(int h, const char* id)
{
    AVD_GUARD;
    if (!adev(h)) return ErrNotInitialized;
    if (deviceById(Microphones, str(id), nullptr) != Ok) return ErrNotFound;
    devices.recording = str(id);
    return Ok;
}

AVD_API int avd_audiodevice_getPlayoutSpeaker(int h, CDevice* d) { AVD_GUARD; return adev(h) ? deviceById(Speakers, devices.playout, d) : ErrNotInitialized; }

AVD_API int avd_audiodevice_setPlayoutSpeaker(int h, const char* id)
{
    AVD_GUARD;
    if (!adev(h)) return ErrNotInitialized;
    if (deviceById(Speakers, str(id), nullptr) != Ok) return ErrNotFound;
    devices.playout = str(id);
    return Ok;
}

AVD_API uint32_t avd_audiodevice_getRecordingVolume(int h) { AVD_GUARD; return adev(h) ? devices.recordingVolume : 0; }

AVD_API uint32_t avd_audiodevice_getPlayoutVolume(int h) { AVD_GUARD; return adev(h) ? devices.playoutVolume : 0; }

static int setVolume(int h, uint32_t volume, bool recording)
{
    AVD_GUARD;
    Module* m = adev(h);
    if (!m) return ErrNotInitialized;
    if (volume > 255) return ErrInvalidArg;
    uint32_t& v = recording ? devices.recordingVolume : devices.playoutVolume;
    if (v == volume) return Ok;
    v = volume;
    auto changed = recording ? m->adev.onMicrophoneVolumeChanged : m->adev.onSpeakerVolumeChanged;
    if (changed) changed(h, volume);
    return Ok;
}

AVD_API int avd_audiodevice_setRecordingVolume(int h, uint32_t volume) { return setVolume(h, volume, true); }

AVD_API int avd_audiodevice_setPlayoutVolume(int h, uint32_t volume) { return setVolume(h, volume, false); }

static int recordPlay(int h, bool on)
{
    AVD_GUARD;
    if (!adev(h)) return ErrNotInitialized;
    if (devices.recordPlay == on) return ErrWrongStatus;
    devices.recordPlay = on;
    return Ok;
}

AVD_API int avd_audiodevice_recordPlayStart(int h) { return recordPlay(h, true); }

AVD_API int avd_audiodevice_recordPlayStop(int h) { return recordPlay(h, false); }

AVD_API int avd_audiodevice_playVoice(int h, const char* file, cbool loop)
{
    AVD_GUARD;
    if (!adev(h)) return ErrNotInitialized;
    struct stat st;
    if (!file || stat(file, &st) != 0 || !S_ISREG(st.st_mode)) return ErrNotFound;
    devices.voice = file;
    return Ok;
}

AVD_API int avd_audiodevice_stopVoice(int h)
{
    AVD_GUARD;
    if (!adev(h)) return ErrNotInitialized;
    devices.voice.clear();
    return Ok;
}

///////////////////////////// audio export

AVD_API int avd_Audioexport_init(int roomHandle, AudioexportCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KAudioexport, handle);
    if (ret == Ok && cb) engine().modules[*handle].aexp = *cb;
    return ret;
}

AVD_API int avd_Audioexport_selectUser4Export(int h, const char* userId, int freq, int channels)
{
    AVD_GUARD;
    Module* m = module(h, KAudioexport);
    if (!m) return ErrNotInitialized;
    Member* u = member(roomOf(client(m->room)), str(userId));
    if (!u || !u->micOn) return ErrNotFound;
    if ((channels != 1 && channels != 2) || freq <= 0) return ErrInvalidArg;
    std::vector<uint8_t> silence((size_t)(freq / 100 * channels * 2), 0); // 10 ms of 16-bit PCM
    if (m->aexp.audioStreamOut)
        m->aexp.audioStreamOut(h, str(userId).c_str(), (uint64_t)nowMs() * 1000000, freq, channels, silence.data(), (uint32_t)silence.size());
    return Ok;
}

AVD_API int avd_Audioexport_stopExport(int h)
{
    AVD_GUARD;
    return module(h, KAudioexport) ? Ok : ErrNotInitialized;
}
