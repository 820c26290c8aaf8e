namespace DShowCAC
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// REFERENCE_TIME: a time in 100-ns units, passed by pointer
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ReferenceTime
    {
        public long Value;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Time in 100-ns units</param>
        public ReferenceTime(long value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// AM_MEDIA_TYPE
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }
}
