namespace DShowCAC
{
    using System;

    /// <summary>
    /// Class identifiers of the DirectShow objects and categories the player creates
    /// </summary>
    public static class CLSID
    {
        /// <summary>
        /// Filter Graph Manager
        /// </summary>
        public static readonly Guid FilterGraph = new Guid("e436ebb3-524f-11ce-9f53-0020af0ba770");

        /// <summary>
        /// WM ASF Reader filter
        /// </summary>
        public static readonly Guid WMAsfReader = new Guid("187463a0-5bb7-11d3-acbe-0080c75e246e");

        /// <summary>
        /// System Device Enumerator
        /// </summary>
        public static readonly Guid SystemDeviceEnum = new Guid("62be5d10-60eb-11d0-bd3b-00a0c911ce86");

        /// <summary>
        /// Audio Renderer category
        /// </summary>
        public static readonly Guid AudioRendererCategory = new Guid("e0f158e1-cb04-11d0-bd4e-00a0c911ce86");
    }
}
