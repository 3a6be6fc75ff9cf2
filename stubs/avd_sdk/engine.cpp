// Stand-in for the native AVD SDK: the engine area (init, options, room schedule). No server is
// asked; rooms are kept in memory. See avd_sdk.h.
#include "avd_sdk.h"

namespace avd {

Engine& engine() { static Engine e; return e; }
std::recursive_mutex& mutex() { static std::recursive_mutex m; return m; }
int nextId() { static int counter = 0; return ++counter; }

void putStr(void* dst, size_t n, const std::string& s)
{
    if (!dst || n == 0) return;
    memset(dst, 0, n);
    memcpy(dst, s.data(), s.size() < n - 1 ? s.size() : n - 1);
}

std::string getStr(const void* src, size_t n)
{
    if (!src) return std::string();
    const char* p = (const char*)src;
    return std::string(p, strnlen(p, n));
}

void putOut(uint8_t* buf, uint32_t* len, const std::string& s)
{
    if (!buf || !len || *len == 0) return;
    putStr(buf, *len, s);
    *len = (uint32_t)strnlen((const char*)buf, *len);
}

static const uint32_t FunctionsAll = 0x03F707FF; // FunctionType.ft_all
static const char* Version = "3.0.0-stand-in";

static const std::map<int, std::string> ErrorMessages = {
    {ErrNotInitialized, "not initialized or already released"},
    {ErrInvalidArg, "invalid argument"},
    {ErrNotFound, "not found"},
    {ErrWrongStatus, "wrong status"},
    {ErrRoomNone, "no such room"},
    {ErrRoomInUsed, "room id in use"},
    {ErrDuplicatePublish, "already published"},
    {ErrDuplicateJoin, "already joined"},
    {ErrNotSupportResolution, "resolution not supported"},
};

void releaseAll(); // room.cpp: room handles and their modules

} // namespace avd

using namespace avd;

AVD_API int avd_engine_init(EngineCallback* cb, const char* serverUrl, const char* appKey, const char* appSecret)
{
    AVD_GUARD;
    Engine& e = engine();
    e.cb = cb ? *cb : EngineCallback{};
    e.working = true;
    if (e.cb.onInitResult) e.cb.onInitResult(Ok);
    return Ok;
}

AVD_API int avd_engine_uninit()
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    releaseAll();
    e.working = false;
    if (e.cb.onUninitResult) e.cb.onUninitResult(Ok);
    return Ok;
}

AVD_API int avd_engine_isWorking() { AVD_GUARD; return engine().working ? 1 : 0; }

AVD_API int avd_engine_setLogParams(const char* params, const char* filename)
{
    AVD_GUARD;
    engine().logParams = str(params);
    engine().logFile = str(filename);
    return Ok;
}

AVD_API int avd_engine_getVersion(uint8_t* buff, uint32_t len)
{
    putOut(buff, &len, Version);
    return Ok;
}

AVD_API int avd_engine_getErrorMessage(int code, uint8_t* result, uint32_t* len)
{
    auto it = ErrorMessages.find(code);
    putOut(result, len, it != ErrorMessages.end() ? it->second : "error " + std::to_string(code));
    return Ok;
}

AVD_API int avd_engine_setProxy(int type, const char* ip, int port, const char* username, const char* password)
{
    AVD_GUARD;
    engine().proxy = std::to_string(type) + " " + str(ip) + ":" + std::to_string(port) + " " + str(username);
    return Ok;
}

AVD_API int avd_engine_hasFunction(int ft) { return ft != 0 && ((uint32_t)ft & FunctionsAll) == (uint32_t)ft ? 1 : 0; }

AVD_API int avd_engine_getFunctions() { return (int)FunctionsAll; }

AVD_API int avd_engine_setOption2(int type, const char* value)
{
    AVD_GUARD;
    engine().options[type] = str(value);
    return Ok;
}

AVD_API int avd_engine_getOption2(int type, uint8_t* buff, uint32_t* len)
{
    AVD_GUARD;
    return putValue(engine().options, type, buff, len);
}

AVD_API int avd_engine_scheduleRoom(uint32_t* callId, RoomInfo* info)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    if (!info) return ErrInvalidArg;
    std::string id = getStr(info->roomId, sizeof info->roomId);
    int result = Ok;
    if (id.empty()) id = std::to_string(nextId());
    if (e.rooms.count(id)) {
        result = ErrRoomInUsed;
    } else {
        ScheduledRoom& r = e.rooms[id];
        r.info = *info;
        putStr(r.info.roomId, sizeof r.info.roomId, id);
    }
    if (e.cb.onScheduleRoomResult) e.cb.onScheduleRoomResult(*callId, result, id.c_str());
    return Ok;
}

static int reportRoom(uint32_t* callId, const ScheduledRoom* r)
{
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    RoomInfo none{};
    if (e.cb.onGetRoomResult) e.cb.onGetRoomResult(*callId, r ? Ok : ErrRoomNone, r ? (RoomInfo*)&r->info : &none);
    return Ok;
}

AVD_API int avd_engine_getRoomByRoomId(uint32_t* callId, const char* roomId)
{
    AVD_GUARD;
    auto it = engine().rooms.find(str(roomId));
    return reportRoom(callId, it == engine().rooms.end() ? nullptr : &it->second);
}

AVD_API int avd_engine_getRoomByAppRoomId(uint32_t* callId, const char* appRoomId)
{
    AVD_GUARD;
    for (auto& kv : engine().rooms)
        if (getStr(kv.second.info.appRoomId, sizeof kv.second.info.appRoomId) == str(appRoomId))
            return reportRoom(callId, &kv.second);
    return reportRoom(callId, nullptr);
}

AVD_API int avd_engine_cancelRoom(uint32_t* callId, const char* roomId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    int result = e.rooms.erase(str(roomId)) ? Ok : ErrRoomNone;
    if (e.cb.onCancelRoomResult) e.cb.onCancelRoomResult(*callId, result, str(roomId).c_str());
    return Ok;
}

AVD_API int avd_engine_getUsersCount(uint32_t* callId, const char* roomId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    auto it = e.rooms.find(str(roomId));
    uint32_t count = it == e.rooms.end() ? 0 : (uint32_t)it->second.members.size();
    if (e.cb.onGetUsersCountResult)
        e.cb.onGetUsersCountResult(*callId, it == e.rooms.end() ? ErrRoomNone : Ok, count, str(roomId).c_str());
    return Ok;
}
