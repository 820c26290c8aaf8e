/*
 * Enumerates the audio renderer devices through the DirectShow system device enumerator and keeps
 * each device's moniker and friendly name in two parallel lists, whose positions line up because
 * GetRenderList appends to both together. InitComboBox fills the lists, binds the name list to the
 * combo box and preselects the entry named "Default DirectSound Device" when one exists. Index and
 * CurMoniker map the combo selection back to the moniker at the same position. ExitComboBox
 * releases every moniker and empties both lists. GetRenderList appends without clearing, so
 * ExitComboBox has to run before the lists are filled again.
 */
namespace DShowPlay
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;

    using DShowCAC;

    /// <summary>
    /// ComboBox for SpeakersDevice
    /// </summary>
    public partial class ComboDeviceOut : UserControl
    {
        #region variables

        /// <summary>
        /// Moniker at index i belongs to the device named at index i of _deviceList.
        /// </summary>
        List<IMoniker> _iMonikerList = new List<IMoniker>();

        /// <summary>
        /// Friendly names, used as the combo box's data source, so item positions in the combo
        /// match this list.
        /// </summary>
        List<string> _deviceList = new List<string>();

        #endregion

        #region methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ComboDeviceOut()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IMoniker list
        /// </summary>
        public List<IMoniker> IMonikerList
        {
            get { return _iMonikerList; }
        }

        /// <summary>
        /// Device list
        /// </summary>
        public List<string> DeviceList
        {
            get { return _deviceList; }
        }

        /// <summary>
        /// number of devices
        /// </summary>
        public int NumDevs
        {
            // Counts names, which also counts monikers, since both lists grow together.
            get { return DeviceList.Count; }
        }

        /// <summary>
        /// index number of selected item
        /// </summary>
        public int Index
        {
            get { return comboDevice.SelectedIndex; }

            set
            {
                // Out-of-range values clear the selection instead of throwing; with 3 devices,
                // both -1 and 3 set SelectedIndex to -1.
                if ((0 > value) || (value >= NumDevs))
                {
                    comboDevice.SelectedIndex = -1;
                }
                else
                {
                    comboDevice.SelectedIndex = value;
                }
            }
        }

        /// <summary>
        /// IMoniker of selected item
        /// </summary>
        public IMoniker CurMoniker
        {
            get
            {
                // -1 means nothing is selected; otherwise the selected position indexes the
                // moniker list directly.
                if (Index < 0) return null;
                else return IMonikerList[Index];
            }
        }

        /// <summary>
        /// InitComboBox
        /// </summary>
        public void InitComboBox()
        {
            GetRenderList();

            // Bound only after GetRenderList has filled the list.
            comboDevice.DataSource = DeviceList;

            for (int i = 0; i < NumDevs; i++)
            {
                // Exact, case-sensitive match; if no name matches, the selection stays as the
                // binding left it.
                if (DeviceList[i] == "Default DirectSound Device")
                {
                    Index = i;
                    break;
                }
            }
        }

        /// <summary>
        /// ExitComboBox
        /// </summary>
        public void ExitComboBox()
        {
            // Releases this control's reference to each moniker; clearing the lists afterwards
            // keeps released objects from being handed out again.
            for (int i = 0; i < NumDevs; i++)
            {
                Marshal.ReleaseComObject(IMonikerList[i]);
            }
            IMonikerList.Clear();
            DeviceList.Clear();
        }

        /// <summary>
        /// RenderList
        /// </summary>
        public void GetRenderList()
        {
            // comObj always holds the COM object owned at that moment, so finally can release it
            // on any exit path.
            object comObj = null;
            IEnumMoniker iEnumMoniker = null;
            IMoniker[] iMonikers = new IMoniker[1];

            try
            {
                // initialize the system device enumerator
                Type SystemDeviceEnumType = Type.GetTypeFromCLSID(CLSID.SystemDeviceEnum);
                // The exception is swallowed by the catch below, which leaves the lists empty.
                if (SystemDeviceEnumType == null) //failed
                    throw new NotImplementedException("System Device Enumerator");
                comObj = Activator.CreateInstance(SystemDeviceEnumType);
                ICreateDevEnum iCreateDevEnum = (ICreateDevEnum)comObj;
                // Cleared because comObj is reused for each property bag in the loop.
                comObj = null;

                Guid category = CLSID.AudioRendererCategory;
                int hr = iCreateDevEnum.CreateClassEnumerator(ref category, out iEnumMoniker, CdefDevMon.None);
                if (HResult.Failed(hr))
                    Marshal.ThrowExceptionForHR(hr);

                // get devices and add to the combobox
                // A null fetched-count pointer is allowed because only one moniker is requested
                // per call.
                IntPtr cFetched = IntPtr.Zero;

                Guid iPB = typeof(IPropertyBag).GUID;

                while (true)
                {
                    // Any result other than 0 ends the loop, including the non-failure code the
                    // enumerator returns when no monikers are left.
                    hr = iEnumMoniker.Next(1, iMonikers, cFetched);
                    if (hr != 0)  // failed
                        break;
                    if (iMonikers[0] == null) // failed
                        break;

                    // The property bag exposes the device's stored values, including FriendlyName.
                    iMonikers[0].BindToStorage(null, null, ref iPB, out comObj);
                    IPropertyBag iPropertyBag = (IPropertyBag)comObj;

                    object nameObj = null;
                    hr = iPropertyBag.Read("FriendlyName", ref nameObj, null);
                    if (hr != 0)
                        Marshal.ThrowExceptionForHR(hr);

                    string name = (nameObj as string);
                    // A missing or empty name throws, ending enumeration; devices already added
                    // stay in the lists.
                    if ((name == null) || (name.Length < 1))
                        throw new NotImplementedException("FriendlyName");

                    // The list now owns this moniker, while iMonikers[0] still refers to it;
                    // finally therefore checks Contains before releasing.
                    IMonikerList.Add(iMonikers[0]);
                    DeviceList.Add(name);

                    Marshal.ReleaseComObject(comObj);
                    comObj = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Non-null only when an exception came after BindToStorage and before the release
                // in the loop.
                if (comObj != null)
                    Marshal.ReleaseComObject(comObj);
                comObj = null;

                if (iEnumMoniker != null)
                    Marshal.ReleaseComObject(iEnumMoniker);
                iEnumMoniker = null;

                // A moniker whose device was not added is released here.
                if ((iMonikers[0] != null) && !IMonikerList.Contains(iMonikers[0]))
                    Marshal.ReleaseComObject(iMonikers[0]);
            }
        }

        #endregion
    }
}
