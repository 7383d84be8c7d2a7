/*
 * Exposes a camera's built-in filter wheel as an ASCOM IFilterWheelV2 COM driver. The constructor
 * reads a stored camera id from the ASCOM profile. Setting Connected to true goes through
 * SetCameraConnect and ConnectToCamera, which obtain a native handle and a CDriverCCDandETH from
 * CameraHandler, then call OnCameraConnected to read the filter count, names and focus offsets.
 * Position checks the index against that count and sends it to CameraHandler, then to the native
 * driver under the camera's lock. The Connected getter polls the camera and drops the connection
 * when it stops answering, and DoSetupDialog edits and saves the camera id.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;
using System.Text;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using System.Runtime.InteropServices;

namespace ASCOM.RenlaBex
{
    /// <summary>
    /// ASCOM FilterWheel Driver for GxFilterWheel.
    /// </summary>
    [Guid("6EFAA869-6C4C-49f4-A12F-64A138F6D2CB")]
    [ProgId("ASCOM.RenlaBex.GxFilterWheel64")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ServedClassName("RenlaBex GxFilterWheel64")]
    public class GxFilterWheel : IFilterWheelV2
    {
        /// <summary>
        /// Filled by OnCameraConnected with one entry per filter, and null until a camera reporting
        /// filters has connected; while null, FocusOffsets and Names return placeholder arrays.
        /// </summary>
        int[] FilterOffsets = null;
        string[] FilterNames = null;

        /// <summary>
        /// Serves both as the id registered in the ASCOM profile and as the key under which the
        /// camera id value is read and written.
        /// </summary>
        private static string s_csWheelDriverID = "ASCOM.RenlaBex.GxFilterWheel64";
        private static string s_csWheelDriverDescription = "Example Optics USB Filter Wheel 1 (64 bit)";

        //
        // Constructor - Must be public for COM registration!
        //
        public GxFilterWheel()
        {
            const string csCameraId = "camera id";
            using (Profile profile = new Profile() { DeviceType = "FilterWheel" })
            {
                // A missing or unparsable stored value leaves CameraId at 0, which ConnectToCamera
                // treats as a request to use the first camera CameraHandler reports.
                try { CameraId = uint.Parse(profile.GetValue(s_csWheelDriverID, csCameraId, "")); }
                catch { CameraId = 0; }
            }
        }

        public void SaveSettings()
        {
            const string csCameraId = "camera id";
            using (Profile profile = new Profile() { DeviceType = "FilterWheel" })
            {
                // Writes the id as decimal text, the form the constructor parses back; an id of 0
                // is written as well.
                profile.WriteValue(s_csWheelDriverID, csCameraId, CameraId.ToString());
            }
        }
        /// <summary>
        /// Adds or removes this driver's entry in the ASCOM profile for the FilterWheel device
        /// type, using the fixed id and description above.
        /// </summary>
        public static void RegUnregASCOM(bool bRegister)
        {
            using (Profile P = new Profile() { DeviceType = "FilterWheel" })
            {
                if (bRegister)
                    P.Register(s_csWheelDriverID, s_csWheelDriverDescription);
                else
                    P.Unregister(s_csWheelDriverID);
            }
        }
        /// <summary>
        /// 0 means no camera chosen yet; ConnectToCamera then replaces it with the first camera
        /// found, and that id is kept for later reconnects and SaveSettings.
        /// </summary>
        uint CameraId = 0;

        bool CameraConnected = false;
        public bool Connected
        {
            get
            {
                // Only an already connected driver is polled; a failed call (result 0) or a
                // connected flag of 0 both disconnect and leave the reason in LastErrorString.
                if (CameraConnected)
                {
                    byte StillConnected;
                    if ((Driver._GetBooleanParameter(CameraHandle, Drivers.gbpConnected, out StillConnected) == 0) || (StillConnected == 0))
                    {
                        SetCameraConnect(false);
                        LastErrorString = "Connection to camera failed.";
                    }
                }

                return CameraConnected;
            }
            set
            {
                SetCameraConnect(value);
            }
        }
        public void SetCameraConnect(bool value)
        {
            // Only a change of state does work: asking to connect while connected, or to
            // disconnect while disconnected, does nothing.
            if ((!CameraConnected) & (value))
            {
                if (!ConnectToCamera())
                {
                    LastErrorString = "Camera not ready.";
                    // ConnectToCamera has already set CameraConnected to false at this point, so a
                    // failed connect leaves the driver fully disconnected.
                    throw new DriverException("Camera not ready.");
                }
            }
            else if (CameraConnected && !value)
            {
                // ulong.MaxValue marks "no handle"; restoring it lets the next ConnectToCamera
                // start without a stale handle.
                if (CameraHandle != ulong.MaxValue)
                {
                    CameraHandler.DisconnectCamera(CameraId, false, true);
                    CameraHandle = ulong.MaxValue;
                }
                CameraConnected = false;
                OnCameraDisconnected();
            }

        }

        short FilterPosition = 0;
        uint FilterCount = 0;

        /// <summary>
        /// Replaced with the camera driver entry's lock in OnCameraConnected, so Position's native
        /// call is serialized with other code locking that entry, and replaced again with a fresh
        /// object on disconnect.
        /// </summary>
        public object CameraDriverLock = new object(); 

        /// <summary>
        /// ulong.MaxValue is the "not connected" value; ConnectToCamera derives CameraConnected
        /// from whether this differs from it.
        /// </summary>
        ulong CameraHandle = ulong.MaxValue;
        CDriverCCDandETH Driver = null;
        string LastErrorString = "";

        private bool ConnectToCamera()
        {
            // Disconnect from Camera
            if (CameraHandle != ulong.MaxValue)
            {
                // Any previous handle is released first, so a reconnect does not keep an earlier
                // connection to the camera open.
                CameraHandler.DisconnectCamera(CameraId, false, true);
                CameraHandle = ulong.MaxValue;
            }

            if (CameraId == 0)
            {			// Find the first camera
                CameraId = CameraHandler.GetFirstCamera(false, true);
            }

            // Handle and driver are only taken when the connect call succeeds; otherwise
            // CameraHandle stays at ulong.MaxValue, no filters are read and the method returns
            // false.
            if(CameraHandler.ConnectCamera(CameraId, false, true))
            {
                CameraHandle = CameraHandler.GetCameraHandle(CameraId);
                Driver = CameraHandler.GetCameraDriver(CameraId);
            }

		    if(CameraHandle != ulong.MaxValue)
		    {
			    OnCameraConnected();
		    }
		
            CameraConnected = ! (CameraHandle == ulong.MaxValue);
		    return (CameraConnected);
        }

        private void OnCameraConnected()
        {
            int focusOffset;
            System.Text.StringBuilder sbFilterName = new System.Text.StringBuilder(256);
            uint color;
            int result;

            // The entry's lock becomes this driver's lock, so Position locks the same object as
            // the camera's driver entry.
            CDriverCCDandETH DriverDataEntry = CameraHandler.FindId(CameraId, out result);
            CameraDriverLock = DriverDataEntry.CameraDriverLock;

            uint cnt = 0;
            FilterCount = 0;
            // A failed query (result 0) leaves FilterCount at 0, so no arrays are built and
            // Position refuses every value.
            if (Driver._GetIntegerParameter(CameraHandle, Drivers.gipFilters, out cnt) != 0)
            {
                FilterCount = cnt;
            }

            if (FilterCount != 0)
            {
                // Sized to the count, so any position Position accepts (0 to FilterCount - 1)
                // indexes these arrays within range.
                FilterOffsets = new int[FilterCount];
                FilterNames = new string[FilterCount];
                for (uint i = 0; i < FilterCount; ++i)
                {
                    // Asks for at most 255 characters into a 256-character buffer and discards the
                    // color; a filter that fails to enumerate keeps a null name and a 0 offset.
                    result = Driver._EnumerateFilters2(CameraHandle, i, 255, sbFilterName, out color, out focusOffset);
                    if (result != 0)
                    {
                        FilterNames[i] = sbFilterName.ToString();
                        FilterOffsets[i] = focusOffset;
                    }
                }
            }
        }

        private void OnCameraDisconnected()
        {
            // A fresh object, so this driver's later locks no longer share the camera entry's
            // lock.
            CameraDriverLock = new object();
        }

        public short Position
        {
            get
            {
                // Returns the last position set through this driver, not one read back from the
                // wheel; it starts at 0.
                return (FilterPosition);
            }
            set
            {
                // Checked before the range test, so while disconnected even an in-range value
                // throws.
                if (!CameraConnected) throw new Exception("Camera not connect.");
                // Out-of-range values throw and leave the position unchanged. For example, with 5
                // filters a value of 5 or more is refused.
                if ((value < 0) || (value >= FilterCount)) throw new InvalidValueException("Position", value.ToString(), "0 to " + ((int)FilterCount - 1));
                FilterPosition = value;
                // FilterPosition is updated and passed to CameraHandler before the native
                // _SetFilter call below.
                CameraHandler.SetFilterWheel(CameraId, FilterPosition);

                if(CameraConnected)
                {
                    lock(CameraDriverLock)
                    {
                        Driver._SetFilter(CameraHandle, (uint)FilterPosition);
                    }
                }
            }

        }


        public int[] FocusOffsets
        {
            get
            {
                // Before any filters have been read, a one-element array holding 0 is returned
                // instead of null.
                if (FilterOffsets == null)
                {
                    return new int[] { 0 };
                }
                else
                {
                    return FilterOffsets;
                }
            }
        }

        public string[] Names
        {
            get
            {
                if (FilterNames == null)
                {
                    // Before any filters have been read, a one-element array with a placeholder
                    // name is returned instead of null.
                    return new string[] { "<no filters>" };
                }
                else
                {
                    return FilterNames;
                }
            }
        }

        //
        // PUBLIC COM INTERFACE IFilterWheelV2 IMPLEMENTATION
        //

        #region Common properties and methods.
        /// <summary>
        /// Displays the Setup Dialog form and saves the settings.
        /// </summary>
        public void SetupDialog()
        {
            DoSetupDialog();
        }
        public void DoSetupDialog()
        {
            WheelSetupDialogForm F = new WheelSetupDialogForm();
            //set current values
            F.Text = s_csWheelDriverDescription + " Setup";
            // An id of 0 means no camera chosen and is shown as an empty box.
            if (CameraId != 0)
                F.textBoxCameraID.Text = CameraId.ToString();
            else
                F.textBoxCameraID.Text = "";
            
            //open dialog
            F.ShowDialog();

            //get new values
            uint CameraIdBack = CameraId;
            // Empty text or text that is not a valid unsigned number keeps the previous id; for
            // example "-1" or "abc" leaves it unchanged.
            try
            {
                if (F.CameraIdText != "")
                    CameraId = uint.Parse(F.CameraIdText);
                else
                    CameraId = CameraIdBack;
            }
            catch
            {
                CameraId = CameraIdBack;
            }
            F.Dispose();
            // Runs after every dialog whatever closed it, so the current id is written to the
            // profile each time.
            SaveSettings();
        }

        public string Action(string actionName, string actionParameters)
        {
            throw new MethodNotImplementedException("Action");
        }

        public void CommandBlind(string command, bool raw)
        {
            throw new MethodNotImplementedException("CommandBlind");
        }

        public bool CommandBool(string command, bool raw)
        {
            throw new MethodNotImplementedException("CommandBool");
        }

        public string CommandString(string command, bool raw)
        {
            throw new MethodNotImplementedException("CommandString");
        }

        public void Dispose()
        {
            // Disconnecting a driver that is not connected does nothing, so repeated Dispose calls
            // have no further effect.
            SetCameraConnect(false);
        }
        #endregion

        #region IFilterWheel interface members

        public string Description
        {
            get
            {
                return s_csWheelDriverDescription;
            }
        }

        public string DriverInfo
        {
            get
            {
                return s_csWheelDriverDescription + "\n"
                    +"Copyright © Example Optics®\n"
                    +"http://www.camera-vendor.example\n"
                    +"info@camera-vendor.example";
            }
        }

        public string DriverVersion
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
            }
        }

        public short InterfaceVersion
        {
            get
            {
                // Reports version 2 of the ASCOM filter wheel interface, matching the
                // IFilterWheelV2 this class implements.
                return 2;
            }
        }

        public string Name
        {
            get
            {
                return s_csWheelDriverDescription + " driver";
            }
        }

        public ArrayList SupportedActions
        {
            get
            {
                // A new empty list on each call, consistent with Action throwing for every name.
                return new ArrayList();
            }
        }
        #endregion

    }
}
