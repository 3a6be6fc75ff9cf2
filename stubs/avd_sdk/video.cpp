// Stand-in for the native AVD SDK: cameras (publish, subscribe, preview), video devices, the fake
// capturer, renders, local recorders and media stats. No frame is captured, encoded, drawn or
// written: the stand-in keeps which device is where and checks the frames it is handed.
#include "avd_sdk.h"
#include <algorithm>

namespace avd {

std::string deviceId(const CVideoDevice& d) { return getStr(d.device.id, sizeof d.device.id); }

void fillVideoDevice(CVideoDevice& d, const std::string& id, const std::string& name, const std::string& description)
{
    d = CVideoDevice{};
    putStr(d.device.id, sizeof d.device.id, id);
    putStr(d.device.name, sizeof d.device.name, name);
    putStr(d.description, sizeof d.description, description);
    d.device.status = ds_ready;
}

struct LocalCamera { const char* id; const char* name; int type; };
static const LocalCamera Cameras[] = {{"camera_1", "Stand-in Camera 1", 1}, {"camera_2", "Stand-in Camera 2", 2}}; // front, back
static const CameraCapability Capabilities[] = {{640, 480, 30}, {1280, 720, 30}};

static const LocalCamera* localCamera(const std::string& id)
{
    for (const LocalCamera& c : Cameras)
        if (id == c.id) return &c;
    return nullptr;
}

static CCamera cameraOf(const LocalCamera& l)
{
    CCamera c{};
    fillVideoDevice(c.videodevice, l.id, l.name, std::string(l.type == 1 ? "front:" : "back:") + l.id);
    c.type = l.type;
    return c;
}

static PublishedCamera* published(ScheduledRoom* r, const std::string& id)
{
    if (r)
        for (PublishedCamera& p : r->cameras)
            if (deviceId(p.cam.videodevice) == id) return &p;
    return nullptr;
}

static std::string roomIdOf(const ScheduledRoom& r) { return getStr(r.info.roomId, sizeof r.info.roomId); }

static void stopCapturer(int h)
{
    auto it = engine().capturers.find(h);
    if (it == engine().capturers.end() || !it->second.running) return;
    it->second.running = false;
    if (it->second.cb.onStop) it->second.cb.onStop();
}

// Publishes a camera and tells every participant; the owner's video module gets the local result.
static void publish(ScheduledRoom& r, const std::string& ownerId, CCamera cam, int capturer)
{
    cam.videodevice.device.status = ds_published;
    PublishedCamera p;
    p.ownerId = ownerId;
    p.cam = cam;
    p.capturer = capturer;
    r.cameras.push_back(p);
    std::string id = deviceId(cam.videodevice);
    eachModule(roomIdOf(r), "", KVideo, [&](int mh, Module& v) {
        if (selfId(client(v.room)) == ownerId && v.video.onPublishLocalResult) v.video.onPublishLocalResult(mh, Ok, id.c_str());
        CCamera copy = cam;
        if (v.video.onPublishCameraNotify) v.video.onPublishCameraNotify(mh, &copy);
    });
}

static void unpublish(ScheduledRoom& r, const std::string& id)
{
    PublishedCamera* p = published(&r, id);
    if (!p) return;
    PublishedCamera gone = *p;
    r.cameras.erase(r.cameras.begin() + (p - &r.cameras[0]));
    if (gone.capturer) stopCapturer(gone.capturer);
    gone.cam.videodevice.device.status = ds_ready;
    eachModule(roomIdOf(r), "", KVideo, [&](int mh, Module& v) {
        Client* c = client(v.room);
        c->subscribedCameras.erase(std::remove(c->subscribedCameras.begin(), c->subscribedCameras.end(), id), c->subscribedCameras.end());
        if (selfId(c) == gone.ownerId && v.video.onUnpublishLocalResult) v.video.onUnpublishLocalResult(mh, Ok, id.c_str());
        CCamera copy = gone.cam;
        if (v.video.onUnpublishCameraNotify) v.video.onUnpublishCameraNotify(mh, &copy);
    });
}

void unpublishAll(const std::string& roomId, const std::string& userId)
{
    auto it = engine().rooms.find(roomId);
    if (it == engine().rooms.end()) return;
    std::vector<std::string> ids;
    for (const PublishedCamera& p : it->second.cameras)
        if (p.ownerId == userId) ids.push_back(deviceId(p.cam.videodevice));
    for (const std::string& id : ids) unpublish(it->second, id);
    unpublishScreens(roomId, userId);
}

static CCamera outgoingCamera(const Member& m)
{
    CCamera c{};
    std::string id = getStr(m.user.userId, sizeof m.user.userId);
    fillVideoDevice(c.videodevice, id + "_rtsp", id, m.address);
    return c;
}

void publishOutgoingCamera(ScheduledRoom& r, Member& m)
{
    publish(r, getStr(m.user.userId, sizeof m.user.userId), outgoingCamera(m), 0);
}

int attachRender(Client* c, const std::string& id, int render)
{
    if (!c) return ErrNotInitialized;
    if (!engine().renders.count(render)) return ErrInvalidArg;
    c->renders[render] = id;
    return Ok;
}

int detachRender(Client* c, int render)
{
    if (!c) return ErrNotInitialized;
    return c->renders.erase(render) ? Ok : ErrNotFound;
}

int detachDevice(Client* c, const std::string& id)
{
    if (!c) return ErrNotInitialized;
    size_t before = c->renders.size();
    for (auto it = c->renders.begin(); it != c->renders.end();)
        it = it->second == id ? c->renders.erase(it) : std::next(it);
    return c->renders.size() < before ? Ok : ErrNotFound;
}

} // namespace avd

using namespace avd;

static Client* videoClient(int h) { return clientOf(h, KVideo); }

AVD_API int avd_video_init(int roomHandle, VideoCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KVideo, handle);
    if (ret == Ok && cb) engine().modules[*handle].video = *cb;
    return ret;
}

AVD_API int avd_video_uninit(int h) { AVD_GUARD; return dropModule(h, KVideo); }

AVD_API int avd_video_previewLocalCamera(int h, int render)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    return attachRender(c, c ? c->defaultCamera : "", render);
}

AVD_API int avd_video_previewLocalCameraWithDeviceId(int h, const char* id, int render)
{
    AVD_GUARD;
    return attachRender(videoClient(h), str(id), render);
}

static int startCapturer(int capturer)
{
    auto it = engine().capturers.find(capturer);
    if (it == engine().capturers.end()) return ErrNotInitialized;
    it->second.running = it->second.cb.onStart && it->second.cb.onStart();
    return Ok;
}

AVD_API int avd_video_previewLocalCameraWithFakeCapturer(int h, CCamera* fake, int capturer, int render)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!fake) return ErrInvalidArg;
    int ret = attachRender(c, deviceId(fake->videodevice), render);
    return ret == Ok ? startCapturer(capturer) : ret;
}

static int unpreview(Client* c, const std::string& id)
{
    if (!c) return ErrNotInitialized;
    for (auto it = c->renders.begin(); it != c->renders.end();)
        it = (id.empty() ? localCamera(it->second) != nullptr : it->second == id) ? c->renders.erase(it) : std::next(it);
    return Ok;
}

AVD_API int avd_video_unpreviewLocalCamera(int h) { AVD_GUARD; return unpreview(videoClient(h), ""); }

AVD_API int avd_video_unpreviewLocalCameraWithDeviceId(int h, const char* id) { AVD_GUARD; return unpreview(videoClient(h), str(id)); }

static int publishLocal(int h, const CCamera& cam, bool needLocal, int capturer)
{
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    if (!c->joined) return ErrWrongStatus;
    ScheduledRoom* r = roomOf(c);
    std::string id = deviceId(cam.videodevice);
    if (needLocal && !localCamera(id)) return ErrNotFound;
    if (published(r, id)) return ErrDuplicatePublish;
    if (capturer) {
        int ret = startCapturer(capturer);
        if (ret != Ok) return ret;
    }
    publish(*r, selfId(c), cam, capturer);
    return Ok;
}

AVD_API int avd_video_publishLocalCamera(int h)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    return publishLocal(h, cameraOf(*localCamera(c->defaultCamera)), true, 0);
}

AVD_API int avd_video_publishLocalCameraWithDevice(int h, CCamera* cam)
{
    AVD_GUARD;
    return cam ? publishLocal(h, *cam, true, 0) : ErrInvalidArg;
}

AVD_API int avd_video_publishLocalCameraWithFakeCapturer(int h, CCamera* fake, int capturer)
{
    AVD_GUARD;
    if (!fake) return ErrInvalidArg;
    if (!engine().capturers.count(capturer)) return ErrNotInitialized;
    return publishLocal(h, *fake, false, capturer);
}

static int unpublishOwn(int h, const std::string& id)
{
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    ScheduledRoom* r = roomOf(c);
    std::vector<std::string> ids;
    if (r)
        for (const PublishedCamera& p : r->cameras)
            if (p.ownerId == selfId(c) && (id.empty() || deviceId(p.cam.videodevice) == id)) ids.push_back(deviceId(p.cam.videodevice));
    if (ids.empty()) return ErrWrongStatus;
    for (const std::string& d : ids) unpublish(*r, d);
    return Ok;
}

AVD_API int avd_video_unpublishLocalCamera(int h) { AVD_GUARD; return unpublishOwn(h, ""); }

AVD_API int avd_video_unpublishLocalCameraWithDeviceId(int h, const char* id) { AVD_GUARD; return unpublishOwn(h, str(id)); }

AVD_API int avd_video_subscribe(int h, const char* id)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    PublishedCamera* p = published(roomOf(c), str(id));
    int result = p && p->ownerId == selfId(c) ? ErrInvalidArg : !p ? ErrNotFound : Ok;
    if (result == Ok && std::find(c->subscribedCameras.begin(), c->subscribedCameras.end(), str(id)) == c->subscribedCameras.end())
        c->subscribedCameras.push_back(str(id));
    Module* v = module(h, KVideo);
    if (v->video.onSubscribeResult) v->video.onSubscribeResult(h, result, str(id).c_str());
    return Ok;
}

AVD_API int avd_video_unsubscribe(int h, const char* id)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    c->subscribedCameras.erase(std::remove(c->subscribedCameras.begin(), c->subscribedCameras.end(), str(id)), c->subscribedCameras.end());
    Module* v = module(h, KVideo);
    if (v->video.onUnsubscribeResult) v->video.onUnsubscribeResult(h, Ok, str(id).c_str());
    return Ok;
}

static bool knownCamera(Client* c, const std::string& id) { return localCamera(id) || published(roomOf(c), id); }

AVD_API int avd_video_setVideoBitrate(int h, const char* id, int minBps, int maxBps)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    return knownCamera(c, str(id)) && 0 < minBps && minBps <= maxBps ? Ok : ErrInvalidArg;
}

AVD_API int avd_video_changeSubscribedVideoQuality(int h, const char* id, int quality)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    return knownCamera(c, str(id)) && (quality == 1 || quality == 2 || quality == 4) ? Ok : ErrInvalidArg;
}

static std::vector<CCamera> publishedCameras(int h)
{
    std::vector<CCamera> cams;
    if (ScheduledRoom* r = roomOf(videoClient(h)))
        for (const PublishedCamera& p : r->cameras) cams.push_back(p.cam);
    return cams;
}

static std::vector<CCamera> subscribedCameras(int h)
{
    std::vector<CCamera> cams;
    Client* c = videoClient(h);
    if (c)
        for (const std::string& id : c->subscribedCameras)
            if (PublishedCamera* p = published(roomOf(c), id)) cams.push_back(p->cam);
    return cams;
}

AVD_API uint32_t avd_video_getPublishedCameraCount(int h) { AVD_GUARD; return (uint32_t)publishedCameras(h).size(); }

AVD_API int avd_video_getPublishedCamera(int h, uint32_t index, CCamera* cam) { AVD_GUARD; return itemAt(publishedCameras(h), index, cam); }

AVD_API uint32_t avd_video_getSubscribedCameraCount(int h) { AVD_GUARD; return (uint32_t)subscribedCameras(h).size(); }

AVD_API int avd_video_getSubscribedCamera(int h, uint32_t index, CCamera* cam) { AVD_GUARD; return itemAt(subscribedCameras(h), index, cam); }

AVD_API int avd_video_switchLocalCamera(int h, const char* fromId, const char* toId)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    const LocalCamera* to = localCamera(str(toId));
    if (!to) return ErrNotFound;
    ScheduledRoom* r = roomOf(c);
    PublishedCamera* p = published(r, str(fromId));
    if (p && p->ownerId == selfId(c) && !published(r, to->id)) {
        unpublish(*r, str(fromId));
        publish(*r, selfId(c), cameraOf(*to), 0);
    }
    c->defaultCamera = to->id;
    return Ok;
}

// The outgoing user whose camera this is, or null.
static Member* outgoingOwner(Client* c, const std::string& id)
{
    if (ScheduledRoom* r = roomOf(c))
        for (Member& m : r->members)
            if (m.outgoing && deviceId(outgoingCamera(m).videodevice) == id) return &m;
    return nullptr;
}

AVD_API int avd_video_remotecmdPublishCamera(int h, CCamera* cam)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    Member* m = cam ? outgoingOwner(c, deviceId(cam->videodevice)) : nullptr;
    if (!m) return ErrNotFound;
    if (published(roomOf(c), deviceId(cam->videodevice))) return ErrDuplicatePublish;
    publishOutgoingCamera(*roomOf(c), *m);
    return Ok;
}

AVD_API int avd_video_remotecmdUnpublishCamera(int h, const char* id)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    if (!outgoingOwner(c, str(id))) return ErrNotFound;
    if (!published(roomOf(c), str(id))) return ErrWrongStatus;
    unpublish(*roomOf(c), str(id));
    return Ok;
}

AVD_API int avd_switch_mirror(int h)
{
    AVD_GUARD;
    Client* c = videoClient(h);
    if (!c) return ErrNotInitialized;
    c->mirror = !c->mirror;
    return Ok;
}

AVD_API int avd_video_attachRender(int h, const char* id, int render) { AVD_GUARD; return attachRender(videoClient(h), str(id), render); }

AVD_API int avd_video_detachRender(int h, int render) { AVD_GUARD; return detachRender(videoClient(h), render); }

AVD_API int avd_video_detachRenderWithDeviceId(int h, const char* id) { AVD_GUARD; return detachDevice(videoClient(h), str(id)); }

AVD_API cbool avd_video_isCameraPublished(int h, const char* id) { AVD_GUARD; return published(roomOf(videoClient(h)), str(id)) != nullptr; }

AVD_API int avd_room_getMediaStats(int h, const char* id, MediaStats* stats)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!stats) return ErrInvalidArg;
    *stats = MediaStats{};
    if (!c) return ErrNotInitialized;
    PublishedCamera* p = published(roomOf(c), str(id));
    bool subscribed = std::find(c->subscribedCameras.begin(), c->subscribedCameras.end(), str(id)) != c->subscribedCameras.end();
    if (!p || (p->ownerId != selfId(c) && !subscribed)) return ErrNotFound;
    putStr(stats->media_type, sizeof stats->media_type, "video");
    auto codec = engine().options.find(6); // EngineOption.eo_video_codec_priority
    putStr(stats->codec_name, sizeof stats->codec_name, codec == engine().options.end() ? "" : codec->second);
    auto cap = p->capturer ? engine().capturers.find(p->capturer) : engine().capturers.end();
    stats->frame_width = cap == engine().capturers.end() ? 0 : cap->second.frameW;
    stats->frame_height = cap == engine().capturers.end() ? 0 : cap->second.frameH;
    return Ok;
}

///////////////////////////// video devices

static Client* vdevClient(int h) { return clientOf(h, KVideoDevice); }

AVD_API int avd_videodevice_init(int videoHandle, VideoDeviceCallback* cb, int* handle)
{
    AVD_GUARD;
    Module* v = module(videoHandle, KVideo);
    int ret = newModule(v ? v->room : 0, KVideoDevice, handle);
    if (ret == Ok && cb) engine().modules[*handle].vdev = *cb;
    return ret;
}

AVD_API int avd_videodevice_uninit(int h) { AVD_GUARD; return dropModule(h, KVideoDevice); }

AVD_API uint32_t avd_videodevice_getLocalCameraCount(int h) { AVD_GUARD; return vdevClient(h) ? 2 : 0; }

AVD_API int avd_videodevice_getLocalCamera(int h, uint32_t index, CCamera* cam)
{
    AVD_GUARD;
    Client* c = vdevClient(h);
    if (!c) return ErrNotInitialized;
    std::vector<CCamera> cams;
    for (const LocalCamera& l : Cameras) {
        cams.push_back(cameraOf(l));
        if (published(roomOf(c), l.id)) cams.back().videodevice.device.status = ds_published;
    }
    return itemAt(cams, index, cam);
}

AVD_API uint32_t avd_videodevice_getCameraCapabilitiesCount(int h, const char* id)
{
    AVD_GUARD;
    return vdevClient(h) && localCamera(str(id)) ? 2 : 0;
}

AVD_API int avd_videodevice_getCameraCapabilities(int h, const char* id, uint32_t* count, void* caps)
{
    AVD_GUARD;
    if (!count || !caps) return ErrInvalidArg;
    if (!vdevClient(h) || !localCamera(str(id))) { *count = 0; return vdevClient(h) ? ErrNotFound : ErrNotInitialized; }
    CameraCapability* block = *(CameraCapability**)caps;
    uint32_t n = 0;
    for (; n < 2 && n < *count; ++n) block[n] = Capabilities[n];
    *count = n;
    return Ok;
}

// A user's cameras: those published, and an outgoing user's camera while it is not.
static std::vector<CCamera> remoteCameras(Client* c, const std::string& userId)
{
    std::vector<CCamera> cams;
    ScheduledRoom* r = roomOf(c);
    if (!r) return cams;
    for (const PublishedCamera& p : r->cameras)
        if (p.ownerId == userId) cams.push_back(p.cam);
    Member* m = member(r, userId);
    if (m && m->outgoing && !published(r, deviceId(outgoingCamera(*m).videodevice))) cams.push_back(outgoingCamera(*m));
    return cams;
}

AVD_API uint32_t avd_videodevice_getRemoteCameraCount(int h, const char* userId) { AVD_GUARD; return (uint32_t)remoteCameras(vdevClient(h), str(userId)).size(); }

AVD_API int avd_videodevice_getRemoteCameras(int h, const char* userId, uint32_t* count, void* cams)
{
    AVD_GUARD;
    if (!count || !cams) return ErrInvalidArg;
    std::vector<CCamera> all = remoteCameras(vdevClient(h), str(userId));
    CCamera* block = *(CCamera**)cams;
    uint32_t n = 0;
    for (; n < all.size() && n < *count; ++n) block[n] = all[n];
    *count = n;
    return vdevClient(h) ? Ok : ErrNotInitialized;
}

AVD_API int avd_videodevice_setCaptureCapability(int h, const char* id, CameraCapability* cap)
{
    AVD_GUARD;
    Client* c = vdevClient(h);
    if (!c) return ErrNotInitialized;
    if (cap && localCamera(str(id)))
        for (const CameraCapability& k : Capabilities)
            if (k.width == cap->width && k.height == cap->height && k.maxFPS == cap->maxFPS) {
                c->captureCapability[str(id)] = k;
                return Ok;
            }
    return ErrNotSupportResolution;
}

AVD_API int avd_videodevice_getDefaultCamera(int h, CCamera* cam)
{
    AVD_GUARD;
    Client* c = vdevClient(h);
    if (!cam) return ErrInvalidArg;
    *cam = c ? cameraOf(*localCamera(c->defaultCamera)) : CCamera{};
    return c ? Ok : ErrNotInitialized;
}

AVD_API int avd_videodevice_setDefaultCamera(int h, const char* id)
{
    AVD_GUARD;
    Client* c = vdevClient(h);
    if (!c) return ErrNotInitialized;
    if (!localCamera(str(id))) return ErrNotFound;
    c->defaultCamera = str(id);
    return Ok;
}

///////////////////////////// fake capturer

static uint32_t fourcc(const char* s) { return (uint32_t)s[0] | (uint32_t)s[1] << 8 | (uint32_t)s[2] << 16 | (uint32_t)s[3] << 24; }

// Bytes of a w x h frame in that format, or 0 for a format the stand-in does not know.
static int64_t frameSize(uint32_t format, int64_t w, int64_t h)
{
    if (format == fourcc("I420") || format == fourcc("YV12") || format == fourcc("NV12") || format == fourcc("NV21"))
        return w * h + 2 * ((w + 1) / 2) * ((h + 1) / 2);
    if (format == fourcc("24BG")) return w * h * 3;
    if (format == fourcc("ARGB")) return w * h * 4;
    if (format == fourcc("YUY2") || format == fourcc("UYVY")) return w * h * 2;
    return 0;
}

AVD_API int avd_fakeVideoCapturer_create(int* handle, uint32_t format, int isScreen, FakeVideoCallback* cb)
{
    AVD_GUARD;
    if (!handle) return ErrInvalidArg;
    *handle = nextId();
    Capturer& c = engine().capturers[*handle];
    c.fourcc = format;
    if (cb) c.cb = *cb;
    return Ok;
}

AVD_API int avd_fakeVideoCapturer_destory(int h)
{
    AVD_GUARD;
    if (!engine().capturers.count(h)) return ErrNotInitialized;
    stopCapturer(h);
    for (auto& kv : engine().rooms)
        for (PublishedCamera& p : kv.second.cameras)
            if (p.capturer == h) p.capturer = 0;
    engine().capturers.erase(h);
    return Ok;
}

AVD_API int avd_fakeVideoCapturer_inputCapturedFrame(int h, uint64_t ts, uint32_t format, int w, int ht, const uint8_t* data, int len, int rotation, cbool mirror)
{
    AVD_GUARD;
    auto it = engine().capturers.find(h);
    if (it == engine().capturers.end()) return ErrNotInitialized;
    if (!it->second.running) return ErrWrongStatus;
    int64_t need = w > 0 && ht > 0 ? frameSize(format, w, ht) : 0;
    if (need == 0 || !data || len < need) return ErrInvalidArg;
    it->second.frameW = w;
    it->second.frameH = ht;
    return Ok;
}

AVD_API int avd_fakeVideoCapturer_inputEncodedFrame(int h, uint64_t ts, int w, int ht, const uint8_t* sample, int size)
{
    AVD_GUARD;
    auto it = engine().capturers.find(h);
    if (it == engine().capturers.end()) return ErrNotInitialized;
    if (size <= 0 || !sample) return ErrInvalidArg;
    it->second.frameW = w;
    it->second.frameH = ht;
    return Ok;
}

AVD_API cbool avd_fakeVideoisRunning(int h)
{
    AVD_GUARD;
    auto it = engine().capturers.find(h);
    return it != engine().capturers.end() && it->second.running;
}

///////////////////////////// render

AVD_API int avd_render_create(int* render, void* window, cbool isFullscreen, cbool isgdi)
{
    AVD_GUARD;
    if (!render) return ErrInvalidArg;
    *render = 0;
    if (!window) return ErrInvalidArg;
    *render = nextId();
    engine().renders[*render] = Render{};
    return Ok;
}

static Render* render(int h)
{
    auto it = engine().renders.find(h);
    return it == engine().renders.end() ? nullptr : &it->second;
}

AVD_API int avd_render_destory(int h)
{
    AVD_GUARD;
    if (!engine().renders.erase(h)) return ErrNotInitialized;
    for (auto& kv : engine().clients) kv.second.renders.erase(h);
    return Ok;
}

AVD_API int avd_render_updateSize(int h) { AVD_GUARD; return render(h) ? Ok : ErrNotInitialized; }

AVD_API int avd_render_setScalingType(int h, int type)
{
    AVD_GUARD;
    Render* r = render(h);
    if (!r) return ErrNotInitialized;
    if (type < 1 || type > 3) return ErrInvalidArg;
    r->scaling = type;
    return Ok;
}

AVD_API int avd_render_enableCapture(int h, cbool enable)
{
    AVD_GUARD;
    Render* r = render(h);
    if (!r) return ErrNotInitialized;
    r->capture = enable != 0;
    return Ok;
}

AVD_API int avd_render_captureImage(int h, const char* fileName, int quality)
{
    AVD_GUARD;
    Render* r = render(h);
    if (!r) return ErrNotInitialized;
    if (!r->capture) return ErrWrongStatus;
    if (quality < 1 || quality > 100) return ErrInvalidArg;
    return Ok;
}

///////////////////////////// local record

AVD_API int avd_localrecord_init(int roomHandle, int* handle) { AVD_GUARD; return newModule(roomHandle, KLocalrecord, handle); }

AVD_API int avd_localrecord_uninit(int h) { AVD_GUARD; return dropModule(h, KLocalrecord); }

static int newRecorder(int h, const std::string& path, const std::string& id, int* len, bool needPath)
{
    Module* m = module(h, KLocalrecord);
    if (!m) return ErrNotInitialized;
    if ((needPath && path.empty()) || id.empty() || m->recorders.count(id)) return ErrInvalidArg;
    if (len && *len >= 1 && *len <= 59) *len = 60;
    m->recorders[id].path = path;
    return Ok;
}

AVD_API int avd_localrecord_createRecorder(int h, const char* path, const char* id, int* len, cbool continueDecode, cbool useDefault)
{
    AVD_GUARD;
    return newRecorder(h, str(path), str(id), len, true);
}

AVD_API int avd_localrecord_createRecorderWithStreamOut(int h, LocalrecordCallback* cb, const char* id, int* len, cbool continueDecode)
{
    AVD_GUARD;
    int ret = newRecorder(h, "", str(id), len, false);
    if (ret == Ok && cb) module(h, KLocalrecord)->lrec = *cb;
    return ret;
}

static Recorder* recorder(int h, const char* id, Module** m)
{
    *m = module(h, KLocalrecord);
    if (!*m) return nullptr;
    auto it = (*m)->recorders.find(str(id));
    return it == (*m)->recorders.end() ? nullptr : &it->second;
}

AVD_API int avd_localrecord_selectVideo4Recorder(int h, const char* id, const char* deviceId)
{
    AVD_GUARD;
    Module* m;
    Recorder* r = recorder(h, id, &m);
    if (!r) return m ? ErrNotFound : ErrNotInitialized;
    Client* c = client(m->room);
    PublishedCamera* p = published(roomOf(c), str(deviceId));
    bool subscribed = std::find(c->subscribedCameras.begin(), c->subscribedCameras.end(), str(deviceId)) != c->subscribedCameras.end();
    if (!p || (p->ownerId != selfId(c) && !subscribed)) return ErrNotFound;
    r->video = str(deviceId);
    return Ok;
}

AVD_API int avd_localrecord_selectAudio4Recorder(int h, const char* id, const char* userId)
{
    AVD_GUARD;
    Module* m;
    Recorder* r = recorder(h, id, &m);
    if (!r) return m ? ErrNotFound : ErrNotInitialized;
    if (!member(roomOf(client(m->room)), str(userId))) return ErrNotFound;
    r->audio.push_back(str(userId));
    return Ok;
}

static int allAudio(int h, const char* id, bool withoutMe)
{
    AVD_GUARD;
    Module* m;
    Recorder* r = recorder(h, id, &m);
    if (!r) return m ? ErrNotFound : ErrNotInitialized;
    r->allAudio = true;
    r->withoutMe = withoutMe;
    return Ok;
}

AVD_API int avd_localrecord_selectAllAudio4Recorder(int h, const char* id) { return allAudio(h, id, false); }

AVD_API int avd_localrecord_selectAllAudioWithoutMe4Recorder(int h, const char* id) { return allAudio(h, id, true); }

AVD_API int avd_localrecord_stopRecorder(int h, const char* id)
{
    AVD_GUARD;
    Module* m = module(h, KLocalrecord);
    if (!m) return ErrNotInitialized;
    return m->recorders.erase(str(id)) ? Ok : ErrNotFound;
}

AVD_API int avd_localrecord_stopRecorderAll(int h)
{
    AVD_GUARD;
    Module* m = module(h, KLocalrecord);
    if (!m) return ErrNotInitialized;
    m->recorders.clear();
    return Ok;
}
