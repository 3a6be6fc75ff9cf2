// Stand-in for the native AVD SDK (see ../../README.md and STAND-IN.md in the shared folder).
// Not the product: an in-memory model of one server (rooms, users, published devices, chat,
// boards, records) and a few stand-in devices. It renders, captures, encodes and records
// nothing and writes no media file. Every entry point is extern "C", cdecl, and mirrors the
// C# declarations in dorritix.avd/imp/CApi.cs.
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

struct User {
    char userId[40];
    uint8_t userName[32];
    char userData[128];
    uint32_t status; // UserStatus
};

struct TUserId { char userId[40]; };

struct CDevice {
    char id[256];
    uint8_t name[64];
    int32_t status; // DeviceStatus
};

struct CVideoDevice {
    CDevice device;
    uint32_t level;
    uint8_t description[128];
    uint32_t deviceQualities;
    uint32_t publishedQualities;
};

struct CCamera { CVideoDevice videodevice; int32_t type; };        // CameraType
struct CScreenWindow { CVideoDevice videodevice; int32_t type; };  // ScreenType
struct CameraCapability { uint32_t width, height, maxFPS; };

struct Message {
    uint32_t timestamp;
    char fromId[40];
    uint8_t fromName[32];
    uint8_t message[1024];
};

struct NetworkStats {
    int32_t bps_received, bps_sent, lostpercent, lostpercent_received, lostpercent_sent;
    int64_t bytes_received, bytes_sent, packets_lost, packets_lost_received, packets_lost_sent,
        packets_received, packets_sent;
};

struct RoomStats {
    NetworkStats netstats;
    int32_t available_receive_bandwidth, available_send_bandwidth;
    char local_address[64], remote_address[64], transport_type[32];
};

struct MediaStats {
    NetworkStats netstats;
    char media_type[32], codec_name[32];
    int32_t audio_input_level, audio_output_level, frame_width, frame_height, frame_rate;
};

struct CAudioInfo {
    int32_t input_level, output_level, count;
    char userids[40 * 16];
    int32_t levels[16];
};

struct RecordInfo {
    char id[256];
    uint8_t name[64];
    uint8_t description[128];
    uint8_t tags[128];
    char userId[40];
    int32_t fileType, audioType, videoType;
    char url[256];
    int64_t size;
    char createTime[64];
    int64_t duration;
    int32_t status; // RecordStatus
    char roomId[64];
};

struct TColor { uint8_t r, g, b, a; };

struct TWhiteboard {
    TColor clr;
    uint8_t boardId[128];
    uint8_t ownId[40];
    uint8_t title[128];
    uint8_t description[128];
    uint8_t filenamebkg[128];
    uint32_t width, height, displayheight, displaywidth, wndid, parentid;
    cbool toolbar;
};

// ----- callback structs, in the field order of dorritix.avd.imp
struct EngineCallback {
    void (*onInitResult)(int result);
    void (*onUninitResult)(int result);
    void (*onFindRoomsResult)(uint32_t callId, int result, RoomInfo* rooms, uint32_t numOfRoom);
    void (*onGetRoomResult)(uint32_t callId, int result, RoomInfo* room);
    void (*onScheduleRoomResult)(uint32_t callId, int result, const char* roomId);
    void (*onCancelRoomResult)(uint32_t callId, int result, const char* roomId);
    void (*onGetUsersCountResult)(uint32_t callId, int result, uint32_t usersCount, const char* roomId);
};

struct OutgoingCallback {
    void (*onCreateOutgoingUser)(uint32_t callId, int result, const char* roomId, const char* userId, const char* address);
    void (*onDestoryOutgoingUser)(uint32_t callId, int result, const char* roomId, const char* userId, const char* address);
    void (*onGetOutgoingUsers)(uint32_t callId, int result, const char* roomId, User* users, uint32_t numOfItem);
};

struct RecordCallback {
    void (*onCreateRecord)(int callId, int result, RecordInfo* info);
    void (*onSelectMedia4Record)(uint32_t callId, int result, const char* recordId, const char* deviceId);
    void (*onCreateUserRecord)(uint32_t callId, int result, RecordInfo* info);
    void (*onStopRecord)(uint32_t callId, int result, const char* recordId);
    void (*onRecordInfo)(uint32_t callId, int result, RecordInfo* info);
    void (*onRecordInfos)(uint32_t callId, int result, uint32_t total, uint32_t begin, RecordInfo* items, uint32_t numOfItem);
    void (*onDeleteRecord)(uint32_t callId, int result, const char* recordId);
};

struct RoomCallback {
    void (*onJoinResult)(int h, int result);
    void (*onLeaveIndication)(int h, int result, const char* fromId);
    void (*onPublicData)(int h, const uint8_t* data, uint32_t len, const char* fromId);
    void (*onPrivateData)(int h, const uint8_t* data, uint32_t len, const char* fromId);
    void (*onAppDataNotify)(int h, const char* key, const char* value);
    void (*onRoomStatusNotify)(int h, int status);
    void (*onConnectionStatus)(int h, int status);
};

struct UserManagerCallback {
    void (*onUserJoinNotify)(int h, User* user);
    void (*onUserLeaveNotify)(int h, User* user);
    void (*onUserLeaveNotifyReson)(int h, int reason, User* user);
    void (*onUserUpdateNotify)(int h, User* user);
    void (*onUserStatusNotify)(int h, uint32_t status, const char* fromId);
    void (*onUserDataNotify)(int h, const uint8_t* data, uint32_t size, const char* fromId);
};

struct AudioCallback {
    void (*onMicrophoneStatusNotify)(int h, int status, const char* userId);
    void (*onAudioLevelMonitorNotify)(int h, CAudioInfo* info);
    void (*onOpenMicrophoneResult)(int h, int result);
    void (*onCloseMicrophoneResult)(int h, int result);
    void (*onSubscribeResult)(int h, int result, const char* userId);
    void (*onUnsubscribeResult)(int h, int result, const char* userId);
};

struct AudioDeviceCallback {
    void (*onMicrophonePlugin)(int h, CDevice* d);
    void (*onMicrophonePlugout)(int h, CDevice* d);
    void (*onSpeakerPlugin)(int h, CDevice* d);
    void (*onSpeakerPlugout)(int h, CDevice* d);
    void (*onMicrophoneVolumeChanged)(int h, uint32_t volume);
    void (*onSpeakerVolumeChanged)(int h, uint32_t volume);
};

struct AudioexportCallback {
    void (*audioStreamOut)(int h, const char* userId, uint64_t timestamp_ns, int sampleRate, int channels, const uint8_t* data, uint32_t len);
};

struct ChatCallback {
    void (*onPublicMessage)(int h, Message* m);
    void (*onPrivateMessage)(int h, Message* m);
};

struct VideoCallback {
    void (*onCameraStatusNotify)(int h, int status, const char* fromId);
    void (*onCameraDataNotify)(int h, int level, const char* description, const char* fromId);
    void (*onPublishCameraNotify)(int h, CCamera* cam);
    void (*onUnpublishCameraNotify)(int h, CCamera* cam);
    void (*onPublishLocalResult)(int h, int result, const char* deviceId);
    void (*onUnpublishLocalResult)(int h, int result, const char* deviceId);
    void (*onSubscribeResult)(int h, int result, const char* deviceId);
    void (*onUnsubscribeResult)(int h, int result, const char* deviceId);
};

struct VideoDeviceCallback {
    void (*onCameraPlugin)(int h, CCamera* cam);
    void (*onCameraPlugout)(int h, CCamera* cam);
};

struct ScreenCallback {
    void (*onScreenStatusNotify)(int h, int status, const char* fromId);
    void (*onScreenDataNotify)(int h, int level, const char* description, const char* fromId);
    void (*onPublishScreenNotify)(int h, CScreenWindow* win);
    void (*onUnpublishScreenNotify)(int h, CScreenWindow* win);
    void (*onPublishScreenResult)(int h, int result, const char* deviceId);
    void (*onUnpublishScreenResult)(int h, int result, const char* deviceId);
    void (*onSubscribeResult)(int h, int result, const char* deviceId);
    void (*onUnsubscribeResult)(int h, int result, const char* deviceId);
};

struct LocalrecordCallback {
    void (*onRecordvideoStreamOut)(const char* recorderId, uint64_t ts, int w, int h, cbool isKeyFrame, const uint8_t* data, uint32_t len);
    void (*onRecordaudioStreamOut)(const char* recorderId, uint64_t ts, int sampleRate, int channels, cbool isKeyFrame, const uint8_t* data, uint32_t len);
};

struct WhiteboardCallback {
    void (*onCreateBoardNotify)(int h, TWhiteboard board);
    void (*onRemoveBoardNotify)(int h, const char* boardId);
    void (*onUpdateBoardNotify)(int h, TWhiteboard board);
    void (*onShareBoardNotify)(int h, TWhiteboard board);
    void (*onCloseBoardNotify)(int h, const char* boardId);
    void (*onSaveBmpNotify)(int h, int ret, const char* filename);
};

struct FakeVideoCallback {
    cbool (*onStart)();
    void (*onStop)();
};

// ----- the server model
enum DeviceStatus { ds_none = 0, ds_ready, ds_published, ds_muted };
enum : uint32_t { microphone_has = 0x80000000, microphone_on = 0x40000000, camera_has = 0x20000000, camera_on = 0x10000000, screen_on = 0x02000000 };

struct Member {
    User user{};
    bool outgoing = false; // an RTSP source made by AVDOutgoing
    std::string address;
    bool micOn = false;
    bool muted = false;
};

struct PublishedCamera {
    std::string ownerId;
    CCamera cam{};
    int capturer = 0; // fake capturer feeding it
    int frameW = 0, frameH = 0;
};

struct PublishedScreen { std::string ownerId; CScreenWindow win{}; };
struct Board { TWhiteboard wb{}; bool shared = false; };

struct ScheduledRoom {
    RoomInfo info;
    std::vector<Member> members; // in join order
    std::vector<Message> publicChat;
    std::map<std::string, std::vector<Message>> privateChat; // by the pair of user ids
    std::map<std::string, std::string> appData;
    int status = 0; // RoomStatus
    std::vector<PublishedCamera> cameras;
    std::vector<PublishedScreen> screens;
    std::vector<Board> boards;
};

// A room handle: this client's side of one room.
struct Client {
    std::string roomId;
    RoomCallback cb{};
    bool joined = false;
    bool hasJoined = false;
    User last{}; // the user of the last join, for reJoin
    std::map<int, std::string> options;
    bool stats = false;
    int64_t bytesSent = 0, packetsSent = 0;
    std::vector<std::string> subscribedAudio;
    std::vector<std::string> subscribedCameras;
    std::vector<std::string> subscribedScreens;
    bool mirror = false;
    std::string defaultCamera = "camera_1";
    std::map<std::string, CameraCapability> captureCapability;
    std::map<int, std::string> renders; // render handle -> device it shows
};

enum Kind { KUserManager, KAudio, KAudioDevice, KAudioexport, KChat, KVideo, KVideoDevice, KScreen, KLocalrecord, KWhiteboard };

struct Recorder { std::string path; std::string video; std::vector<std::string> audio; bool allAudio = false, withoutMe = false; };

struct Module {
    Kind kind;
    int room = 0; // the room handle it belongs to
    UserManagerCallback um{};
    AudioCallback audio{};
    AudioDeviceCallback adev{};
    AudioexportCallback aexp{};
    ChatCallback chat{};
    VideoCallback video{};
    VideoDeviceCallback vdev{};
    ScreenCallback screen{};
    WhiteboardCallback wb{};
    std::map<std::string, Recorder> recorders; // local record
    LocalrecordCallback lrec{};
};

struct Render { bool capture = false; int scaling = 1; };
struct Capturer { uint32_t fourcc = 0; FakeVideoCallback cb{}; bool running = false; int frameW = 0, frameH = 0; };
struct ScreenRecorder {
    std::string file, screen;
    uint32_t fps = 0, bitRate = 0, width = 0, height = 0;
    int audio = 0; // RecordAudioType
    bool started = false, paused = false;
};

struct Engine {
    bool working = false;
    EngineCallback cb{};
    std::map<int, std::string> options;
    std::string logParams, logFile;
    std::string proxy;
    std::map<std::string, ScheduledRoom> rooms; // by room id
    std::map<int, Client> clients;              // by room handle
    std::map<int, Module> modules;              // by module handle
    bool outgoing = false;
    OutgoingCallback outgoingCb{};
    RecordCallback recordCb{};
    std::vector<RecordInfo> records;
    std::map<std::string, int64_t> recordStart; // record id -> start, ms
    std::map<int, Render> renders;
    std::map<int, Capturer> capturers;
    std::map<int, ScreenRecorder> screenRecorders;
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
int64_t nowMs();
// Writes the value kept under key into a caller's buffer, or "" when there is none (1011).
template <class K> int putValue(const std::map<K, std::string>& m, const K& key, uint8_t* buf, uint32_t* len)
{
    auto it = m.find(key);
    putOut(buf, len, it == m.end() ? "" : it->second);
    return it == m.end() ? ErrNotFound : Ok;
}

Client* client(int h);
Client* clientOf(int moduleHandle, Kind kind); // the room handle a module was made for, or null
// The joined self of a client, or null; ret says why not (1002 no client, 1015 not joined).
Member* joinedSelf(Client* c, ScheduledRoom** room, int* ret);
ScheduledRoom* roomOf(const Client* c); // the scheduled room of a room handle, or null
Module* module(int h, Kind kind);
int moduleOf(int roomHandle, Kind kind); // the handle of the module of that kind made for a room handle, or 0
Member* member(ScheduledRoom* r, const std::string& userId);
uint32_t statusOf(const ScheduledRoom& r, const Member& m);
User userOf(const ScheduledRoom& r, const Member& m); // with its status bits
std::string selfId(const Client* c);
std::string ownerOf(const Client* c, const std::string& deviceId); // empty if unknown
int newModule(int roomHandle, Kind kind, int* handle);
int dropModule(int h, Kind kind);
// Calls fn(handle, client) for each client joined to the room; skip: a user id not to tell.
template <class F> void eachClient(const std::string& roomId, const std::string& skip, F fn)
{
    std::vector<int> hs;
    for (auto& kv : engine().clients)
        if (kv.second.joined && kv.second.roomId == roomId && selfId(&kv.second) != skip) hs.push_back(kv.first);
    for (int h : hs)
        if (Client* c = client(h)) fn(h, *c);
}
// Calls fn(moduleHandle, module) for the module of that kind of each client that eachClient visits.
template <class F> void eachModule(const std::string& roomId, const std::string& skip, Kind kind, F fn)
{
    eachClient(roomId, skip, [&](int h, Client&) {
        int mh = moduleOf(h, kind);
        if (Module* m = module(mh, kind)) fn(mh, *m);
    });
}
void leaveRoom(int h, Client& c); // removeMember for the client's user
// Unpublishes a member's devices, turns its microphone off, drops it and tells the others.
void removeMember(ScheduledRoom& r, const std::string& userId);
int attachRender(Client* c, const std::string& deviceId, int render);
int detachRender(Client* c, int render);
int detachDevice(Client* c, const std::string& deviceId); // every render showing it
// Copies item index of a list the stand-in built, or a zeroed one (1011).
template <class T> int itemAt(const std::vector<T>& all, uint32_t index, T* out)
{
    if (!out) return ErrInvalidArg;
    *out = index < all.size() ? all[index] : T{};
    return index < all.size() ? Ok : ErrNotFound;
}
void unpublishAll(const std::string& roomId, const std::string& userId); // cameras and screens
void unpublishScreens(const std::string& roomId, const std::string& userId);
void setMicrophone(ScheduledRoom& r, Member& m, bool on);
void publishOutgoingCamera(ScheduledRoom& r, Member& m);
std::string deviceId(const CVideoDevice& d);
void fillVideoDevice(CVideoDevice& d, const std::string& id, const std::string& name, const std::string& description);

} // namespace avd

#define AVD_GUARD std::lock_guard<std::recursive_mutex> avd_guard_(avd::mutex())
