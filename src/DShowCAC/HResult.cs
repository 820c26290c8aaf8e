namespace DShowCAC
{
    /// <summary>
    /// HRESULT tests
    /// </summary>
    public static class HResult
    {
        /// <summary>
        /// SUCCEEDED: the code is not negative
        /// </summary>
        /// <param name="hr">HRESULT</param>
        /// <returns>True or False</returns>
        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        /// <summary>
        /// FAILED: the code is negative
        /// </summary>
        /// <param name="hr">HRESULT</param>
        /// <returns>True or False</returns>
        public static bool Failed(int hr)
        {
            return hr < 0;
        }
    }
}
