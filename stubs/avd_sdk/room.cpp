// Stand-in for the native AVD SDK: room handles (join, leave, data, options, stats) and the user
// manager, over the in-memory server model of avd_sdk.h. Nothing goes over a network.
#include "avd_sdk.h"
#include <algorithm>
#include <chrono>

namespace avd {

int64_t nowMs()
{
    using namespace std::chrono;
    return duration_cast<milliseconds>(steady_clock::now().time_since_epoch()).count();
}

Client* client(int h)
{
    auto it = engine().clients.find(h);
    return it == engine().clients.end() ? nullptr : &it->second;
}

Client* clientOf(int moduleHandle, Kind kind)
{
    Module* m = module(moduleHandle, kind);
    return m ? client(m->room) : nullptr;
}

Member* joinedSelf(Client* c, ScheduledRoom** room, int* ret)
{
    *ret = !c ? ErrNotInitialized : !c->joined ? ErrWrongStatus : Ok;
    *room = roomOf(c);
    return *ret == Ok ? member(*room, selfId(c)) : nullptr;
}

ScheduledRoom* roomOf(const Client* c)
{
    if (!c) return nullptr;
    auto it = engine().rooms.find(c->roomId);
    return it == engine().rooms.end() ? nullptr : &it->second;
}

Module* module(int h, Kind kind)
{
    auto it = engine().modules.find(h);
    return it == engine().modules.end() || it->second.kind != kind ? nullptr : &it->second;
}

int moduleOf(int roomHandle, Kind kind)
{
    for (auto& kv : engine().modules)
        if (kv.second.kind == kind && kv.second.room == roomHandle) return kv.first;
    return 0;
}

Member* member(ScheduledRoom* r, const std::string& userId)
{
    if (!r) return nullptr;
    for (Member& m : r->members)
        if (getStr(m.user.userId, sizeof m.user.userId) == userId) return &m;
    return nullptr;
}

uint32_t statusOf(const ScheduledRoom& r, const Member& m)
{
    std::string id = getStr(m.user.userId, sizeof m.user.userId);
    uint32_t s = m.user.status | microphone_has | camera_has;
    if (m.micOn) s |= microphone_on;
    for (const PublishedCamera& p : r.cameras)
        if (p.ownerId == id) s |= camera_on;
    for (const PublishedScreen& p : r.screens)
        if (p.ownerId == id) s |= screen_on;
    return s;
}

User userOf(const ScheduledRoom& r, const Member& m)
{
    User u = m.user;
    u.status = statusOf(r, m);
    return u;
}

std::string selfId(const Client* c)
{
    return c && c->joined ? getStr(c->last.userId, sizeof c->last.userId) : std::string();
}

// Local devices of the stand-in: cameras, microphones, speaker and screens.
static bool isLocalDevice(const std::string& id)
{
    static const char* ids[] = {"camera_1", "camera_2", "microphone_1", "fake_audio_device", "speaker_1", "screen_0", "window_1"};
    for (const char* d : ids)
        if (id == d) return true;
    return false;
}

std::string ownerOf(const Client* c, const std::string& deviceId)
{
    ScheduledRoom* r = roomOf(c);
    if (r) {
        for (const PublishedCamera& p : r->cameras)
            if (getStr(p.cam.videodevice.device.id, sizeof p.cam.videodevice.device.id) == deviceId) return p.ownerId;
        for (const PublishedScreen& p : r->screens)
            if (getStr(p.win.videodevice.device.id, sizeof p.win.videodevice.device.id) == deviceId) return p.ownerId;
    }
    return isLocalDevice(deviceId) ? selfId(c) : std::string();
}

int newModule(int roomHandle, Kind kind, int* handle)
{
    if (!handle) return ErrInvalidArg;
    *handle = 0;
    if (!client(roomHandle)) return ErrNotInitialized;
    *handle = nextId();
    Module& m = engine().modules[*handle];
    m.kind = kind;
    m.room = roomHandle;
    return Ok;
}

int dropModule(int h, Kind kind)
{
    if (!module(h, kind)) return ErrNotInitialized;
    engine().modules.erase(h);
    return Ok;
}

void removeMember(ScheduledRoom& r, const std::string& userId)
{
    std::string roomId = getStr(r.info.roomId, sizeof r.info.roomId);
    unpublishAll(roomId, userId);
    Member* m = member(&r, userId);
    if (!m) return;
    if (m->micOn) setMicrophone(r, *m, false);
    m = member(&r, userId);
    User u = userOf(r, *m);
    r.members.erase(r.members.begin() + (m - &r.members[0]));
    eachModule(roomId, userId, KUserManager, [&](int mh, Module& um) {
        if (um.um.onUserLeaveNotify) um.um.onUserLeaveNotify(mh, &u);
    });
}

void leaveRoom(int h, Client& c)
{
    if (ScheduledRoom* r = roomOf(&c)) removeMember(*r, selfId(&c));
    c.joined = false;
    c.subscribedAudio.clear();
    c.subscribedCameras.clear();
    c.subscribedScreens.clear();
}

void releaseAll()
{
    Engine& e = engine();
    std::vector<int> hs;
    for (auto& kv : e.clients) hs.push_back(kv.first);
    for (int h : hs)
        if (Client* c = client(h))
            if (c->joined) leaveRoom(h, *c);
    e.clients.clear();
    e.modules.clear();
}

} // namespace avd

using namespace avd;

static int joinAs(int h, Client& c, const User& user)
{
    ScheduledRoom* r = roomOf(&c);
    std::string id = getStr(user.userId, sizeof user.userId);
    int result = Ok;
    if (!r) result = ErrRoomNone;
    else if (c.joined || member(r, id)) result = ErrDuplicateJoin;
    else if (id.empty()) result = ErrInvalidArg;
    if (result == Ok) {
        Member m;
        m.user = user;
        m.user.status = 0;
        r->members.push_back(m);
        c.joined = c.hasJoined = true;
        c.last = m.user;
        User u = userOf(*r, r->members.back());
        eachModule(c.roomId, id, KUserManager, [&](int mh, Module& um) {
            if (um.um.onUserJoinNotify) um.um.onUserJoinNotify(mh, &u);
        });
    }
    if (c.cb.onJoinResult) c.cb.onJoinResult(h, result);
    return Ok;
}

AVD_API int avd_room_init(const char* roomId, RoomCallback* cb, int* handle)
{
    AVD_GUARD;
    if (!handle) return ErrInvalidArg;
    *handle = nextId();
    Client& c = engine().clients[*handle];
    c.roomId = str(roomId);
    if (cb) c.cb = *cb;
    return Ok;
}

AVD_API int avd_room_uninit(int h)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    if (c->joined) leaveRoom(h, *c);
    engine().clients.erase(h);
    for (auto it = engine().modules.begin(); it != engine().modules.end();) // what the wrapper leaves
        it = it->second.room == h ? engine().modules.erase(it) : std::next(it);
    return Ok;
}

AVD_API int avd_room_join(int h, User* user, const char* password, const char* token)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    if (!user) return ErrInvalidArg;
    return joinAs(h, *c, *user);
}

AVD_API int avd_room_reJoin(int h)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    if (!c->hasJoined) return ErrWrongStatus;
    if (c->joined) leaveRoom(h, *c);
    return joinAs(h, *c, c->last);
}

AVD_API int avd_room_leave(int h, int reason)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    if (!c->joined) return ErrWrongStatus;
    leaveRoom(h, *c);
    return Ok;
}

AVD_API int avd_room_close(int h)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(client(h));
    if (!r) return client(h) ? ErrRoomNone : ErrNotInitialized;
    r->status = 3; // rs_closed
    return Ok;
}

AVD_API int avd_room_kickoutUser(int h, int reason, const char* userId)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    ScheduledRoom* r = roomOf(c);
    if (!member(r, str(userId))) return ErrNotFound;
    std::string from = selfId(c);
    bool found = false;
    eachClient(c->roomId, "", [&](int kh, Client& k) {
        if (selfId(&k) != str(userId)) return;
        found = true;
        leaveRoom(kh, k);
        if (k.cb.onLeaveIndication) k.cb.onLeaveIndication(kh, reason, from.c_str());
    });
    if (!found) removeMember(*r, str(userId)); // an outgoing user
    return Ok;
}

AVD_API int avd_room_updateRoomStatus(int h, int status)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(client(h));
    if (!r) return client(h) ? ErrRoomNone : ErrNotInitialized;
    r->status = status;
    return Ok;
}

AVD_API int avd_room_getRoomStatus(int h)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(client(h));
    return r ? r->status : 0;
}

AVD_API int avd_room_getAppData(int h, const char* key, uint8_t* value, uint32_t* len)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(client(h));
    if (!r) { putOut(value, len, ""); return ErrNotInitialized; }
    return putValue(r->appData, str(key), value, len);
}

AVD_API int avd_room_updateAppData(int h, const char* key, const char* value)
{
    AVD_GUARD;
    Client* c = client(h);
    ScheduledRoom* r = roomOf(c);
    if (!r) return c ? ErrRoomNone : ErrNotInitialized;
    r->appData[str(key)] = str(value);
    eachClient(c->roomId, selfId(c), [&](int kh, Client& k) {
        if (k.cb.onAppDataNotify) k.cb.onAppDataNotify(kh, str(key).c_str(), str(value).c_str());
    });
    return Ok;
}

AVD_API int avd_room_getRoomId(int h, uint8_t* value, uint32_t* len)
{
    AVD_GUARD;
    Client* c = client(h);
    putOut(value, len, c ? c->roomId : "");
    return c ? Ok : ErrNotInitialized;
}

static int roomText(int h, uint8_t* value, uint32_t* len, std::string (*get)(const RoomInfo&))
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(client(h));
    putOut(value, len, r ? get(r->info) : "");
    return r ? Ok : (client(h) ? ErrRoomNone : ErrNotInitialized);
}

AVD_API int avd_room_getAppRoomId(int h, uint8_t* value, uint32_t* len)
{
    return roomText(h, value, len, [](const RoomInfo& i) { return getStr(i.appRoomId, sizeof i.appRoomId); });
}

AVD_API int avd_room_getRoomName(int h, uint8_t* value, uint32_t* len)
{
    return roomText(h, value, len, [](const RoomInfo& i) { return getStr(i.roomName, sizeof i.roomName); });
}

AVD_API int avd_room_getRoomTopic(int h, uint8_t* value, uint32_t* len)
{
    return roomText(h, value, len, [](const RoomInfo& i) { return getStr(i.roomTopic, sizeof i.roomTopic); });
}

AVD_API int avd_room_getRoomInfo(int h, RoomInfo* info)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(client(h));
    if (!info) return ErrInvalidArg;
    if (!r) { *info = RoomInfo{}; return client(h) ? ErrRoomNone : ErrNotInitialized; }
    *info = r->info;
    info->status = r->status;
    return Ok;
}

static int sendData(int h, const uint8_t* data, uint32_t len, const char* toId, bool isPrivate)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    if (!c->joined) return ErrWrongStatus;
    if (isPrivate && !member(roomOf(c), str(toId))) return ErrNotFound;
    c->bytesSent += len;
    c->packetsSent++;
    std::string from = selfId(c);
    eachClient(c->roomId, from, [&](int kh, Client& k) {
        if (!isPrivate && k.cb.onPublicData) k.cb.onPublicData(kh, data, len, from.c_str());
        if (isPrivate && selfId(&k) == str(toId) && k.cb.onPrivateData) k.cb.onPrivateData(kh, data, len, from.c_str());
    });
    return Ok;
}

AVD_API int avd_room_sendPublicData(int h, const uint8_t* data, uint32_t len) { return sendData(h, data, len, nullptr, false); }

AVD_API int avd_room_sendPrivateData(int h, const uint8_t* data, uint32_t len, const char* toId) { return sendData(h, data, len, toId, true); }

AVD_API int avd_room_enableStats(int h, cbool enable)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    c->stats = enable != 0;
    return Ok;
}

AVD_API int avd_room_getRoomStats(int h, RoomStats* stats)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!stats) return ErrInvalidArg;
    *stats = RoomStats{};
    if (!c) return ErrNotInitialized;
    stats->netstats.bytes_sent = c->bytesSent;
    stats->netstats.packets_sent = c->packetsSent;
    return Ok;
}

AVD_API int avd_room_setOption2(int h, int type, const char* value)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) return ErrNotInitialized;
    c->options[type] = str(value);
    return Ok;
}

AVD_API int avd_room_getOption2(int h, int type, uint8_t* value, uint32_t* len)
{
    AVD_GUARD;
    Client* c = client(h);
    if (!c) { putOut(value, len, ""); return ErrNotInitialized; }
    return putValue(c->options, type, value, len);
}

///////////////////////////// usermanager

static Client* umClient(int h) { return clientOf(h, KUserManager); }

AVD_API int avd_usermanager_init(int roomHandle, UserManagerCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KUserManager, handle);
    if (ret == Ok && cb) engine().modules[*handle].um = *cb;
    return ret;
}

AVD_API int avd_usermanager_uninit(int h) { AVD_GUARD; return dropModule(h, KUserManager); }

static Member* selfMember(int h, ScheduledRoom** room, int* ret) { return joinedSelf(umClient(h), room, ret); }

static void tellUsers(int h, void (*tell)(int mh, Module& um, User* u, const std::string& from), User* u)
{
    Client* c = umClient(h);
    std::string from = selfId(c);
    eachModule(c->roomId, from, KUserManager, [&](int mh, Module& um) { tell(mh, um, u, from); });
}

AVD_API int avd_usermanager_updateUser(int h, User* user)
{
    AVD_GUARD;
    Client* c = umClient(h);
    if (!c) return ErrNotInitialized;
    ScheduledRoom* r = roomOf(c);
    Member* m = user ? member(r, getStr(user->userId, sizeof user->userId)) : nullptr;
    if (!m) return ErrNotFound;
    memcpy(m->user.userName, user->userName, sizeof m->user.userName);
    memcpy(m->user.userData, user->userData, sizeof m->user.userData);
    User u = userOf(*r, *m);
    tellUsers(h, [](int mh, Module& um, User* u, const std::string&) {
        if (um.um.onUserUpdateNotify) um.um.onUserUpdateNotify(mh, u);
    }, &u);
    return Ok;
}

AVD_API int avd_usermanager_getSelfUser(int h, User* user)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = selfMember(h, &r, &ret);
    if (!user) return ErrInvalidArg;
    *user = m ? userOf(*r, *m) : User{};
    return ret;
}

AVD_API int avd_usermanager_getSelfUserId(int h, uint8_t* userId, uint32_t* size)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = selfMember(h, &r, &ret);
    putOut(userId, size, m ? getStr(m->user.userId, sizeof m->user.userId) : "");
    return ret;
}

AVD_API int avd_usermanager_getSelfUserData(int h, uint8_t* data, uint32_t* size)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = selfMember(h, &r, &ret);
    putOut(data, size, m ? getStr(m->user.userData, sizeof m->user.userData) : "");
    return ret;
}

AVD_API int avd_usermanager_hasUser(int h, const char* userId)
{
    AVD_GUARD;
    return member(roomOf(umClient(h)), str(userId)) ? 1 : 0;
}

AVD_API int avd_usermanager_updateSelfUserData(int h, const char* data)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = selfMember(h, &r, &ret);
    if (!m) return ret;
    putStr(m->user.userData, sizeof m->user.userData, str(data));
    Client* c = umClient(h);
    std::string from = selfId(c), d = str(data);
    eachModule(c->roomId, from, KUserManager, [&](int mh, Module& um) {
        if (um.um.onUserDataNotify) um.um.onUserDataNotify(mh, (const uint8_t*)d.data(), (uint32_t)d.size(), from.c_str());
    });
    return Ok;
}

AVD_API int avd_usermanager_updateSelfUserStatus(int h, uint32_t status)
{
    AVD_GUARD;
    ScheduledRoom* r; int ret;
    Member* m = selfMember(h, &r, &ret);
    if (!m) return ret;
    m->user.status = status;
    uint32_t s = statusOf(*r, *m);
    Client* c = umClient(h);
    std::string from = selfId(c);
    eachModule(c->roomId, from, KUserManager, [&](int mh, Module& um) {
        if (um.um.onUserStatusNotify) um.um.onUserStatusNotify(mh, s, from.c_str());
    });
    return Ok;
}

AVD_API int avd_usermanager_getUser(int h, const char* userId, User* user)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(umClient(h));
    Member* m = member(r, str(userId));
    if (!user) return ErrInvalidArg;
    *user = m ? userOf(*r, *m) : User{};
    return m ? Ok : (umClient(h) ? ErrNotFound : ErrNotInitialized);
}

AVD_API uint32_t avd_usermanager_getParticipantsCount(int h)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(umClient(h));
    return r ? (uint32_t)r->members.size() : 0;
}

AVD_API int avd_usermanager_getParticipants(int h, uint32_t begin, uint32_t* count, User* users)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(umClient(h));
    if (!count) return ErrInvalidArg;
    if (!r) { *count = 0; return ErrNotInitialized; }
    uint32_t n = 0;
    for (uint32_t i = begin; i < r->members.size() && n < *count; ++i, ++n)
        users[n] = userOf(*r, r->members[i]);
    *count = n;
    return Ok;
}

AVD_API int avd_usermanager_isSelfUser(int h, const char* userId)
{
    AVD_GUARD;
    Client* c = umClient(h);
    return c && c->joined && selfId(c) == str(userId) ? 1 : 0;
}

AVD_API int avd_usermanager_isSelfDevice(int h, const char* deviceId)
{
    AVD_GUARD;
    Client* c = umClient(h);
    return c && c->joined && ownerOf(c, str(deviceId)) == selfId(c) ? 1 : 0;
}

static int ownerText(int h, const char* deviceId, uint8_t* buf, uint32_t* size, bool name)
{
    AVD_GUARD;
    Client* c = umClient(h);
    Member* m = member(roomOf(c), ownerOf(c, str(deviceId)));
    putOut(buf, size, !m ? "" : name ? getStr(m->user.userName, sizeof m->user.userName) : getStr(m->user.userId, sizeof m->user.userId));
    return m ? Ok : (c ? ErrNotFound : ErrNotInitialized);
}

AVD_API int avd_usermanager_getOwnerId(int h, const char* deviceId, uint8_t* userId, uint32_t* size) { return ownerText(h, deviceId, userId, size, false); }

AVD_API int avd_usermanager_getOwnerName(int h, const char* deviceId, uint8_t* name, uint32_t* size) { return ownerText(h, deviceId, name, size, true); }
