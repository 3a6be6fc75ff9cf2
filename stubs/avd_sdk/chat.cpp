// Stand-in for the native AVD SDK: public and private chat, kept in the room's history in memory.
#include "avd_sdk.h"
#include <algorithm>

using namespace avd;

static Client* chatClient(int h) { return clientOf(h, KChat); }

static std::string pairKey(const std::string& a, const std::string& b) { return a < b ? a + "\n" + b : b + "\n" + a; }

static uint32_t timestamp() { static uint32_t t = 0; return ++t; }

AVD_API int avd_chat_init(int roomHandle, ChatCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KChat, handle);
    if (ret == Ok && cb) engine().modules[*handle].chat = *cb;
    return ret;
}

AVD_API int avd_chat_uninit(int h) { AVD_GUARD; return dropModule(h, KChat); }

static int send(int h, const uint8_t* text, uint32_t len, const char* toId, bool isPrivate)
{
    AVD_GUARD;
    Client* c = chatClient(h);
    if (!c) return ErrNotInitialized;
    ScheduledRoom* r = roomOf(c);
    Member* self = c->joined ? member(r, selfId(c)) : nullptr;
    if (!self) return ErrWrongStatus;
    if (len < 1 || len > sizeof(Message::message) || !text) return ErrInvalidArg;
    if (isPrivate && !member(r, str(toId))) return ErrNotFound;
    Message m{};
    m.timestamp = timestamp();
    memcpy(m.fromId, self->user.userId, sizeof m.fromId);
    memcpy(m.fromName, self->user.userName, sizeof m.fromName);
    memcpy(m.message, text, len);
    std::string from = selfId(c);
    if (isPrivate) r->privateChat[pairKey(from, str(toId))].push_back(m);
    else r->publicChat.push_back(m);
    c->bytesSent += len;
    c->packetsSent++;
    eachModule(c->roomId, from, KChat, [&](int mh, Module& k) {
        Message copy = m;
        if (!isPrivate && k.chat.onPublicMessage) k.chat.onPublicMessage(mh, &copy);
        if (isPrivate && selfId(client(k.room)) == str(toId) && k.chat.onPrivateMessage) k.chat.onPrivateMessage(mh, &copy);
    });
    return Ok;
}

AVD_API int avd_chat_sendPublicMessage(int h, const uint8_t* text, uint32_t len) { return send(h, text, len, nullptr, false); }

AVD_API int avd_chat_sendPrivateMessage(int h, const uint8_t* text, uint32_t len, const char* toId) { return send(h, text, len, toId, true); }

// msgs points to the pointer of a block of *count Messages; latest true is oldest first.
static int history(const std::vector<Message>& all, cbool latest, uint32_t begin, uint32_t* count, void* msgs)
{
    if (!count || !msgs) return ErrInvalidArg;
    Message* block = *(Message**)msgs;
    uint32_t n = 0;
    for (uint32_t i = begin; i < all.size() && n < *count; ++i, ++n)
        block[n] = latest ? all[i] : all[all.size() - 1 - i];
    *count = n;
    return Ok;
}

AVD_API int avd_chat_getPublicHistoryMessage(int h, cbool latest, uint32_t begin, uint32_t* count, void* msgs)
{
    AVD_GUARD;
    ScheduledRoom* r = roomOf(chatClient(h));
    if (!r) { if (count) *count = 0; return ErrNotInitialized; }
    return history(r->publicChat, latest, begin, count, msgs);
}

AVD_API int avd_chat_getPrivateHistoryMessage(int h, const char* userId, cbool latest, uint32_t begin, uint32_t* count, void* msgs)
{
    AVD_GUARD;
    Client* c = chatClient(h);
    ScheduledRoom* r = roomOf(c);
    if (!r) { if (count) *count = 0; return ErrNotInitialized; }
    static const std::vector<Message> none;
    auto it = r->privateChat.find(pairKey(selfId(c), str(userId)));
    return history(it == r->privateChat.end() ? none : it->second, latest, begin, count, msgs);
}
