// Stand-in for the native AVD SDK: outgoing (RTSP) users and server records, kept in memory. No
// RTSP source is opened and no record is written.
#include "avd_sdk.h"

using namespace avd;

///////////////////////////// outgoing

AVD_API int avd_outgoing_init(OutgoingCallback* cb)
{
    AVD_GUARD;
    if (!engine().working) return ErrNotInitialized;
    engine().outgoing = true;
    engine().outgoingCb = cb ? *cb : OutgoingCallback{};
    return Ok;
}

AVD_API int avd_outgoing_uninit()
{
    AVD_GUARD;
    if (!engine().outgoing) return ErrNotInitialized;
    engine().outgoing = false;
    engine().outgoingCb = OutgoingCallback{};
    return Ok;
}

AVD_API int avd_outgoing_createOutgoingUser(uint32_t* callId, const char* roomId, User* user, const char* address, const char* loginName, const char* loginPass, const char* assistAddress)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.outgoing) return ErrNotInitialized;
    auto it = e.rooms.find(str(roomId));
    std::string id = user ? getStr(user->userId, sizeof user->userId) : "";
    int result = Ok;
    if (it == e.rooms.end()) result = ErrRoomNone;
    else if (member(&it->second, id)) result = ErrDuplicateJoin;
    else if (str(address).empty() || id.empty()) result = ErrInvalidArg;
    if (result == Ok) {
        ScheduledRoom& r = it->second;
        Member m;
        m.user = *user;
        m.user.status = 0;
        m.outgoing = true;
        m.address = str(address);
        r.members.push_back(m);
        User u = userOf(r, r.members.back());
        eachModule(str(roomId), "", KUserManager, [&](int mh, Module& um) {
            if (um.um.onUserJoinNotify) um.um.onUserJoinNotify(mh, &u);
        });
        setMicrophone(r, *member(&r, id), true);
        publishOutgoingCamera(r, *member(&r, id));
    }
    if (e.outgoingCb.onCreateOutgoingUser) e.outgoingCb.onCreateOutgoingUser(*callId, result, str(roomId).c_str(), id.c_str(), str(address).c_str());
    return Ok;
}

AVD_API int avd_outgoing_destoryOutgoingUser(uint32_t* callId, const char* roomId, const char* userId, const char* address)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.outgoing) return ErrNotInitialized;
    auto it = e.rooms.find(str(roomId));
    ScheduledRoom* r = it == e.rooms.end() ? nullptr : &it->second;
    Member* m = member(r, str(userId));
    int result = m && m->outgoing ? Ok : ErrNotFound;
    if (result == Ok) removeMember(*r, str(userId));
    if (e.outgoingCb.onDestoryOutgoingUser) e.outgoingCb.onDestoryOutgoingUser(*callId, result, str(roomId).c_str(), str(userId).c_str(), str(address).c_str());
    return Ok;
}

AVD_API int avd_outgoing_getOutgoingUsers(uint32_t* callId, const char* roomId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.outgoing) return ErrNotInitialized;
    auto it = e.rooms.find(str(roomId));
    std::vector<User> users;
    if (it != e.rooms.end())
        for (const Member& m : it->second.members)
            if (m.outgoing) users.push_back(userOf(it->second, m));
    if (e.outgoingCb.onGetOutgoingUsers)
        e.outgoingCb.onGetOutgoingUsers(*callId, it == e.rooms.end() ? ErrRoomNone : Ok, str(roomId).c_str(), users.data(), (uint32_t)users.size());
    return Ok;
}

///////////////////////////// server records

static RecordInfo* findRecord(const std::string& id)
{
    for (RecordInfo& r : engine().records)
        if (getStr(r.id, sizeof r.id) == id) return &r;
    return nullptr;
}

static int checkRecord(RecordInfo* info)
{
    Engine& e = engine();
    auto it = e.rooms.find(getStr(info->roomId, sizeof info->roomId));
    if (it == e.rooms.end()) return ErrRoomNone;
    if (!member(&it->second, getStr(info->userId, sizeof info->userId))) return ErrNotFound;
    if (getStr(info->id, sizeof info->id).empty()) putStr(info->id, sizeof info->id, "rec_" + std::to_string(nextId()));
    putStr(info->createTime, sizeof info->createTime, std::to_string(nowMs()));
    info->status = 1; // rs_recording
    e.records.push_back(*info);
    e.recordStart[getStr(info->id, sizeof info->id)] = nowMs();
    return Ok;
}

AVD_API int avd_record_init(RecordCallback* cb)
{
    AVD_GUARD;
    engine().recordCb = cb ? *cb : RecordCallback{};
    return Ok;
}

AVD_API int avd_record_uninit()
{
    AVD_GUARD;
    engine().recordCb = RecordCallback{};
    return Ok;
}

AVD_API int avd_record_createRecord(uint32_t* callId, RecordInfo* info)
{
    AVD_GUARD;
    if (!engine().working) return ErrNotInitialized;
    if (!info) return ErrInvalidArg;
    int result = checkRecord(info);
    if (engine().recordCb.onCreateRecord) engine().recordCb.onCreateRecord((int)*callId, result, info);
    return Ok;
}

AVD_API int avd_record_createUserRecord(uint32_t* callId, RecordInfo* info)
{
    AVD_GUARD;
    if (!engine().working) return ErrNotInitialized;
    if (!info) return ErrInvalidArg;
    int result = checkRecord(info);
    if (engine().recordCb.onCreateUserRecord) engine().recordCb.onCreateUserRecord(*callId, result, info);
    return Ok;
}

AVD_API int avd_record_selectMedia4Record(uint32_t* callId, const char* recordId, const char* roomId, const char* deviceId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    auto it = e.rooms.find(str(roomId));
    bool device = false;
    if (it != e.rooms.end())
        for (const PublishedCamera& p : it->second.cameras)
            device = device || getStr(p.cam.videodevice.device.id, sizeof p.cam.videodevice.device.id) == str(deviceId);
    int result = findRecord(str(recordId)) && device ? Ok : ErrNotFound;
    if (e.recordCb.onSelectMedia4Record) e.recordCb.onSelectMedia4Record(*callId, result, str(recordId).c_str(), str(deviceId).c_str());
    return Ok;
}

AVD_API int avd_record_stopRecord(uint32_t* callId, const char* recordId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    RecordInfo* r = findRecord(str(recordId));
    if (r) {
        r->status = 2; // rs_availble
        r->duration = nowMs() - e.recordStart[str(recordId)];
    }
    if (e.recordCb.onStopRecord) e.recordCb.onStopRecord(*callId, r ? Ok : ErrNotFound, str(recordId).c_str());
    return Ok;
}

AVD_API int avd_record_getRecordInfo(uint32_t* callId, const char* recordId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    RecordInfo* r = findRecord(str(recordId));
    RecordInfo none{};
    if (e.recordCb.onRecordInfo) e.recordCb.onRecordInfo(*callId, r ? Ok : ErrNotFound, r ? r : &none);
    return Ok;
}

AVD_API int avd_record_findRecordInfos(uint32_t* callId, uint32_t begin, uint32_t count, const char* filter)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    std::vector<RecordInfo> hits, page;
    for (const RecordInfo& r : e.records)
        if (getStr(r.name, sizeof r.name).find(str(filter)) != std::string::npos) hits.push_back(r);
    for (uint32_t i = begin; i < hits.size() && page.size() < count; ++i) page.push_back(hits[i]);
    if (e.recordCb.onRecordInfos) e.recordCb.onRecordInfos(*callId, Ok, (uint32_t)hits.size(), begin, page.data(), (uint32_t)page.size());
    return Ok;
}

AVD_API int avd_record_deleteRecord(uint32_t* callId, const char* recordId)
{
    AVD_GUARD;
    Engine& e = engine();
    if (!e.working) return ErrNotInitialized;
    RecordInfo* r = findRecord(str(recordId));
    if (r) e.records.erase(e.records.begin() + (r - &e.records[0]));
    if (e.recordCb.onDeleteRecord) e.recordCb.onDeleteRecord(*callId, r ? Ok : ErrNotFound, str(recordId).c_str());
    return Ok;
}
