// Stand-in for the native AVD SDK (see ../../README.md and STAND-IN.md in the shared folder).
// Not the product: an in-memory model of one server (rooms, users, published devices, chat,
// boards, records) and a few stand-in devices. It renders, captures, encodes and records
// nothing and writes no media file. Every entry point is extern "C", cdecl, and mirrors the
// C# declarations in 002_dorritixavd/src/imp/CApi.cs.
#pragma once
#include <cstdint>
#include <cstring>
#include <map>
#include <mutex>
#include <string>
#include <vector>

#define AVD_API extern "C" __attribute__((visibility("default")))

namespace avd {

// Codes of ErrorCode.cs that the stand-in gives.
enum {
    Ok = 0,
    ErrNotInitialized = 1002,
    ErrInvalidArg = 1008,
    ErrNotFound = 1011,
    ErrWrongStatus = 1015,
    ErrRoomNone = 404,
    ErrRoomInUsed = 413,
    ErrDuplicatePublish = 802,
    ErrDuplicateJoin = 804,
    ErrNotSupportResolution = 1028,
};

typedef int32_t cbool; // C# bool: a 4-byte int

// ----- structs mirroring the C# ones field for field
struct RoomInfo {
    char roomId[64];
    uint8_t roomName[256];
    char appRoomId[64];
    uint8_t roomTopic[256];
    char ownerId[40];
    char hostId[40];
    char hostPassword[16];
    char confPassword[16];
    uint32_t startTime, duration, bandwidth, maxAttendee, maxAudio, maxVideo, roomMode;
    int32_t status;
};

struct EngineCallback {
    void (*onInitResult)(int result);
    void (*onUninitResult)(int result);
    void (*onFindRoomsResult)(uint32_t callId, int result, RoomInfo* rooms, uint32_t numOfRoom);
    void (*onGetRoomResult)(uint32_t callId, int result, RoomInfo* room);
    void (*onScheduleRoomResult)(uint32_t callId, int result, const char* roomId);
    void (*onCancelRoomResult)(uint32_t callId, int result, const char* roomId);
    void (*onGetUsersCountResult)(uint32_t callId, int result, uint32_t usersCount, const char* roomId);
};

// ----- the server model
struct ScheduledRoom {
    RoomInfo info;
    std::vector<std::string> members; // ids of the joined users, in join order
};

struct Engine {
    bool working = false;
    EngineCallback cb{};
    std::map<int, std::string> options;
    std::string logParams, logFile;
    std::string proxy;
    std::map<std::string, ScheduledRoom> rooms; // by room id
};

Engine& engine();
std::recursive_mutex& mutex();
int nextId(); // handles and ids the stand-in gives out: positive, from one counter

// Writes s into a zero-filled buffer of n bytes, keeping a terminator.
void putStr(void* dst, size_t n, const std::string& s);
// Reads a zero-terminated string from a fixed buffer of n bytes.
std::string getStr(const void* src, size_t n);
inline std::string str(const char* s) { return s ? std::string(s) : std::string(); }
// Writes s into a caller's buffer of *len bytes and sets *len to the bytes written.
void putOut(uint8_t* buf, uint32_t* len, const std::string& s);

} // namespace avd

#define AVD_GUARD std::lock_guard<std::recursive_mutex> avd_guard_(avd::mutex())
