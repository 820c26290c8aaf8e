/*
 * Adds a filter graph to the Running Object Table, and later takes it out again, so that other
 * processes can find and inspect the live graph. AddToRot returns a cookie that RemoveFromRot
 * takes back; 0 stands for "nothing registered" in both, so the two calls pair safely even after a
 * failure. Each method releases the table and moniker it obtains before it returns.
 */
namespace DShowCAC
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Running Object Table registration of a filter graph
    /// </summary>
    public static class ROT
    {
        #region constants

        /// <summary>
        /// With this flag the table keeps its own strong reference to the graph, which keeps the
        /// graph alive until it is revoked.
        /// </summary>
        const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 1;

        #endregion

        #region ole32

        /// <summary>
        /// The reserved argument must be 0.
        /// </summary>
        [DllImport("ole32.dll")]
        static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable pprot);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        static extern int CreateItemMoniker(string lpszDelim, string lpszItem, out IMoniker ppmk);

        #endregion

        #region methods

        /// <summary>
        /// Registers the graph under the item moniker "FilterGraph %08x pid %08x"
        /// </summary>
        /// <param name="pUnkGraph">Filter graph</param>
        /// <param name="pdwRegister">Cookie for RemoveFromRot; 0 when nothing is registered</param>
        /// <returns>HRESULT</returns>
        public static int AddToRot(object pUnkGraph, out int pdwRegister)
        {
            IRunningObjectTable iRunningObjectTable = null;
            IMoniker iMoniker = null;

            // The cookie is set to 0 up front, so every early return or failure leaves the caller
            // with the value that RemoveFromRot ignores.
            pdwRegister = 0;
            int hr = GetRunningObjectTable(0, out iRunningObjectTable);
            if (HResult.Failed(hr))
                return hr;

            // The IUnknown pointer is taken only so its address can go into the name, and it is
            // released right after that. The cast to uint keeps the low 32 bits; for example,
            // pointer 0x12345678 in process 4660 gives "FilterGraph 12345678 pid 00001234".
            IntPtr pUnk = Marshal.GetIUnknownForObject(pUnkGraph);
            string item = string.Format("FilterGraph {0:x8} pid {1:x8}",
                (uint)pUnk.ToInt64(), Process.GetCurrentProcess().Id);
            Marshal.Release(pUnk);

            try
            {
                // Register is not PreserveSig, so it throws a COMException on failure; the catch
                // then turns that exception back into an HRESULT and leaves the cookie at 0.
                hr = CreateItemMoniker("!", item, out iMoniker);
                if (HResult.Succeeded(hr))
                    pdwRegister = iRunningObjectTable.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, pUnkGraph, iMoniker);
            }
            catch (COMException exception)
            {
                hr = exception.ErrorCode;
            }
            finally
            {
                // The moniker can stay null if creating it failed; after a successful Register the
                // table holds its own reference, so the local one is released either way.
                if (iMoniker != null)
                    Marshal.ReleaseComObject(iMoniker);
                Marshal.ReleaseComObject(iRunningObjectTable);
            }
            return hr;
        }

        /// <summary>
        /// Revokes the registration and clears the cookie; a cookie of 0 does nothing
        /// </summary>
        /// <param name="pdwRegister">Cookie from AddToRot</param>
        public static void RemoveFromRot(ref int pdwRegister)
        {
            IRunningObjectTable iRunningObjectTable = null;

            if (pdwRegister == 0) return;

            // The cookie is cleared before Revoke is called, so a second call, or a call after
            // Revoke has thrown, returns at once and never revokes the same cookie twice.
            int cookie = pdwRegister;
            pdwRegister = 0;
            if (HResult.Succeeded(GetRunningObjectTable(0, out iRunningObjectTable)))
            {
                try
                {
                    iRunningObjectTable.Revoke(cookie);
                }
                finally
                {
                    // The table is released even when Revoke throws, and that exception then goes
                    // on to the caller.
                    Marshal.ReleaseComObject(iRunningObjectTable);
                }
            }
        }

        #endregion
    }
}
