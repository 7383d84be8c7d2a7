/*
 * Declares the numeric parameter indexes of a native camera library and a managed wrapper around
 * its exported functions. Drivers holds constants passed as the Index argument to the boolean,
 * integer, string and value getters. CDriverCCDandETH imports each native entry point with the
 * cdecl convention and pairs it with an overridable instance method whose name starts with an
 * underscore, so callers such as GxFilterWheel go through a driver object instead of the static
 * imports. A few of those instance methods return 0 without calling native code, and callers in
 * this program treat a byte result of 0 as failure.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ASCOM.RenlaBex
{
    public class Drivers
    {

        #region GetBooleanParameter values
	    /// <summary>
	    /// Index for GetBooleanParameter; GxFilterWheel's Connected getter polls it and treats a
	    /// returned value of 0 as a lost camera.
	    /// </summary>
	    public const uint gbpConnected 				= 0;
	    public const uint gbpSubFrame				= 1;
	    public const uint gbpReadModes				= 2;
	    public const uint gbpShutter				= 3;
	    public const uint gbpCooler					= 4;
	    public const uint gbpFan					= 5;
	    public const uint gbpFilters				= 6;							// color wheel is present
	    public const uint gbpGuide					= 7;
	    public const uint gbpWindowHeating			= 8;
	    public const uint gbpPreflash				= 9;							// Sensor Exposure Pre-flash
	    /// <summary>
	    /// The numbering has gaps (10 to 12, 14 and 17 to 127 are not declared), so each value has
	    /// to match the native library's index and none can be renumbered.
	    /// </summary>
	    public const uint gbpGain					= 13;							// AD converter gain control

	    public const uint gbpReadBeforeClose		= 15;							// Needs final sensor readout to avid image artifacts
	    public const uint gbpGPS					= 16;							// GPS is presented

	    /// <summary>
	    /// The color sensor flags form their own block starting at 128, apart from the basic
	    /// capability flags.
	    /// </summary>
	    public const uint gbpRGB					= 128;							// color sensor
	    public const uint gbpCMY					= 129;							// color sensor
	    public const uint gbpCMYG					= 130;							// color sensor
	    public const uint gbpDebayerXOdd			= 131;							// color sensor
	    public const uint gbpDebayerYOdd			= 132;							// color sensor
	    public const uint gbpInterlaced				= 256;							// interlaced sensor technology

	    public const uint gbpReadPowerUtilization	= 65536;				// Read Power Utilization Available
        #endregion

        #region GetIntegerParameter values
        /// <summary>
        /// Indexes for GetIntegerParameter, which returns each value through an unsigned 32-bit out
        /// parameter.
        /// </summary>
        public const uint gipCameraId				= 0;							// Camera Id Number
	    public const uint gipChipW					= 1;							// Sensor width in pixels
	    public const uint gipChipD					= 2;							// Sensor depth in pixels
	    public const uint gipPixelW					= 3;							// Sensor physical pixel width in micrometers
	    public const uint gipPixelD					= 4;							// Sensor physical pixel depth in micrometers
	    public const uint gipMaxBinningX			= 5;							// Maximum binning in X axis
	    public const uint gipMaxBinningY			= 6;							// Maximum binning in Y axis
	    public const uint gipReadModes				= 7;							// Supported read mode count
	    /// <summary>
	    /// GxFilterWheel reads this count when connecting and sizes its filter name and offset
	    /// arrays from it.
	    /// </summary>
	    public const uint gipFilters				= 8;							// Supported filters count
	    public const uint gipMinimalExposure		= 9;							// Minimal exposure [ms]
	    public const uint gipMaximalExposure		= 10;							// Maximal exposure [ms]
	    public const uint gipMaximalMoveTime		= 11;
        public const uint gipDefaultReadMode        = 12;                           // Default read mode
	    public const uint gipPreviewReadMode		= 13;							// Preview read mode - lowest bit-depth, fastest preveiw available
	    public const uint gipMaxWindowHeating		= 14;							// Maximum Window Heating
	    public const uint gipMaxFan					= 15;							// Maximum Fan speed
        public const uint gipMaxGain                = 16;                           // Maximum ADC gain index
        public const uint gipMaxPossiblePixelValue  = 17;                           // Maximal possible vlue caused by firmware pixel limiting
        public const uint gipLineTime               = 18;   // A Period required to read one line of sensor

	    /// <summary>
	    /// Each version part has its own index, so a full version number takes three calls.
	    /// </summary>
	    public const uint gipFirmwareMajor			= 128;							// major part of firmware version number
	    public const uint gipFirmwareMinor			= 129;							// minor part of firmware version number
	    public const uint gipFirmwareBuild			= 130;							// build part of firmware version number
	    public const uint gipDriverMajor			= 131;							// major part of driver version number
	    public const uint gipDriverMinor			= 132;							// minor part of driver version number
	    public const uint gipDriverBuild			= 133;							// build part of driver version number
        #endregion									
        #region GetStringParameter values
        /// <summary>
        /// Indexes for GetStringParameter, whose text is written into the caller's StringBuilder.
        /// </summary>
        public const uint gspCameraDescription		= 0;							// camera name string length 64
	    public const uint gspManufacturer			= 1;							// manufacturer description string length 64
	    public const uint gspCameraSerial			= 2;							// camera serial number string length 32
	    public const uint gspChipDescription		= 3;							// sensor name string length 64
        #endregion									
        #region GetValue values
        /// <summary>
        /// Indexes for GetValue, which returns every one of these readings as a float through its
        /// out parameter.
        /// </summary>
        public const uint gvChipTemperature					= 0;
        public const uint gvHotTemperature                  = 1;
        public const uint gvCameraTemperature               = 2;
        public const uint gvEnvironmentTemperature           = 3;
        public const uint gvSupplyVoltage                   = 10;
        public const uint gvPowerUtilization                = 11;
        public const uint gvADCGain                         = 20;
        #endregion
	}

	/// <summary>
	/// Every native import here is static, so an instance mainly carries the overridable methods
	/// and a lock object of its own.
	/// </summary>
	public class CDriverCCDandETH
	{
		#region Communication

        /// <summary>
        /// Declared cdecl so native code can call back through it; a delegate passed to Enumerate
        /// must stay referenced while native code may call it, because the garbage collector does
        /// not track the native copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void EnumCallBack(UInt32 Id);

	    const string CameraDriverDllName = "gXusb.dll";

        // The lock that all users of one camera share (CameraHandler keeps one driver per camera)
        public object CameraDriverLock = new object();

		/// <summary>
		/// Every import names its entry point explicitly and uses the cdecl calling convention.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="RegisterNotifyHWND")]
		public static extern void RegisterNotifyHWND(UInt64 Handle, IntPtr HWND);
		/// <summary>
		/// Takes a 32-bit id of the same type Enumerate's callback reports, and returns a 64-bit
		/// value of the type every other import takes as Handle.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Initialize2")]
		public static extern UInt64 Initialize2(UInt32 Id);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ReadPowerUtilization")]
		public static extern byte ReadPowerUtilization(UInt64 Handle, out float Utilization);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Release")]
		public static extern void Release(UInt64 Handle);

		/// <summary>
		/// Reports each id through the callback instead of returning a list.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Enumerate")]
		public static extern void Enumerate(EnumCallBack e);

		// parameters

		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="GetBooleanParameter")]
		public static extern byte GetBooleanParameter(UInt64 Handle, UInt32 Index, out byte Value);
		/// <summary>
		/// The getters return a byte result and write their value through out parameters;
		/// GxFilterWheel treats a result of 0 as failure.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="GetIntegerParameter")]
		public static extern byte GetIntegerParameter(UInt64 Handle, UInt32 Index, out UInt32 Value);
		/// <summary>
		/// CharSet.Ansi makes the marshaller convert the native single-byte text into the
		/// StringBuilder, whose capacity has to cover the text written.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="GetStringParameter", CharSet=CharSet.Ansi)]
		public static extern byte GetStringParameter(UInt64 Handle, UInt32 Index, int String_HIGH, StringBuilder String);

		// values

		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="GetValue")]
		public static extern byte GetValue(UInt64 Handle, UInt32 Index, out float Value);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="ClearSensor")]
		public static extern void ClearSensor(UInt64 Handle);

		// commands

		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Open")]
		public static extern void Open(UInt64 Handle);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="Close")]
		public static extern void Close(UInt64 Handle);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="BeginExposure")]
		public static extern void BeginExposure(UInt64 Handle, byte UseShutter);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="EndExposure")]
		public static extern void EndExposure(UInt64 Handle, byte UseShutter, byte AbortData);
		/// <summary>
		/// The [In, Out] attribute makes the marshaller carry the native writes back into the
		/// managed UInt16 array; BufferLen is passed separately from the array.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="GetImage")]
		public static extern byte GetImage(UInt64 Handle, Int32 x, Int32 y, Int32 w, Int32 d, UInt32 BufferLen, [In, Out]UInt16[] BufferAdr);
        /// <summary>
        /// Takes the exposure time, shutter flag, region and pixel buffer together in a single
        /// call, and its buffer is marshalled [In, Out] like GetImage's.
        /// </summary>
        [DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetImageExposure")]
		public static extern byte GetImageExposure(UInt64 Handle, double ExpTime, byte UseShutter, Int32 x, Int32 y, Int32 w, Int32 d, UInt32 BufferLen, [In, Out]UInt16[]  BufferAdr);

		/// <summary>
		/// GxFilterWheel calls this through _EnumerateFilters2 with a 256-character buffer and 255
		/// as String_HIGH, and reads the name and focus offset back.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="EnumerateFilters2", CharSet=CharSet.Ansi)]
		public static extern byte EnumerateFilters2(UInt64 Handle, UInt32 Index, int String_HIGH, StringBuilder String, out UInt32 Color, out int Offset);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="EnumerateReadModes", CharSet=CharSet.Ansi)]
		public static extern byte EnumerateReadModes(UInt64 Handle, int Index, int String_HIGH, StringBuilder String);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="SetReadMode")]
		public static extern byte SetReadMode(UInt64 Handle, int Mode);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="SetBinning")]
		public static extern byte SetBinning(UInt64 Handle, UInt32 x, UInt32 y);
		/// <summary>
		/// Index is a zero-based filter position; GxFilterWheel range-checks it against the filter
		/// count before calling.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetFilter")]
		public static extern byte SetFilter(UInt64 Handle, UInt32 Index);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="SetTemperature")]
		public static extern void SetTemperature(UInt64 Handle, float Temperature);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetGain")]
		public static extern void SetGain(UInt64 Handle, UInt32 gain);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetWindowHeating")]
		public static extern byte SetWindowHeating(UInt64 Handle, byte On);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="SetPreflash")]
		public static extern byte SetPreflash(UInt64 Handle, double PreflashTime, UInt32 ClearNum);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="SetFan")]
		public static extern byte SetFan(UInt64 Handle, byte On);
		/// <summary>
		/// Int16 durations limit each axis to 32767 ms, and negative values are also representable
		/// by the type.
		/// </summary>
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="MoveTelescope")]
		public static extern byte MoveTelescope(UInt64 Handle, Int16 RADurationMs, Int16 DecDurationMs);
		[DllImport("gXusb.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint="MoveInProgress")]
		public static extern byte MoveInProgress(UInt64 Handle, out byte Moving);


		/// <summary>
		/// Each underscore method forwards its arguments unchanged to the matching static import;
		/// being virtual, any of them can be replaced in a subclass, which is why callers use these
		/// instead of the imports.
		/// </summary>
		virtual public void _RegisterNotifyHWND(UInt64 Handle, IntPtr HWND) { RegisterNotifyHWND(Handle, HWND); }
		virtual public UInt64 _Initialize2(UInt32 Id) { return Initialize2(Id); }
		virtual public byte _ReadPowerUtilization(UInt64 Handle, out float Utilization) { return ReadPowerUtilization(Handle, out Utilization); }
		virtual public void _Release(UInt64 Handle) { Release(Handle); }
		virtual public byte _GetBooleanParameter(UInt64 Handle, UInt32 Index, out byte Value) { return GetBooleanParameter(Handle, Index, out Value); }
		virtual public byte _GetIntegerParameter(UInt64 Handle, UInt32 Index, out UInt32 Value) { return GetIntegerParameter(Handle, Index, out Value); }
		virtual public byte _GetStringParameter(UInt64 Handle, UInt32 Index, int String_HIGH, StringBuilder String) { return GetStringParameter(Handle, Index, String_HIGH, String); }
		virtual public byte _GetValue(UInt64 Handle, UInt32 Index, out float Value) { return GetValue(Handle, Index, out Value); }
		virtual public void _ClearSensor(UInt64 Handle) { ClearSensor(Handle); }
		virtual public void _Open(UInt64 Handle) { Open(Handle); }
		virtual public void _Close(UInt64 Handle) { Close(Handle); }
		virtual public void _BeginExposure(UInt64 Handle, byte UseShutter) { BeginExposure(Handle, UseShutter); }
		virtual public void _EndExposure(UInt64 Handle, byte UseShutter, byte AbortData) { EndExposure(Handle, UseShutter, AbortData); }
		virtual public byte _GetImage(UInt64 Handle, Int32 x, Int32 y, Int32 w, Int32 d, UInt32 BufferLen, UInt16[] BufferAdr) { return GetImage(Handle, x, y, w, d, BufferLen, BufferAdr); }
        /// <summary>
        /// Returns 0 without any native call, so a caller treating 0 as failure sees this fail
        /// unless a subclass overrides it.
        /// </summary>
        virtual public byte _StartExposure(UInt64 Handle, double ExpTime, byte UseShutter, Int32 x, Int32 y, Int32 w, Int32 d) { return 0; }
        /// <summary>
        /// Returns 0 without any native call and leaves the buffer untouched unless a subclass
        /// overrides it.
        /// </summary>
        virtual public byte _ReadImage(UInt64 Handle, UInt32 BufferLen, UInt16[] BufferAdr) { return 0; }
        virtual public byte _GetImageExposure(UInt64 Handle, double ExpTime, byte UseShutter, Int32 x, Int32 y, Int32 w, Int32 d, UInt32 BufferLen, UInt16[] BufferAdr) { return GetImageExposure(Handle, ExpTime, UseShutter, x, y, w, d, BufferLen, BufferAdr); }
		virtual public byte _EnumerateFilters2(UInt64 Handle, UInt32 Index, int String_HIGH, StringBuilder String, out UInt32 Color, out int Offset) { return EnumerateFilters2(Handle, Index, String_HIGH, String, out Color, out Offset); }
		virtual public byte _EnumerateReadModes(UInt64 Handle, int Index, int String_HIGH, StringBuilder String) { return EnumerateReadModes(Handle, Index, String_HIGH, String); }
		virtual public byte _SetReadMode(UInt64 Handle, int Mode) { return SetReadMode(Handle, Mode); }
		virtual public byte _SetBinning(UInt64 Handle, UInt32 x, UInt32 y) { return SetBinning(Handle, x, y); }
		virtual public byte _SetFilter(UInt64 Handle, UInt32 Index) { return SetFilter(Handle, Index); }
		virtual public void _SetTemperature(UInt64 Handle, float Temperature) { SetTemperature(Handle, Temperature); }
		virtual public void _SetGain(UInt64 Handle, UInt32 gain) { SetGain(Handle, gain); }
		virtual public byte _SetWindowHeating(UInt64 Handle, byte On) { return SetWindowHeating(Handle, On); }
		virtual public byte _SetPreflash(UInt64 Handle, double PreflashTime, UInt32 ClearNum) { return SetPreflash(Handle, PreflashTime, ClearNum); }
		virtual public byte _SetFan(UInt64 Handle, byte On) { return SetFan(Handle, On); }
		virtual public byte _MoveTelescope(UInt64 Handle, Int16 RADurationMs, Int16 DecDurationMs) { return MoveTelescope(Handle, RADurationMs, DecDurationMs); }
		virtual public byte _MoveInProgress(UInt64 Handle, out byte Moving) { return MoveInProgress(Handle, out Moving); }

        /// <summary>
        /// Sets Ready to 0 and returns 0 without calling native code.
        /// </summary>
        virtual public byte _ImageReady(UInt64 Handle, out byte Ready)
        {
            Ready = 0;
            return 0;
        }
        /// <summary>
        /// Every output is set to zero before returning 0, since C# requires all out parameters to
        /// be assigned.
        /// </summary>
        virtual public byte _GetImageTimeStamp(UInt64 Handle, out int Year, out int Month, out int Day, out int Hour, out int Minute, out double Second)
        {
            Year = Month = Day = Hour = Minute = 0;
            Second = 0.0;
            return 0;
        }
        /// <summary>
        /// Returns 0 without a native call and does not use DownloadFlag.
        /// </summary>
        virtual public byte _AbortExposure(UInt64 Handle, byte DownloadFlag)
        {
			return 0;
        }

        #endregion
    }
}
