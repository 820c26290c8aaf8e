/*
 * Declares the COM interfaces the player calls through, so the runtime can build call slots for
 * each one by its interface ID. Every method is marked PreserveSig, so it hands back the raw
 * HRESULT as an int instead of throwing, and callers test it with HResult.Succeeded or
 * HResult.Failed. Each member's place in the declaration sets its place in the call table, which
 * means members can't be reordered, skipped or inserted without calling the wrong native method.
 */
namespace DShowCAC
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    // Each interface lists its methods in vtable order up to the last one the player calls;
    // the slots it never calls keep their place with plain parameters.

    /// <summary>
    /// IGraphBuilder (with IFilterGraph)
    /// </summary>
    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        /// <summary>
        /// AddFilter and the members up to SetDefaultSyncSource belong to IFilterGraph and must
        /// come before Connect, Render and RenderFile, which IGraphBuilder adds after them.
        /// </summary>
        [PreserveSig] int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int RemoveFilter(IntPtr pFilter);
        [PreserveSig] int EnumFilters(IntPtr ppEnum);
        [PreserveSig] int FindFilterByName(IntPtr pName, IntPtr ppFilter);
        [PreserveSig] int ConnectDirect(IntPtr ppinOut, IntPtr ppinIn, IntPtr pmt);
        [PreserveSig] int Reconnect(IntPtr ppin);
        [PreserveSig] int Disconnect(IntPtr ppin);
        [PreserveSig] int SetDefaultSyncSource();
        [PreserveSig] int Connect(IntPtr ppinOut, IntPtr ppinIn);
        /// <summary>
        /// Render builds the rest of the graph downstream from an output pin, and it takes the pin
        /// as a typed interface so a pin returned by IEnumPins can be passed straight in.
        /// </summary>
        [PreserveSig] int Render([In] IPin ppinOut);
        [PreserveSig] int RenderFile([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFile, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrPlayList);
    }

    /// <summary>
    /// IMediaControl
    /// </summary>
    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaControl
    {
        /// <summary>
        /// The interface is dual, so the runtime places the IDispatch slots before Run; the
        /// declared order therefore starts right after those slots.
        /// </summary>
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
        /// <summary>
        /// GetState waits up to msTimeout milliseconds for a state change to finish, and it can
        /// return a success code other than zero while the change is still in progress, so only
        /// Failed rules out a usable result.
        /// </summary>
        [PreserveSig] int GetState(int msTimeout, out FilterState pfs);
    }

    /// <summary>
    /// IMediaSeeking
    /// </summary>
    [ComImport, Guid("36b73880-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig] int GetCapabilities(IntPtr pCapabilities);
        [PreserveSig] int CheckCapabilities(IntPtr pCapabilities);
        [PreserveSig] int IsFormatSupported(IntPtr pFormat);
        [PreserveSig] int QueryPreferredFormat(IntPtr pFormat);
        [PreserveSig] int GetTimeFormat(IntPtr pFormat);
        [PreserveSig] int IsUsingTimeFormat(IntPtr pFormat);
        [PreserveSig] int SetTimeFormat(IntPtr pFormat);
        [PreserveSig] int GetDuration(IntPtr pDuration);
        [PreserveSig] int GetStopPosition(IntPtr pStop);
        [PreserveSig] int GetCurrentPosition(IntPtr pCurrent);
        [PreserveSig] int ConvertTimeFormat(IntPtr pTarget, IntPtr pTargetFormat, long source, IntPtr pSourceFormat);
        /// <summary>
        /// SetPositions is the twelfth slot, so the eleven members before it only hold their
        /// places. Each ReferenceTime goes by pointer to its single 64-bit value, and the flags
        /// choose whether that value is used: AbsolutePositioning with 0 seeks to the start, while
        /// NoPositioning leaves that end untouched.
        /// </summary>
        [PreserveSig] int SetPositions([In, MarshalAs(UnmanagedType.LPStruct)] ReferenceTime pCurrent, SeekingFlags dwCurrentFlags, [In, MarshalAs(UnmanagedType.LPStruct)] ReferenceTime pStop, SeekingFlags dwStopFlags);
    }

    /// <summary>
    /// IMediaEventEx (with IMediaEvent)
    /// </summary>
    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaEventEx
    {
        [PreserveSig] int GetEventHandle(out IntPtr hEvent);
        /// <summary>
        /// Each event taken with GetEvent must be handed back, with its same code and parameters,
        /// to FreeEventParams, which releases anything the parameters hold.
        /// </summary>
        [PreserveSig] int GetEvent(out EvCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        [PreserveSig] int WaitForCompletion(int msTimeout, out int pEvCode);
        [PreserveSig] int CancelDefaultHandling(int lEvCode);
        [PreserveSig] int RestoreDefaultHandling(int lEvCode);
        [PreserveSig] int FreeEventParams(EvCode lEvCode, int lParam1, int lParam2);
        /// <summary>
        /// SetNotifyWindow comes after the IMediaEvent members, which is why all six of them are
        /// declared ahead of it even though some are never called.
        /// </summary>
        [PreserveSig] int SetNotifyWindow(IntPtr hwnd, int lMsg, int lInstanceData);
    }

    /// <summary>
    /// IBasicAudio
    /// </summary>
    [ComImport, Guid("56a868b3-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicAudio
    {
    }

    /// <summary>
    /// IBaseFilter (with IPersist and IMediaFilter)
    /// </summary>
    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        /// <summary>
        /// GetClassID belongs to IPersist and Stop through GetSyncSource to IMediaFilter; both come
        /// before EnumPins. Run takes a start time in 100-ns units.
        /// </summary>
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int Stop();
        [PreserveSig] int Pause();
        [PreserveSig] int Run(long tStart);
        [PreserveSig] int GetState(int dwMilliSecsTimeout, out FilterState State);
        [PreserveSig] int SetSyncSource(IntPtr pClock);
        [PreserveSig] int GetSyncSource(IntPtr pClock);
        [PreserveSig] int EnumPins(out IEnumPins ppEnum);
    }

    /// <summary>
    /// IFileSourceFilter
    /// </summary>
    [ComImport, Guid("56a868a6-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSourceFilter
    {
        /// <summary>
        /// Load opens the file named by pszFileName on a source filter, for example the ASF reader,
        /// and the media type passed with it goes by pointer.
        /// </summary>
        [PreserveSig] int Load([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
    }

    /// <summary>
    /// IEnumPins
    /// </summary>
    [ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        /// <summary>
        /// The runtime sizes the returned array from cPins, the parameter at index 0, and pcFetched
        /// tells how many entries were actually filled, which is 0 once the enumeration is
        /// exhausted.
        /// </summary>
        [PreserveSig] int Next(int cPins, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IPin[] ppPins, out int pcFetched);
    }

    /// <summary>
    /// IPin
    /// </summary>
    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int Connect(IntPtr pReceivePin, IntPtr pmt);
        [PreserveSig] int ReceiveConnection(IntPtr pConnector, IntPtr pmt);
        [PreserveSig] int Disconnect();
        [PreserveSig] int ConnectedTo(out IPin pPin);
        [PreserveSig] int ConnectionMediaType(IntPtr pmt);
        [PreserveSig] int QueryPinInfo(IntPtr pInfo);
        /// <summary>
        /// QueryDirection is the seventh slot; the callers use it to pick out the output pins they
        /// go on to render.
        /// </summary>
        [PreserveSig] int QueryDirection(out PinDirection pPinDir);
    }

    /// <summary>
    /// ICreateDevEnum
    /// </summary>
    [ComImport, Guid("29840822-5b84-11d0-bd3b-00a0c911ce86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICreateDevEnum
    {
        /// <summary>
        /// When a category has no devices, this call can succeed while leaving ppEnumMoniker null,
        /// so a success code alone doesn't prove there is an enumerator to use.
        /// </summary>
        [PreserveSig] int CreateClassEnumerator([In] ref Guid clsidDeviceClass, out IEnumMoniker ppEnumMoniker, CdefDevMon dwFlags);
    }

    /// <summary>
    /// IPropertyBag
    /// </summary>
    [ComImport, Guid("55272a00-42cb-11ce-8135-00aa004bb851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBag
    {
        /// <summary>
        /// Read fills pVar with the named property as a VARIANT, and pErrorLog may be null.
        /// </summary>
        [PreserveSig] int Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, ref object pVar, [In, MarshalAs(UnmanagedType.Interface)] object pErrorLog);
    }
}
