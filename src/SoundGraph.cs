/*
 * Wraps one DirectShow filter graph that plays a single audio file. InitInstance creates the
 * graph, takes its control, seeking, event and audio interfaces and registers it in the Running
 * Object Table; RenderSongFile then builds the filter chain, using an ASF reader for .asf, .wma
 * and .wmv files and RenderFile for anything else; SetNotifyWindow sends graph events to a window
 * as WM_GRAPHNOTIFY. StartPlay, StopPlay, WaitForStop and SeekPosition drive playback, and
 * IsComplete drains queued events looking for an end. StopAndExit stops, detaches and releases
 * everything, after which InitInstance can start over. Play state lives in _filterState, updated
 * only after Run or Stop succeeds.
 */
namespace DShowPlay
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;

    using DShowCAC;

    /// <summary>
    /// SoundGraph
    /// </summary>
    public class SoundGraph
    {
        #region constants

        /// <summary>
        /// Window message for graph event notification (WM_APP + 1)
        /// </summary>
        internal const int WM_GRAPHNOTIFY = 0x8001;

        const int S_OK = 0;

        /// <summary>
        /// Thrown when a method needs an interface and InitInstance has not run.
        /// </summary>
        const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// Returned by ConnectedTo for a free pin; RenderOutputPins renders only such pins.
        /// </summary>
        const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);

        #endregion

        #region variables

        /// <summary>
        /// The four interface fields below are casts of this same COM object; they are set and
        /// cleared together.
        /// </summary>
        IGraphBuilder _iGraphBuilder = null;

        IMediaControl _iMediaControl = null;

        IMediaSeeking _iMediaSeeking = null;

        IMediaEventEx _iMediaEventEx = null;

        IBasicAudio _iBasicAudio = null;

        /// <summary>
        /// Holds only Stopped or Running, as set by this class; it is never read back from the
        /// graph.
        /// </summary>
        FilterState _filterState = FilterState.Stopped;

        /// <summary>
        /// Set after a successful render and cleared by ExitInstance; MainForm refuses a second
        /// render while it is true.
        /// </summary>
        bool _renderFile = false;

        /// <summary>
        /// Cookie from AddToRot, handed back to RemoveFromRot.
        /// </summary>
        int _register = 0;

        #endregion

        #region methods

        /// <summary>
        /// InitInstance
        /// </summary>
        public void InitInstance()
        {
            Type CoType = Type.GetTypeFromCLSID(CLSID.FilterGraph);
            Object CoInstance = Activator.CreateInstance(CoType);
            _iGraphBuilder = (IGraphBuilder)CoInstance;
            CoInstance = null;
        
            // Each cast queries the graph for another interface; an unsupported one throws
            // InvalidCastException.
            _iMediaControl = (IMediaControl)_iGraphBuilder;
            _iMediaSeeking = (IMediaSeeking)_iGraphBuilder;
            _iMediaEventEx = (IMediaEventEx)_iGraphBuilder;
            _iBasicAudio = (IBasicAudio)_iGraphBuilder;

            // A failure here throws after every interface field is set, so the caller still has to
            // run ExitInstance.
            int hr = ROT.AddToRot(_iGraphBuilder, out _register);
            if (HResult.Failed(hr))
                Marshal.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// ExitInstance
        /// </summary>
        public void ExitInstance()
        {
            // Unregistered first, while the graph object is still referenced.
            ROT.RemoveFromRot(ref _register);

            if (_iGraphBuilder != null)
                Marshal.ReleaseComObject(_iGraphBuilder);
            _iGraphBuilder = null;

            if (_iMediaControl != null)
                Marshal.ReleaseComObject(_iMediaControl);
            _iMediaControl = null;

            if (_iMediaSeeking != null)
                Marshal.ReleaseComObject(_iMediaSeeking);
            _iMediaSeeking = null;

            if (_iMediaEventEx != null)
                Marshal.ReleaseComObject(_iMediaEventEx);
            _iMediaEventEx = null;

            if (_iBasicAudio != null)
                Marshal.ReleaseComObject(_iBasicAudio);
            _iBasicAudio = null;

            // Lets a new file be rendered after the next InitInstance.
            _renderFile = false;
        }

        /// <summary>
        /// Render Song File
        /// </summary>
        /// <param name="strFilePath">File Path</param>
        public void RenderSongFile(string strFilePath)
        {
            int hr = 0;

            if (_iGraphBuilder == null)
                Marshal.ThrowExceptionForHR(E_NOINTERFACE);

            // The extension picks the path; "Song.WMA" yields ".wma" and goes through the ASF
            // reader.
            if (IsWindowsMediaFile(strFilePath)) // Windows Media File
            {
                hr = RenderWindowsMediaFile(strFilePath);
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);
            }
            else
            {
                // The graph chooses the source and decoders itself; the second argument must be
                // null.
                hr = _iGraphBuilder.RenderFile(strFilePath, null);
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);
            }
            // Reached only when the render did not throw.
            _renderFile = true;
        }

        /// <summary>
        /// Render the Windows Media File
        /// </summary>
        /// <param name="strFilePath">File Path</param>
        /// <returns>HRESULT</returns>
        private int RenderWindowsMediaFile(string strFilePath)
        {
            int hr = 0;
            IBaseFilter iBaseFilter = null; // IBaseFilter
            IFileSourceFilter iFileSourceFilter = null; // IFileSourceFilter

            try
            {
                // Creates the ASF Reader Filter and adds the filter to the Filter Graph.
                hr = CreateFilter(CLSID.WMAsfReader, out iBaseFilter);
                // CreateFilter returns S_OK or throws; a throw lands in the catch below and
                // becomes hr.
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);

                // The graph takes its own reference to the filter, so releasing the local
                // references in finally does not remove it.
                hr = _iGraphBuilder.AddFilter(iBaseFilter, "ASF Reader");
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);

                // Obtains the IFileSourceFilter interface and sets the file name.
                iFileSourceFilter = (IFileSourceFilter)iBaseFilter;
                hr = iFileSourceFilter.Load(strFilePath, null);
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);

                // Render the all output pins of the ASF Reader Filter
                hr = RenderOutputPins(_iGraphBuilder, iBaseFilter);
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);
            }
            catch (Exception exception)
            {
                // A COMException from ThrowExceptionForHR gives back its original code.
                hr = Marshal.GetHRForException(exception);
            }
            finally
            {
                if (iBaseFilter != null)
                    Marshal.ReleaseComObject(iBaseFilter);
                iBaseFilter = null;

                if (iFileSourceFilter != null)
                    Marshal.ReleaseComObject(iFileSourceFilter);
                iFileSourceFilter = null;
            }
            // When a step fails or throws, hr holds its failing code, which RenderSongFile turns
            // back into an exception.
            return hr;
        }

        /// <summary>
        /// Create the filter that has the specified CLSID
        /// </summary>
        /// <param name="clsid">The CLSID for the filter to create</param>
        /// <param name="ppFilter">Returns a pointer to the filter's IBaseFilter interface</param>
        /// <returns>COM return code</returns>
        public int CreateFilter(Guid clsid, out IBaseFilter ppFilter)
        {
            // Never returns a failure code; creation or cast errors surface as exceptions.
            Type CoType = Type.GetTypeFromCLSID(clsid);
            Object CoInstance = Activator.CreateInstance(CoType);
            ppFilter = (IBaseFilter)CoInstance;
            CoInstance = null;

            return S_OK;
        }

        /// <summary>
        /// Render the all output pins of the filter
        /// </summary>
        /// <param name="iGB">A pointer to a filter graph</param>
        /// <param name="iFilter">A pointer to a filter</param>
        /// <returns>COM return code</returns>
        private int RenderOutputPins(IGraphBuilder iGB, IBaseFilter iFilter)
        {
            IEnumPins iEnumPins = null;

            int hr = iFilter.EnumPins(out iEnumPins);
            if (HResult.Succeeded(hr))
            {
                IPin[] iPins = new IPin[1];
                int cFetched;

                while (true)
                {
                    // At the end Next returns S_FALSE (1), which ends the loop and is what
                    // RenderOutputPins returns after a full pass; HResult.Failed treats it as
                    // success.
                    hr = iEnumPins.Next(1, iPins, out cFetched);
                    if (hr != S_OK)  // failed
                        break;
                    if (iPins[0] == null) // failed
                        break;

                    IPin connectPin = null;
                    // Only whether the pin is connected matters, so any peer pin returned is
                    // released at once.
                    hr = iPins[0].ConnectedTo(out connectPin);
                    if (connectPin != null)
                    {
                        Marshal.ReleaseComObject(connectPin);
                        connectPin = null;
                    }

                    if (hr == VFW_E_NOT_CONNECTED)
                    {
                        PinDirection pinDirection;
                        hr = iPins[0].QueryDirection(out pinDirection);
                        // Input pins give S_OK here, which skips them without ending the loop.
                        if ((hr == S_OK) && (pinDirection == PinDirection.Output))
                        {
                            // Builds the downstream chain from this pin to a renderer.
                            hr = iGB.Render(iPins[0]);
                        }
                    }

                    Marshal.ReleaseComObject(iPins[0]);
                    iPins[0] = null;

                    // A failing code from Render, QueryDirection or ConnectedTo other than
                    // VFW_E_NOT_CONNECTED ends the loop and is returned.
                    if (HResult.Failed(hr))
                        break;
                }
            }
            Marshal.ReleaseComObject(iEnumPins);
            iEnumPins = null;

            return hr;
        }

        /// <summary>
        /// Set Notify Window
        /// </summary>
        /// <param name="hWnd">Window Handle to register the messge</param>
        public void SetNotifyWindow(IntPtr hWnd)
        {
            if (_iMediaEventEx == null)
                Marshal.ThrowExceptionForHR(E_NOINTERFACE);

            // WM_GRAPHNOTIFY (0x8001) is posted to hWnd whenever events are queued; the 0 comes
            // back in the message's LParam.
            int hr = _iMediaEventEx.SetNotifyWindow(hWnd, WM_GRAPHNOTIFY, 0);
            if (HResult.Failed(hr))
                Marshal.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Clear Notify Window
        /// </summary>
        public void ClearNotifyWindow()
        {
            int hr;

            // Returns quietly without a graph so teardown can run at any point.
            if (_iMediaEventEx == null) return;

            // A zero handle stops event messages from being posted.
            hr = _iMediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, 0);
            if (HResult.Failed(hr))
                Marshal.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// StartPlay
        /// </summary>
        public void StartPlay()
        {
            int hr;

            // Already running: Run is not called again.
            if (_filterState == FilterState.Running) return;

            if (_iMediaControl == null)
                Marshal.ThrowExceptionForHR(E_NOINTERFACE);

            hr = _iMediaControl.Run();
            if (HResult.Failed(hr))     
                Marshal.ThrowExceptionForHR(hr);

            // Run may return a success code before every filter has started; the state is still
            // recorded as Running.
            _filterState = FilterState.Running;
        }

        /// <summary>
        /// StopPlay
        /// </summary>
        public void StopPlay()
        {
            int hr;

            if (_filterState == FilterState.Stopped) return;

            if (_iMediaControl == null)
                Marshal.ThrowExceptionForHR(E_NOINTERFACE);

            hr = _iMediaControl.Stop();
            if (HResult.Failed(hr))
                Marshal.ThrowExceptionForHR(hr);

            // Recorded only after Stop succeeds, so a failed Stop leaves Running.
            _filterState = FilterState.Stopped;
        }

        /// <summary>
        /// WaitForStop
        /// </summary>
        public void WaitForStop()
        {
            FilterState f;

            int hr;

            if (_iMediaControl == null) return;

            // Blocks up to 500 ms until the state change finishes; the state read is discarded,
            // and a timeout returns a success code that does not throw.
            hr = _iMediaControl.GetState(500, out f);
            if (HResult.Failed(hr))
                Marshal.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Seek Position
        /// </summary>
        /// <param name="position">0: Seek top</param>
        /// <returns>0: success</returns>
        public int SeekPosition(int position)
        {
            int hr;
            ReferenceTime rtNow;

            // With no graph, seeking reports success so Rewind is harmless before a file is
            // loaded.
            if (_iMediaSeeking == null) return S_OK;

            hr = S_OK;
            try
            {
                // Seconds to 100-ns units in long arithmetic: 0 gives 0, 3 gives 30,000,000.
                rtNow = new ReferenceTime(position * 10000000L);

                // Sets only the current position; the stop position is left unchanged.
                hr = _iMediaSeeking.SetPositions(rtNow, SeekingFlags.AbsolutePositioning, null, SeekingFlags.NoPositioning);

                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);
            }
            catch (Exception exception)
            {                
            }
            // The failing code is still returned even though the exception was caught.
            return hr;
        }

        /// <summary>
        /// IsComplete
        /// </summary>
        /// <returns>EC_COMPLETE or EC_USERABORT or EC_ERRORABORT: True, Else: False</returns>
        public bool IsComplete()
        {
            EvCode evCode;
            int param1, param2;

            if (_iMediaEventEx == null) return false;

            // Timeout 0 makes GetEvent fail at once when the queue is empty, which ends the loop;
            // each event's parameters are freed before its code is checked.
            while (HResult.Succeeded(_iMediaEventEx.GetEvent(out evCode, out param1, out param2, 0)))
            {
                _iMediaEventEx.FreeEventParams(evCode, param1, param2);
                switch (evCode)
                {
                    // Returns at the first end event; events queued after it wait for the next
                    // call.
                    case EvCode.Complete:
                    case EvCode.UserAbort:
                    case EvCode.ErrorAbort:
                        return true;
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// IsRender File
        /// </summary>
        /// <returns>True or False</returns>
        public bool IsRenderFile()
        {
            return _renderFile;
        }

        /// <summary>
        /// Get State
        /// </summary>
        /// <returns>FilterState</returns>
        public FilterState GetState()
        {
            return _filterState;
        }

        /// <summary>
        /// Stop and Exit
        /// </summary>
        public void StopAndExit()
        {
            // Steps run in this order inside one try, so a throw from one skips those after it.
            try
            {
                StopPlay();
                WaitForStop();
                ClearNotifyWindow();
                ExitInstance();
            }
            catch (Exception exception)
            {                
            }
        }

        /// <summary>
        /// Whether it is a Windows Media File
        /// </summary>
        /// <param name="strFile">File Name</param>
        /// <returns>True or False</returns>
        public bool IsWindowsMediaFile(string strFile)
        {
            // Lower-casing makes the match case-insensitive; a name without an extension gives an
            // empty string and returns false.
            string ext = Path.GetExtension(strFile).ToLowerInvariant();
            switch (ext)
            {
                case ".asf":
                    return true;
                case ".wma":
                    return true;
                case ".wmv":
                    return true;
            }
            return false;                
        }

        #endregion
    }
}
