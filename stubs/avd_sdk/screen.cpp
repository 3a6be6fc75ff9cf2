// Stand-in for the native AVD SDK: screen sharing and the screen recorder, over two stand-in
// screens. Nothing is captured, encoded or written to a file.
#include "avd_sdk.h"
#include <algorithm>

namespace avd {

struct LocalScreen { const char* id; const char* name; int type; };
static const LocalScreen Screens[] = {{"screen_0", "Desktop", 1}, {"window_1", "Stand-in Window", 2}}; // st_desktop, st_application

static CScreenWindow windowOf(const LocalScreen& s)
{
    CScreenWindow w{};
    fillVideoDevice(w.videodevice, s.id, s.name, s.name);
    w.type = s.type;
    return w;
}

static const LocalScreen* localScreen(const std::string& id)
{
    for (const LocalScreen& s : Screens)
        if (id == s.id) return &s;
    return nullptr;
}

static PublishedScreen* sharedBy(ScheduledRoom* r, const std::string& userId)
{
    if (r)
        for (PublishedScreen& p : r->screens)
            if (p.ownerId == userId) return &p;
    return nullptr;
}

static void tellScreen(ScheduledRoom& r, const PublishedScreen& p, bool published)
{
    std::string id = deviceId(p.win.videodevice);
    eachModule(getStr(r.info.roomId, sizeof r.info.roomId), "", KScreen, [&](int mh, Module& s) {
        Client* c = client(s.room);
        if (!published)
            c->subscribedScreens.erase(std::remove(c->subscribedScreens.begin(), c->subscribedScreens.end(), id), c->subscribedScreens.end());
        auto result = published ? s.screen.onPublishScreenResult : s.screen.onUnpublishScreenResult;
        if (selfId(c) == p.ownerId && result) result(mh, Ok, id.c_str());
        CScreenWindow copy = p.win;
        auto notify = published ? s.screen.onPublishScreenNotify : s.screen.onUnpublishScreenNotify;
        if (notify) notify(mh, &copy);
    });
}

void unpublishScreens(const std::string& roomId, const std::string& userId)
{
    auto it = engine().rooms.find(roomId);
    if (it == engine().rooms.end()) return;
    ScheduledRoom& r = it->second;
    while (PublishedScreen* p = sharedBy(&r, userId)) {
        PublishedScreen gone = *p;
        r.screens.erase(r.screens.begin() + (p - &r.screens[0]));
        tellScreen(r, gone, false);
    }
}

} // namespace avd

using namespace avd;

static Client* screenClient(int h) { return clientOf(h, KScreen); }

AVD_API int avd_screen_init(int roomHandle, ScreenCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KScreen, handle);
    if (ret == Ok && cb) engine().modules[*handle].screen = *cb;
    return ret;
}

AVD_API int avd_screen_uninit(int h) { AVD_GUARD; return dropModule(h, KScreen); }

AVD_API int avd_screen_publishScreen(int h, CScreenWindow* win)
{
    AVD_GUARD;
    Client* c = screenClient(h);
    if (!c) return ErrNotInitialized;
    if (!c->joined) return ErrWrongStatus;
    if (!win || !localScreen(deviceId(win->videodevice))) return ErrNotFound;
    ScheduledRoom* r = roomOf(c);
    if (sharedBy(r, selfId(c))) return ErrDuplicatePublish;
    PublishedScreen p;
    p.ownerId = selfId(c);
    p.win = windowOf(*localScreen(deviceId(win->videodevice)));
    p.win.videodevice.device.status = ds_published;
    r->screens.push_back(p);
    tellScreen(*r, p, true);
    return Ok;
}

AVD_API int avd_screen_unpublishScreen(int h)
{
    AVD_GUARD;
    Client* c = screenClient(h);
    if (!c) return ErrNotInitialized;
    if (!sharedBy(roomOf(c), selfId(c))) return ErrWrongStatus;
    unpublishScreens(c->roomId, selfId(c));
    return Ok;
}

AVD_API int avd_screen_swithToScreen(int h, const char* winId)
{
    AVD_GUARD;
    Client* c = screenClient(h);
    if (!c) return ErrNotInitialized;
    const LocalScreen* s = localScreen(str(winId));
    if (!s) return ErrNotFound;
    PublishedScreen* p = sharedBy(roomOf(c), selfId(c));
    if (!p) return ErrWrongStatus;
    p->win = windowOf(*s);
    p->win.videodevice.device.status = ds_published;
    return Ok;
}

AVD_API int avd_screen_subscribe(int h, const char* id)
{
    AVD_GUARD;
    Client* c = screenClient(h);
    if (!c) return ErrNotInitialized;
    int result = ErrNotFound;
    if (ScheduledRoom* r = roomOf(c))
        for (const PublishedScreen& p : r->screens)
            if (deviceId(p.win.videodevice) == str(id)) result = p.ownerId == selfId(c) ? ErrInvalidArg : Ok;
    if (result == Ok) c->subscribedScreens.push_back(str(id));
    Module* s = module(h, KScreen);
    if (s->screen.onSubscribeResult) s->screen.onSubscribeResult(h, result, str(id).c_str());
    return Ok;
}

AVD_API int avd_screen_unsubscribe(int h, const char* id)
{
    AVD_GUARD;
    Client* c = screenClient(h);
    if (!c) return ErrNotInitialized;
    c->subscribedScreens.erase(std::remove(c->subscribedScreens.begin(), c->subscribedScreens.end(), str(id)), c->subscribedScreens.end());
    Module* s = module(h, KScreen);
    if (s->screen.onUnsubscribeResult) s->screen.onUnsubscribeResult(h, Ok, str(id).c_str());
    return Ok;
}

static std::vector<CScreenWindow> screens(int h, bool subscribedOnly)
{
    std::vector<CScreenWindow> wins;
    Client* c = screenClient(h);
    if (ScheduledRoom* r = roomOf(c))
        for (const PublishedScreen& p : r->screens) {
            std::string id = deviceId(p.win.videodevice);
            if (!subscribedOnly || std::find(c->subscribedScreens.begin(), c->subscribedScreens.end(), id) != c->subscribedScreens.end())
                wins.push_back(p.win);
        }
    return wins;
}

AVD_API int avd_screen_getPublishedScreenCount(int h) { AVD_GUARD; return (int)screens(h, false).size(); }

AVD_API int avd_screen_getPublishedScreen(int h, uint32_t index, CScreenWindow* win) { AVD_GUARD; return itemAt(screens(h, false), index, win); }

AVD_API int avd_screen_getSubscribedScreenCount(int h) { AVD_GUARD; return (int)screens(h, true).size(); }

AVD_API int avd_screen_getSubscribedScreen(int h, uint32_t index, CScreenWindow* win) { AVD_GUARD; return itemAt(screens(h, true), index, win); }

AVD_API int avd_screen_attachRender(int h, const char* id, int render) { AVD_GUARD; return attachRender(screenClient(h), str(id), render); }

AVD_API int avd_screen_detachRender(int h, int render) { AVD_GUARD; return detachRender(screenClient(h), render); }

AVD_API int avd_screen_detachRenderWithDeviceId(int h, const char* id) { AVD_GUARD; return detachDevice(screenClient(h), str(id)); }

AVD_API uint32_t avd_screen_getScreenWindowCount(int h) { AVD_GUARD; return screenClient(h) ? 2 : 0; }

AVD_API int avd_screen_getScreenWindow(int h, uint32_t index, CScreenWindow* win)
{
    AVD_GUARD;
    if (!screenClient(h)) return ErrNotInitialized;
    std::vector<CScreenWindow> all;
    for (const LocalScreen& s : Screens) all.push_back(windowOf(s));
    return itemAt(all, index, win);
}

// wins points to the pointer of a block the caller made; size is set to the screens written.
AVD_API int avd_getScreenWindows(int* size, void* wins)
{
    AVD_GUARD;
    if (!size || !wins) return ErrInvalidArg;
    CScreenWindow* block = *(CScreenWindow**)wins;
    int n = 0;
    for (const LocalScreen& s : Screens) block[n++] = windowOf(s);
    *size = n;
    return Ok;
}

///////////////////////////// screen recorder

static ScreenRecorder* recorder(int h)
{
    auto it = engine().screenRecorders.find(h);
    return it == engine().screenRecorders.end() ? nullptr : &it->second;
}

AVD_API int avd_screenrecorder_create(int* handle)
{
    AVD_GUARD;
    if (!handle) return ErrInvalidArg;
    *handle = nextId();
    engine().screenRecorders[*handle] = ScreenRecorder{};
    return Ok;
}

AVD_API int avd_screenrecorder_destroy(int h) { AVD_GUARD; return engine().screenRecorders.erase(h) ? Ok : ErrNotInitialized; }

#define RECORDER(r) ScreenRecorder* r = recorder(h); if (!r) return ErrNotInitialized

AVD_API int avd_screenrecorder_setRecorderFile(int h, const char* file) { AVD_GUARD; RECORDER(r); r->file = str(file); return Ok; }

AVD_API int avd_screenrecorder_setVideoFps(int h, uint32_t fps) { AVD_GUARD; RECORDER(r); r->fps = fps; return Ok; }

AVD_API int avd_screenrecorder_setVideoBitRate(int h, uint32_t bitRate) { AVD_GUARD; RECORDER(r); r->bitRate = bitRate; return Ok; }

AVD_API int avd_screenrecorder_setVideoResolution(int h, uint32_t w, uint32_t ht) { AVD_GUARD; RECORDER(r); r->width = w; r->height = ht; return Ok; }

AVD_API int avd_screenrecorder_setRecordedAudio(int h, int audio) { AVD_GUARD; RECORDER(r); r->audio = audio; return Ok; }

AVD_API int avd_screenrecorder_setRecordedScreen(int h, CScreenWindow* win)
{
    AVD_GUARD;
    RECORDER(r);
    if (!win || !localScreen(deviceId(win->videodevice))) return ErrNotFound;
    r->screen = deviceId(win->videodevice);
    return Ok;
}

AVD_API int avd_screenrecorder_startScreenRecord(int h)
{
    AVD_GUARD;
    RECORDER(r);
    if (r->file.empty() || r->screen.empty()) return ErrWrongStatus;
    r->started = true;
    r->paused = false;
    return Ok;
}

AVD_API int avd_screenrecorder_stopScreenRecord(int h)
{
    AVD_GUARD;
    RECORDER(r);
    if (!r->started) return ErrWrongStatus;
    r->started = r->paused = false;
    return Ok;
}

AVD_API int avd_screenrecorder_pauseScreenRecord(int h) { AVD_GUARD; RECORDER(r); r->paused = true; return Ok; }

AVD_API int avd_screenrecorder_restoreScreenRecord(int h) { AVD_GUARD; RECORDER(r); r->paused = false; return Ok; }

AVD_API cbool avd_screenrecorder_isStarted(int h) { AVD_GUARD; ScreenRecorder* r = recorder(h); return r && r->started; }
