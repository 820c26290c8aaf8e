// Stand-in for the Windows host (COM's ole32 and DirectShow), which Linux does not have.
// Not part of the product: Mono loads this library as "ole32.dll" when LD_LIBRARY_PATH holds
// stubs/bin. It gives CoCreateInstance, the Running Object Table and item monikers, and plain
// DirectShow objects written from what the player calls: a filter graph that "plays" a WAV or
// ASF stream by the clock and posts its events to the window, a WM ASF Reader with one output
// pin, and a system device enumerator of a few stand-in audio renderers. Nothing is heard.
// Every vtable slot that the player does not call answers E_NOTIMPL. Each action is printed
// to stderr.
#include <X11/Xlib.h>
#include <atomic>
#include <chrono>
#include <condition_variable>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <deque>
#include <map>
#include <mutex>
#include <string>
#include <thread>
#include <vector>

typedef int32_t HRESULT;
typedef uint32_t ULONG;
typedef int64_t LONGLONG;
typedef char16_t OLECHAR;

const HRESULT S_OK = 0, S_FALSE = 1;
const HRESULT E_NOTIMPL = 0x80004001, E_NOINTERFACE = 0x80004002, E_POINTER = 0x80004003;
const HRESULT E_ABORT = 0x80004004, E_INVALIDARG = 0x80070057;
const HRESULT CLASS_E_NOAGGREGATION = 0x80040110, REGDB_E_CLASSNOTREG = 0x80040154;
const HRESULT HRESULT_FILE_NOT_FOUND = 0x80070002;  // HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND)
const HRESULT VFW_E_NOT_CONNECTED = 0x80040209, VFW_E_INVALID_FILE_FORMAT = 0x8004022F;
const HRESULT VFW_E_UNSUPPORTED_STREAM = 0x80040265;
const int EC_COMPLETE = 1, State_Stopped = 0, State_Running = 2, PINDIR_OUTPUT = 1;
const LONGLONG UNITS = 10000000;  // 100-ns units a second

struct GUID
{
    uint8_t b[16];
    bool operator==(const GUID& o) const { return memcmp(b, o.b, 16) == 0; }
};

// "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx" in memory order (the first three fields little-endian)
static GUID G(const char* s)
{
    static const int order[16] = {3, 2, 1, 0, 5, 4, 7, 6, 8, 9, 10, 11, 12, 13, 14, 15};
    GUID g;
    unsigned v[16];
    sscanf(s, "%2x%2x%2x%2x-%2x%2x-%2x%2x-%2x%2x-%2x%2x%2x%2x%2x%2x", &v[0], &v[1], &v[2], &v[3],
           &v[4], &v[5], &v[6], &v[7], &v[8], &v[9], &v[10], &v[11], &v[12], &v[13], &v[14], &v[15]);
    for (int i = 0; i < 16; i++) g.b[order[i]] = (uint8_t)v[i];
    return g;
}

static const GUID IID_IUnknown = G("00000000-0000-0000-c000-000000000046");
static const GUID IID_IMoniker = G("0000000f-0000-0000-c000-000000000046");
static const GUID IID_IEnumMoniker = G("00000102-0000-0000-c000-000000000046");
static const GUID IID_IRunningObjectTable = G("00000010-0000-0000-c000-000000000046");
static const GUID IID_IPropertyBag = G("55272a00-42cb-11ce-8135-00aa004bb851");
static const GUID IID_IGraphBuilder = G("56a868a9-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IMediaControl = G("56a868b1-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IMediaSeeking = G("36b73880-c2c8-11cf-8b46-00805f6cef60");
static const GUID IID_IMediaEventEx = G("56a868c0-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IBasicAudio = G("56a868b3-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IBaseFilter = G("56a86895-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IFileSourceFilter = G("56a868a6-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IEnumPins = G("56a86892-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_IPin = G("56a86891-0ad4-11ce-b03a-0020af0ba770");
static const GUID IID_ICreateDevEnum = G("29840822-5b84-11d0-bd3b-00a0c911ce86");
static const GUID CLSID_FilterGraph = G("e436ebb3-524f-11ce-9f53-0020af0ba770");
static const GUID CLSID_WMAsfReader = G("187463a0-5bb7-11d3-acbe-0080c75e246e");
static const GUID CLSID_SystemDeviceEnum = G("62be5d10-60eb-11d0-bd3b-00a0c911ce86");
static const GUID CLSID_AudioRendererCategory = G("e0f158e1-cb04-11d0-bd4e-00a0c911ce86");
static const GUID ASF_Header_Object = G("75b22630-668e-11cf-a6d9-00aa0062ce6c");
static const GUID ASF_File_Properties_Object = G("8cabdca1-a947-11cf-8ee4-00c00c205365");

#define LOG(...) (fprintf(stderr, "ole32 stand-in: " __VA_ARGS__), fputc('\n', stderr))
#define SLOT(name) virtual HRESULT name() { return E_NOTIMPL; }

// UTF-16 from Mono to a UTF-8 path (the BMP is enough for file names here)
static std::string Utf8(const OLECHAR* s)
{
    std::string r;
    for (; s && *s; s++)
    {
        unsigned c = *s;
        if (c < 0x80) r += (char)c;
        else if (c < 0x800) r += {(char)(0xc0 | c >> 6), (char)(0x80 | (c & 0x3f))};
        else r += {(char)(0xe0 | c >> 12), (char)(0x80 | (c >> 6 & 0x3f)), (char)(0x80 | (c & 0x3f))};
    }
    return r;
}

static std::vector<uint8_t> ReadFile(const std::string& path, bool& found)
{
    std::vector<uint8_t> data;
    FILE* f = fopen(path.c_str(), "rb");
    found = (f != nullptr);
    if (!f) return data;
    uint8_t buf[65536];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, f)) > 0) data.insert(data.end(), buf, buf + n);
    fclose(f);
    return data;
}

static uint32_t U32(const uint8_t* p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint64_t U64(const uint8_t* p) { return U32(p) | (uint64_t)U32(p + 4) << 32; }

// ---- interfaces (vtable order) ----

struct IUnknown
{
    virtual HRESULT QueryInterface(const GUID& riid, void** ppv) = 0;
    virtual ULONG AddRef() = 0;
    virtual ULONG Release() = 0;
};

struct IDispatch : IUnknown
{
    SLOT(GetTypeInfoCount) SLOT(GetTypeInfo) SLOT(GetIDsOfNames) SLOT(Invoke)
};

struct IPin;
struct IEnumPins;
struct IMoniker;
struct IEnumMoniker;

struct IBaseFilter : IUnknown
{
    SLOT(GetClassID) SLOT(Stop) SLOT(Pause) SLOT(Run) SLOT(GetState) SLOT(SetSyncSource) SLOT(GetSyncSource)
    virtual HRESULT EnumPins(IEnumPins** ppEnum) = 0;
};

struct IGraphBuilder : IUnknown
{
    virtual HRESULT AddFilter(IBaseFilter* pFilter, const OLECHAR* pName) = 0;
    SLOT(RemoveFilter) SLOT(EnumFilters) SLOT(FindFilterByName) SLOT(ConnectDirect) SLOT(Reconnect)
    SLOT(Disconnect) SLOT(SetDefaultSyncSource) SLOT(Connect)
    virtual HRESULT Render(IPin* ppinOut) = 0;
    virtual HRESULT RenderFile(const OLECHAR* lpcwstrFile, const OLECHAR* lpcwstrPlayList) = 0;
};

struct IMediaControl : IDispatch
{
    virtual HRESULT Run() = 0;
    SLOT(Pause)
    virtual HRESULT Stop() = 0;
    virtual HRESULT GetState(int32_t msTimeout, int32_t* pfs) = 0;
};

struct IMediaSeeking : IUnknown
{
    SLOT(GetCapabilities) SLOT(CheckCapabilities) SLOT(IsFormatSupported) SLOT(QueryPreferredFormat)
    SLOT(GetTimeFormat) SLOT(IsUsingTimeFormat) SLOT(SetTimeFormat) SLOT(GetDuration)
    SLOT(GetStopPosition) SLOT(GetCurrentPosition) SLOT(ConvertTimeFormat)
    virtual HRESULT SetPositions(LONGLONG* pCurrent, uint32_t dwCurrentFlags, LONGLONG* pStop, uint32_t dwStopFlags) = 0;
};

// The player declares the event parameters as 32-bit ints, so they are written as such.
struct IMediaEventEx : IDispatch
{
    SLOT(GetEventHandle)
    virtual HRESULT GetEvent(int32_t* lEventCode, int32_t* lParam1, int32_t* lParam2, int32_t msTimeout) = 0;
    SLOT(WaitForCompletion) SLOT(CancelDefaultHandling) SLOT(RestoreDefaultHandling)
    virtual HRESULT FreeEventParams(int32_t lEventCode, int32_t lParam1, int32_t lParam2) = 0;
    virtual HRESULT SetNotifyWindow(intptr_t hwnd, int32_t lMsg, int32_t lInstanceData) = 0;
};

struct IBasicAudio : IDispatch
{
};

struct IFileSourceFilter : IUnknown
{
    virtual HRESULT Load(const OLECHAR* pszFileName, const void* pmt) = 0;
};

struct IEnumPins : IUnknown
{
    virtual HRESULT Next(ULONG cPins, IPin** ppPins, ULONG* pcFetched) = 0;
};

struct IPin : IUnknown
{
    SLOT(Connect) SLOT(ReceiveConnection) SLOT(Disconnect)
    virtual HRESULT ConnectedTo(IPin** pPin) = 0;
    SLOT(ConnectionMediaType) SLOT(QueryPinInfo)
    virtual HRESULT QueryDirection(int32_t* pPinDir) = 0;
};

struct ICreateDevEnum : IUnknown
{
    virtual HRESULT CreateClassEnumerator(const GUID& clsidDeviceClass, IEnumMoniker** ppEnumMoniker, uint32_t dwFlags) = 0;
};

struct IEnumMoniker : IUnknown
{
    virtual HRESULT Next(ULONG celt, IMoniker** rgelt, ULONG* pceltFetched) = 0;
};

struct IMoniker : IUnknown
{
    SLOT(GetClassID) SLOT(IsDirty) SLOT(Load) SLOT(Save) SLOT(GetSizeMax) SLOT(BindToObject)
    virtual HRESULT BindToStorage(void* pbc, IMoniker* pmkToLeft, const GUID& riid, void** ppvObj) = 0;
};

struct IPropertyBag : IUnknown
{
    virtual HRESULT Read(const OLECHAR* pszPropName, void* pVar, void* pErrorLog) = 0;
};

struct IRunningObjectTable : IUnknown
{
    virtual HRESULT Register(uint32_t grfFlags, IUnknown* punkObject, IMoniker* pmkObjectName, uint32_t* pdwRegister) = 0;
    virtual HRESULT Revoke(uint32_t dwRegister) = 0;
};


// Reference counting and QueryInterface for a class that answers Cast(riid) with an interface
#define COM_OBJECT                                                                  \
    std::atomic<ULONG> refs{1};                                                     \
    HRESULT QueryInterface(const GUID& riid, void** ppv) override                   \
    {                                                                               \
        if (!ppv) return E_POINTER;                                                 \
        *ppv = Cast(riid);                                                          \
        if (!*ppv) return E_NOINTERFACE;                                            \
        AddRef();                                                                   \
        return S_OK;                                                                \
    }                                                                               \
    ULONG AddRef() override { return ++refs; }                                      \
    ULONG Release() override                                                        \
    {                                                                               \
        ULONG n = --refs;                                                           \
        if (n == 0) delete this;                                                    \
        return n;                                                                   \
    }

// ---- window messages ----

// Mono's WinForms on X11 takes a posted message as a ClientMessage to the window (its HWND is
// the X window id) of type "_SWF_PostMessageAtom" carrying {hwnd, msg, wParam, lParam}.
static void PostMessage(intptr_t hwnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
    static std::mutex lock;
    static Display* display = nullptr;
    std::lock_guard<std::mutex> guard(lock);
    if (!display && !(display = XOpenDisplay(nullptr)))
    {
        LOG("no X display to post message 0x%x", msg);
        return;
    }
    XEvent event = {};
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)hwnd;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = hwnd;
    event.xclient.data.l[1] = msg;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = lParam;
    XSendEvent(display, (Window)hwnd, False, 0, &event);
    XFlush(display);
}


// ---- WM ASF Reader ----

struct AsfReader;

// The reader's one output pin; it lives and dies with its reader.
struct OutPin : IPin
{
    AsfReader* owner;
    bool connected = false;

    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_IPin) ? (IPin*)this : nullptr; }
    HRESULT QueryInterface(const GUID& riid, void** ppv) override
    {
        *ppv = Cast(riid);
        if (!*ppv) return E_NOINTERFACE;
        AddRef();
        return S_OK;
    }
    ULONG AddRef() override;
    ULONG Release() override;

    HRESULT ConnectedTo(IPin** pPin) override
    {
        *pPin = nullptr;  // the renderer it feeds is not modelled
        return connected ? S_OK : VFW_E_NOT_CONNECTED;
    }
    HRESULT QueryDirection(int32_t* pPinDir) override
    {
        *pPinDir = PINDIR_OUTPUT;
        return S_OK;
    }
};

struct AsfReader final : IBaseFilter, IFileSourceFilter
{
    COM_OBJECT
    OutPin pin;
    bool loaded = false;
    LONGLONG length = 0;

    AsfReader() { pin.owner = this; }
    void* Cast(const GUID& riid)
    {
        if (riid == IID_IUnknown || riid == IID_IBaseFilter) return (IBaseFilter*)this;
        if (riid == IID_IFileSourceFilter) return (IFileSourceFilter*)this;
        return nullptr;
    }

    HRESULT EnumPins(IEnumPins** ppEnum) override;

    // The file must begin with the ASF Header Object; the length is the File Properties
    // Object's play duration less its preroll.
    HRESULT Load(const OLECHAR* pszFileName, const void*) override
    {
        std::string path = Utf8(pszFileName);
        bool found;
        std::vector<uint8_t> data = ReadFile(path, found);
        if (!found)
        {
            LOG("ASF Reader: %s not found", path.c_str());
            return HRESULT_FILE_NOT_FOUND;
        }
        if (data.size() < 30 || memcmp(data.data(), ASF_Header_Object.b, 16) != 0)
        {
            LOG("ASF Reader: %s is not an ASF file", path.c_str());
            return VFW_E_INVALID_FILE_FORMAT;
        }
        size_t end = std::min<uint64_t>(U64(&data[16]), data.size());
        for (size_t at = 30; at + 24 <= end; at += U64(&data[at + 16]))
        {
            if (memcmp(&data[at], ASF_File_Properties_Object.b, 16) == 0 && at + 88 <= end)
                length = U64(&data[at + 64]) - U64(&data[at + 80]) * 10000;
            if (U64(&data[at + 16]) < 24) break;
        }
        loaded = true;
        LOG("ASF Reader: loaded %s, %.3f s", path.c_str(), (double)length / UNITS);
        return S_OK;
    }
};

ULONG OutPin::AddRef() { return owner->AddRef(); }
ULONG OutPin::Release() { return owner->Release(); }

struct PinEnum final : IEnumPins
{
    COM_OBJECT
    AsfReader* reader;
    ULONG next = 0;

    PinEnum(AsfReader* r) : reader(r) { reader->AddRef(); }
    ~PinEnum() { reader->Release(); }
    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_IEnumPins) ? (IEnumPins*)this : nullptr; }

    HRESULT Next(ULONG cPins, IPin** ppPins, ULONG* pcFetched) override
    {
        ULONG n = 0;
        if (n < cPins && next < 1)
        {
            ppPins[n++] = &reader->pin;
            reader->pin.AddRef();
            next++;
        }
        if (pcFetched) *pcFetched = n;
        return n == cPins ? S_OK : S_FALSE;
    }
};

HRESULT AsfReader::EnumPins(IEnumPins** ppEnum)
{
    *ppEnum = new PinEnum(this);
    return S_OK;
}


// ---- filter graph ----

struct FilterGraph final : IGraphBuilder, IMediaControl, IMediaSeeking, IMediaEventEx, IBasicAudio
{
    COM_OBJECT
    typedef std::chrono::steady_clock Clock;

    std::mutex lock;
    std::condition_variable changed;
    std::thread clock;
    bool quit = false;
    std::vector<IBaseFilter*> filters;
    bool rendered = false, completed = false;
    int32_t state = State_Stopped;
    LONGLONG length = 0, position = 0;  // position at the last Run, Stop or seek
    Clock::time_point started;
    std::deque<int32_t> events;
    intptr_t notifyWindow = 0;
    int32_t notifyMessage = 0, notifyParam = 0;

    void* Cast(const GUID& riid)
    {
        if (riid == IID_IUnknown || riid == IID_IGraphBuilder) return (IGraphBuilder*)this;
        if (riid == IID_IMediaControl) return (IMediaControl*)this;
        if (riid == IID_IMediaSeeking) return (IMediaSeeking*)this;
        if (riid == IID_IMediaEventEx) return (IMediaEventEx*)this;
        if (riid == IID_IBasicAudio) return (IBasicAudio*)this;
        return nullptr;
    }

    ~FilterGraph()
    {
        {
            std::lock_guard<std::mutex> guard(lock);
            quit = true;
        }
        changed.notify_all();
        if (clock.joinable()) clock.join();
        for (IBaseFilter* filter : filters) filter->Release();
    }

    LONGLONG Now()
    {
        if (state != State_Running) return position;
        LONGLONG elapsed = std::chrono::duration_cast<std::chrono::microseconds>(Clock::now() - started).count() * 10;
        return std::min(position + elapsed, length);
    }
    static double Seconds(LONGLONG t) { return (double)t / UNITS; }

    // Queues an event and posts the notify message for it (called with the lock held)
    void Notify(int32_t code)
    {
        events.push_back(code);
        LOG("event %d queued%s", code, notifyWindow ? ", message posted" : "");
        if (notifyWindow) PostMessage(notifyWindow, notifyMessage, 0, notifyParam);
    }

    // Signals EC_COMPLETE once a run reaches the end
    void Play()
    {
        std::unique_lock<std::mutex> guard(lock);
        while (!quit)
        {
            if (state == State_Running && !completed)
            {
                LONGLONG left = length - Now();
                if (left <= 0)
                {
                    completed = true;
                    Notify(EC_COMPLETE);
                }
                else changed.wait_for(guard, std::chrono::microseconds(left / 10));
            }
            else changed.wait(guard);
        }
    }

    HRESULT AddFilter(IBaseFilter* pFilter, const OLECHAR* pName) override
    {
        pFilter->AddRef();
        std::lock_guard<std::mutex> guard(lock);
        filters.push_back(pFilter);
        LOG("filter added: %s", Utf8(pName).c_str());
        return S_OK;
    }

    HRESULT Render(IPin* ppinOut) override
    {
        OutPin* pin = static_cast<OutPin*>(ppinOut);  // the only pins here are the reader's
        std::lock_guard<std::mutex> guard(lock);
        pin->connected = true;
        rendered = true;
        length = pin->owner->length;
        LOG("ASF stream rendered, %.3f s", Seconds(length));
        return S_OK;
    }

    // A RIFF WAVE file renders; its length is the data chunk's bytes over the byte rate.
    HRESULT RenderFile(const OLECHAR* lpcwstrFile, const OLECHAR*) override
    {
        std::string path = Utf8(lpcwstrFile);
        bool found;
        std::vector<uint8_t> data = ReadFile(path, found);
        if (!found)
        {
            LOG("RenderFile: %s not found", path.c_str());
            return HRESULT_FILE_NOT_FOUND;
        }
        uint32_t byteRate = 0, dataBytes = 0;
        bool wave = data.size() >= 12 && !memcmp(&data[0], "RIFF", 4) && !memcmp(&data[8], "WAVE", 4);
        for (size_t at = 12; wave && at + 8 <= data.size(); at += 8 + ((U32(&data[at + 4]) + 1) & ~1u))
        {
            if (!memcmp(&data[at], "fmt ", 4) && at + 16 <= data.size()) byteRate = U32(&data[at + 16]);
            if (!memcmp(&data[at], "data", 4)) dataBytes = U32(&data[at + 4]);
        }
        if (!wave || byteRate == 0)
        {
            LOG("RenderFile: %s is not a stream that renders here", path.c_str());
            return VFW_E_UNSUPPORTED_STREAM;
        }
        std::lock_guard<std::mutex> guard(lock);
        rendered = true;
        length = (LONGLONG)dataBytes * UNITS / byteRate;
        LOG("RenderFile: %s rendered, %.3f s", path.c_str(), Seconds(length));
        return S_OK;
    }

    HRESULT Run() override
    {
        std::lock_guard<std::mutex> guard(lock);
        if (state == State_Running) return S_OK;
        started = Clock::now();
        state = State_Running;
        completed = false;
        LOG("run from %.3f s", Seconds(position));
        if (!rendered || position >= length)
        {
            completed = true;
            Notify(EC_COMPLETE);
        }
        if (!clock.joinable()) clock = std::thread(&FilterGraph::Play, this);
        changed.notify_all();
        return S_OK;
    }

    HRESULT Stop() override
    {
        std::lock_guard<std::mutex> guard(lock);
        position = Now();
        state = State_Stopped;
        LOG("stop at %.3f s", Seconds(position));
        changed.notify_all();
        return S_OK;
    }

    HRESULT GetState(int32_t, int32_t* pfs) override
    {
        std::lock_guard<std::mutex> guard(lock);
        *pfs = state;
        return S_OK;
    }

    HRESULT SetPositions(LONGLONG* pCurrent, uint32_t dwCurrentFlags, LONGLONG*, uint32_t) override
    {
        if ((dwCurrentFlags & 3) != 1 || !pCurrent) return S_OK;  // only AM_SEEKING_AbsolutePositioning
        std::lock_guard<std::mutex> guard(lock);
        position = std::max<LONGLONG>(0, std::min(*pCurrent, length));
        started = Clock::now();
        completed = false;
        LOG("seek to %.3f s", Seconds(position));
        changed.notify_all();
        return S_OK;
    }

    HRESULT GetEvent(int32_t* lEventCode, int32_t* lParam1, int32_t* lParam2, int32_t) override
    {
        std::lock_guard<std::mutex> guard(lock);
        if (events.empty()) return E_ABORT;
        *lEventCode = events.front();
        *lParam1 = *lParam2 = 0;
        events.pop_front();
        return S_OK;
    }

    HRESULT FreeEventParams(int32_t, int32_t, int32_t) override { return S_OK; }

    HRESULT SetNotifyWindow(intptr_t hwnd, int32_t lMsg, int32_t lInstanceData) override
    {
        std::lock_guard<std::mutex> guard(lock);
        notifyWindow = hwnd;
        notifyMessage = lMsg;
        notifyParam = lInstanceData;
        return S_OK;
    }
};


// ---- devices and monikers ----

// A named moniker: a device's (its friendly name) or an item moniker (its display name)
struct Moniker final : IMoniker
{
    COM_OBJECT
    std::u16string name;

    Moniker(const std::u16string& n) : name(n) {}
    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_IMoniker) ? (IMoniker*)this : nullptr; }
    HRESULT BindToStorage(void*, IMoniker*, const GUID& riid, void** ppvObj) override;
};

struct PropertyBag final : IPropertyBag
{
    COM_OBJECT
    std::u16string friendlyName;

    PropertyBag(const std::u16string& n) : friendlyName(n) {}
    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_IPropertyBag) ? (IPropertyBag*)this : nullptr; }

    // The name comes back as a VT_BSTR: a malloc'd block with a 4-byte byte-length prefix
    HRESULT Read(const OLECHAR* pszPropName, void* pVar, void*) override
    {
        if (std::u16string(pszPropName) != u"FriendlyName") return E_INVALIDARG;
        uint32_t bytes = friendlyName.size() * 2;
        uint8_t* block = (uint8_t*)malloc(4 + bytes + 2);
        memcpy(block, &bytes, 4);
        memcpy(block + 4, friendlyName.c_str(), bytes + 2);
        memset(pVar, 0, 16);
        *(uint16_t*)pVar = 8;  // VT_BSTR
        *(void**)((uint8_t*)pVar + 8) = block + 4;
        return S_OK;
    }
};

HRESULT Moniker::BindToStorage(void*, IMoniker*, const GUID& riid, void** ppvObj)
{
    *ppvObj = nullptr;
    if (!(riid == IID_IPropertyBag)) return E_NOINTERFACE;
    *ppvObj = (IPropertyBag*)new PropertyBag(name);
    return S_OK;
}

struct MonikerEnum final : IEnumMoniker
{
    COM_OBJECT
    std::vector<std::u16string> names;
    size_t next = 0;

    MonikerEnum(const std::vector<std::u16string>& n) : names(n) {}
    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_IEnumMoniker) ? (IEnumMoniker*)this : nullptr; }

    HRESULT Next(ULONG celt, IMoniker** rgelt, ULONG* pceltFetched) override
    {
        ULONG n = 0;
        for (; n < celt && next < names.size(); n++) rgelt[n] = new Moniker(names[next++]);
        if (pceltFetched) *pceltFetched = n;
        return n == celt ? S_OK : S_FALSE;
    }
};

struct DeviceEnum final : ICreateDevEnum
{
    COM_OBJECT
    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_ICreateDevEnum) ? (ICreateDevEnum*)this : nullptr; }

    HRESULT CreateClassEnumerator(const GUID& clsidDeviceClass, IEnumMoniker** ppEnumMoniker, uint32_t) override
    {
        *ppEnumMoniker = nullptr;
        if (!(clsidDeviceClass == CLSID_AudioRendererCategory)) return S_FALSE;
        *ppEnumMoniker = new MonikerEnum({u"Default DirectSound Device", u"DirectSound: Stand-in Speakers", u"Default WaveOut Device"});
        LOG("audio renderers listed: 3");
        return S_OK;
    }
};

// The Running Object Table: one for the process, never freed
struct RunningObjectTable : IRunningObjectTable
{
    std::mutex lock;
    std::map<uint32_t, IUnknown*> entries;
    uint32_t lastCookie = 0;

    void* Cast(const GUID& riid) { return (riid == IID_IUnknown || riid == IID_IRunningObjectTable) ? (IRunningObjectTable*)this : nullptr; }
    HRESULT QueryInterface(const GUID& riid, void** ppv) override
    {
        *ppv = Cast(riid);
        return *ppv ? S_OK : E_NOINTERFACE;
    }
    ULONG AddRef() override { return 2; }
    ULONG Release() override { return 1; }

    HRESULT Register(uint32_t, IUnknown* punkObject, IMoniker* pmkObjectName, uint32_t* pdwRegister) override
    {
        std::lock_guard<std::mutex> guard(lock);
        punkObject->AddRef();
        *pdwRegister = ++lastCookie;
        entries[lastCookie] = punkObject;
        std::u16string name = static_cast<Moniker*>(pmkObjectName)->name;  // made by CreateItemMoniker
        LOG("ROT: registered %s as %u", Utf8(name.c_str()).c_str(), lastCookie);
        return S_OK;
    }

    HRESULT Revoke(uint32_t dwRegister) override
    {
        std::lock_guard<std::mutex> guard(lock);
        auto entry = entries.find(dwRegister);
        if (entry == entries.end()) return E_INVALIDARG;
        entry->second->Release();
        entries.erase(entry);
        LOG("ROT: revoked %u", dwRegister);
        return S_OK;
    }
};


// ---- exports ----

// A class named in OLE32_STANDIN_UNREGISTERED counts as not registered, as on a Windows
// without it.
static bool Registered(const char* name)
{
    const char* missing = getenv("OLE32_STANDIN_UNREGISTERED");
    return !missing || !strstr(missing, name);
}

extern "C" HRESULT CoCreateInstance(const GUID& rclsid, IUnknown* pUnkOuter, uint32_t, const GUID& riid, void** ppv)
{
    *ppv = nullptr;
    if (pUnkOuter) return CLASS_E_NOAGGREGATION;
    IUnknown* object;
    if (rclsid == CLSID_FilterGraph && Registered("FilterGraph")) object = (IGraphBuilder*)new FilterGraph();
    else if (rclsid == CLSID_WMAsfReader && Registered("WMAsfReader")) object = (IBaseFilter*)new AsfReader();
    else if (rclsid == CLSID_SystemDeviceEnum && Registered("SystemDeviceEnum")) object = new DeviceEnum();
    else return REGDB_E_CLASSNOTREG;
    HRESULT hr = object->QueryInterface(riid, ppv);
    object->Release();
    return hr;
}

extern "C" HRESULT GetRunningObjectTable(uint32_t, IRunningObjectTable** pprot)
{
    static RunningObjectTable table;
    *pprot = &table;
    return S_OK;
}

extern "C" HRESULT CreateItemMoniker(const OLECHAR* lpszDelim, const OLECHAR* lpszItem, IMoniker** ppmk)
{
    *ppmk = new Moniker(std::u16string(lpszDelim) + lpszItem);
    return S_OK;
}

