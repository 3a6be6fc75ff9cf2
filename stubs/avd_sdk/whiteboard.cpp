// Stand-in for the native AVD SDK: whiteboards, kept with their fields in the room's model. No
// board is drawn and no background file is read.
#include "avd_sdk.h"

using namespace avd;

static Client* wbClient(int h) { return clientOf(h, KWhiteboard); }

static Board* board(ScheduledRoom* r, const std::string& id)
{
    if (r)
        for (Board& b : r->boards)
            if (getStr(b.wb.boardId, sizeof b.wb.boardId) == id) return &b;
    return nullptr;
}

enum Change { Created, Removed, Updated, Shared, Closed };

// Tells the other participants' whiteboard modules of a change.
static void tell(Client* c, const TWhiteboard& wb, Change change)
{
    std::string id = getStr(wb.boardId, sizeof wb.boardId);
    eachModule(c->roomId, selfId(c), KWhiteboard, [&](int mh, Module& m) {
        const WhiteboardCallback& cb = m.wb;
        if (change == Created && cb.onCreateBoardNotify) cb.onCreateBoardNotify(mh, wb);
        if (change == Removed && cb.onRemoveBoardNotify) cb.onRemoveBoardNotify(mh, id.c_str());
        if (change == Updated && cb.onUpdateBoardNotify) cb.onUpdateBoardNotify(mh, wb);
        if (change == Shared && cb.onShareBoardNotify) cb.onShareBoardNotify(mh, wb);
        if (change == Closed && cb.onCloseBoardNotify) cb.onCloseBoardNotify(mh, id.c_str());
    });
}

AVD_API int avd_whitebord_init(int roomHandle, WhiteboardCallback* cb, int* handle)
{
    AVD_GUARD;
    int ret = newModule(roomHandle, KWhiteboard, handle);
    if (ret == Ok && cb) engine().modules[*handle].wb = *cb;
    return ret;
}

AVD_API int avd_whitebord_uninit(int h) { AVD_GUARD; return dropModule(h, KWhiteboard); }

AVD_API int avd_createBoard(int h, TWhiteboard* wb)
{
    AVD_GUARD;
    Client* c = wbClient(h);
    ScheduledRoom* r = roomOf(c);
    if (!r) return c ? ErrRoomNone : ErrNotInitialized;
    std::string id = wb ? getStr(wb->boardId, sizeof wb->boardId) : "";
    if (id.empty() || board(r, id)) return ErrInvalidArg;
    Board b;
    b.wb = *wb;
    r->boards.push_back(b);
    tell(c, b.wb, Created);
    return Ok;
}

// Applies a change to a known board and tells the others.
template <class F> static int change(int h, const char* id, Change what, F apply)
{
    AVD_GUARD;
    Client* c = wbClient(h);
    if (!c) return ErrNotInitialized;
    ScheduledRoom* r = roomOf(c);
    Board* b = board(r, str(id));
    if (!b) return ErrNotFound;
    apply(*b);
    TWhiteboard wb = b->wb;
    if (what == Removed) r->boards.erase(r->boards.begin() + (b - &r->boards[0]));
    tell(c, wb, what);
    return Ok;
}

AVD_API int avd_shareBoard(int h, const char* id) { return change(h, id, Shared, [](Board& b) { b.shared = true; }); }

AVD_API int avd_closeBoard(int h, const char* id) { return change(h, id, Closed, [](Board& b) { b.shared = false; }); }

AVD_API int avd_removeBoard(int h, const char* id) { return change(h, id, Removed, [](Board&) {}); }

AVD_API int avd_updateBoard(int h, const char* id, TWhiteboard wb)
{
    return change(h, id, Updated, [&](Board& b) {
        std::string keep = getStr(b.wb.boardId, sizeof b.wb.boardId);
        b.wb = wb;
        putStr(b.wb.boardId, sizeof b.wb.boardId, keep);
    });
}

AVD_API int avd_setBackground(int h, const char* id, const char* file)
{
    return change(h, id, Updated, [&](Board& b) { putStr(b.wb.filenamebkg, sizeof b.wb.filenamebkg, str(file)); });
}

AVD_API int avd_setBackgroundColor(int h, const char* id, char r, char g, char bl, char a)
{
    return change(h, id, Updated, [&](Board& b) { b.wb.clr = TColor{(uint8_t)r, (uint8_t)g, (uint8_t)bl, (uint8_t)a}; });
}

AVD_API int avd_setWidth(int h, const char* id, int width) { return change(h, id, Updated, [&](Board& b) { b.wb.width = (uint32_t)width; }); }

AVD_API int avd_setHeight(int h, const char* id, int height) { return change(h, id, Updated, [&](Board& b) { b.wb.height = (uint32_t)height; }); }

AVD_API int avd_attachBoard(int h, const char* id, uint32_t winid) { return change(h, id, Updated, [&](Board& b) { b.wb.wndid = winid; }); }

AVD_API int avd_detachBoard(int h, const char* id) { return change(h, id, Updated, [](Board& b) { b.wb.wndid = 0; }); }

static std::vector<TWhiteboard> boards(int h, bool sharedOnly)
{
    std::vector<TWhiteboard> all;
    if (ScheduledRoom* r = roomOf(wbClient(h)))
        for (const Board& b : r->boards)
            if (!sharedOnly || b.shared) all.push_back(b.wb);
    return all;
}

AVD_API uint32_t avd_getWhiteBoardCount(int h) { AVD_GUARD; return (uint32_t)boards(h, false).size(); }

AVD_API int avd_getWhiteBoard(int h, uint32_t index, TWhiteboard* wb) { AVD_GUARD; return itemAt(boards(h, false), index, wb); }

AVD_API uint32_t avd_getSharedWhiteCount(int h) { AVD_GUARD; return (uint32_t)boards(h, true).size(); }

AVD_API int avd_getSharedWhiteBoard(int h, uint32_t index, TWhiteboard* wb) { AVD_GUARD; return itemAt(boards(h, true), index, wb); }

AVD_API int avd_redrawall(int h) { AVD_GUARD; return module(h, KWhiteboard) ? Ok : ErrNotInitialized; }
