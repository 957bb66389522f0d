using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using welnodor;
using DentalConfig.UI;


namespace DentalConfig {
	public partial class ConfigBase {
		
		public static readonly bool Is64Bit = (IntPtr.Size == 8); //not Is64BitOS

		public struct OsVersionInfoEx {

			// The OSVersionInfoSize field must be set to Marshal.SizeOf(typeof(OSVERSIONINFOEX))
			public UInt32 OSVersionInfoSize;
			public UInt32 MajorVersion;
			public UInt32 MinorVersion;
			public UInt32 BuildNumber;
			public UInt32 PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string CSDVersion;
			public UInt16 ServicePackMajor;
			public UInt16 ServicePackMinor;
			public UInt16 SuiteMask;
			public byte ProductType;
			public byte Reserved;
			public bool ProductTypeSpecified {
				get {
					return ProductType != 0;
				}
			}

			public bool ReservedSpecified {
				get {
					return Reserved != 0;
				}
			}

			public bool SuiteMaskSpecified {
				get {
					return SuiteMask > 0;
				}
			}

			public bool ServicePackMajorSpecified {
				get {
					return ServicePackMajor > 0;
				}
			}

			public bool CSDVersionSpecified {
				get {
					return !string.IsNullOrEmpty(CSDVersion);
				}
			}

			public bool ServicePackMinorSpecified {
				get {
					return ServicePackMinor > 0;
				}
			}

			/// <summary>
			/// Always false, so the size field is never reported as specified.
			/// </summary>
			public bool OSVersionInfoSizeSpeicified {
				get {
					return false;
				}
			}

		}

		[DllImport("shlwapi.dll")]
		public static extern bool PathIsNetworkPath(string path);

		[DllImport("ntdll.dll", SetLastError = false)]
		internal static extern int RtlGetVersion(ref OsVersionInfoEx info);

		/// <summary>
		/// Once true, this flag stays true; the setter rejects false.
		/// </summary>
		private static bool _HasHardShutdownStarted = false;
		public static bool HasHardShutdownStarted {
			get {
				if (_HasHardShutdownStarted) {
					return true;
				}

				// Each source is checked in its own try, so a failure in one still lets the others
				// be consulted.
				try {
					var app = Application.Current;
					if (app != null && app.Dispatcher != null) {
						if (app.Dispatcher.HasShutdownStarted || app.Dispatcher.HasShutdownFinished) {
							_HasHardShutdownStarted = true;
						}
					}
				} catch {
					// Ignore
				}

				try {
					if (!_HasHardShutdownStarted) {
						if (Environment.HasShutdownStarted) {
							_HasHardShutdownStarted = true;
						}
					}
				} catch {
					// Ignore
				}

				try {
					if (!_HasHardShutdownStarted) {
						var domain = AppDomain.CurrentDomain;
						if (domain != null) {
							if (domain.IsFinalizingForUnload()) {
								_HasHardShutdownStarted = true;
							}
						}
					}
				} catch {
					// Ignore
				}

				return _HasHardShutdownStarted;
			}
			set {
				if (value) {
					_HasHardShutdownStarted = value;
				} else {
					throw new ArgumentException("You cannot set that back to false");
				}
			}
		}

		/// <summary>
		/// Environment.Exit normally does not return. The throw after it exists so the method never
		/// returns to its caller if the exit does not end the process.
		/// </summary>
		public static void HardShutdownAndExit(int exitCode, bool dispatchFinalInvokes = false) {

			// We dispatch here, so any Dispatcher.InvokeAsync(...) calls which are pending are being executed
			// before we setup HasHardShutdownStarted, which will disable further Invokes
			// (otherwise you would skip certain logic being done e.g. unregistering uninstall keys).
			if (dispatchFinalInvokes) {
				try {
					if (Application.Current != null && Application.Current.Dispatcher != null) {
						// Invoking an empty delegate at Input priority makes the dispatcher first
						// run queued items of higher priority.
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, (ThreadStart)delegate
						{ });
					}
				} catch (Exception) {
				}
			}

			try {
				HasHardShutdownStarted = true;
				Environment.ExitCode = exitCode;
			} catch {
				// Ignore
			}

			try {
				if (Application.Current != null) {
					// This sets the exit code. That WILL cause your window NOT to show up again if it was previously visible.
					Environment.ExitCode = exitCode;
					if (Application.Current.MainWindow != null) {
						// Close application for Windows Desktop at main.
						// Shutdown() does cause the resources to loose.
						// The Close() cleans up the environment.

						// Even though a "hard" shutdown is not "hard" enough to prevent you from hanging if you for example
						// are showing a MessageBox, a Progress Window, or suchlike (e.g. Application.Current.Shutdown() also cannot cancel such windows).

						// To really have a hard shutdown ALL messages being shown need to be dispatched
						// elsewhere and you need to change the shutdown mode so everything actually shuts down.
						Application.Current.MainWindow.Close();
					} else {
						// Shutdown the application.
						Application.Current.Shutdown(exitCode);
					}
				}
			} catch {
				// Ignore
				// Main window was not closed.
			}

			// A second empty Input-priority Invoke, after Close or Shutdown, flushes the work
			// those calls queued.
			if (dispatchFinalInvokes) {
				try {
					//This Invoke should be only executed after the close call!
					if (Application.Current != null &&
						Application.Current.Dispatcher != null) {
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, (ThreadStart)delegate
						{ });
					}
				} catch (Exception) {
				}
			}

			Environment.Exit(exitCode);

			//throw an exception to forcefully stop the method by throwing this exception!
			//The relevant call site has to handle/catch this exception
			//In the catch block the relevant code should be called to ensure proper shutdown behaviour
			throw new Exception("Exit");

		}

		private static bool? _Is64BitOperatingSystem;
		public static bool Is64BitOperatingSystem {
			get {
				// A failed query is cached as false and never retried.
				if (_Is64BitOperatingSystem == null) {
					try {
						_Is64BitOperatingSystem = Config64BitQueryClass.IsOS64Bit();
					} catch (Exception) {
						_Is64BitOperatingSystem = false;
					}
				}
				return _Is64BitOperatingSystem.GetValueOrDefault();
			}
		}

		/// <summary>
		/// ExecutionAndPublication runs the file system probe at most once, even when several
		/// threads ask at the same time.
		/// </summary>
		private static readonly Lazy<bool> _areLongPathNamesSupported = new Lazy<bool>(AreLongPathNamesSupportedEvaluateNow, LazyThreadSafetyMode.ExecutionAndPublication);
		public static bool AreLongPathNamesSupported {
			get {
				return _areLongPathNamesSupported.Value;
			}
		}

		/// <summary>
		/// Probe: create a directory nested 15 levels deep under the temp folder, each part 32
		/// characters long (about 500 characters in all), and write a file into it. This exceeds
		/// the classic 260-character limit. The files are left in place, so later runs find the
		/// test file and return true at once. Only path-too-long and IO errors map to false; other
		/// exceptions, such as access denied, propagate out of the Lazy.
		/// </summary>
		private static bool AreLongPathNamesSupportedEvaluateNow() {
			try {
				var evaluationDir = new DentalConfig.Services.FileSystem.FileSystemService().JoinPaths(new string[] { Path.GetTempPath(), "welnodor", "LongPathNameSupportEvaluation" });
				var longDir = new DentalConfig.Services.FileSystem.FileSystemService().JoinPaths(new string[] { evaluationDir }.Concat(Enumerable.Repeat("0123456789_ABCDEFGHIJ_9876543210", 15)).ToArray());
				var testFile = new DentalConfig.Services.FileSystem.FileSystemService().JoinPaths(new string[] { longDir, "LongPathNameSupportEvaluationTestFile.txt" });
				if (File.Exists(testFile)) {
					return true;
				}
				if (longDir != null && !Directory.Exists(longDir)) {
					Directory.CreateDirectory(longDir);
				}
				using (var stream = File.Create(testFile, 1)) {
					stream.WriteByte(0);
				}
				return true;
			} catch (PathTooLongException) {
				return false;
			} catch (IOException) {
				return false;
			}
		}

		partial class Config64BitQueryClass {
			[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
			public static extern IntPtr LoadLibrary(string libraryName);

			[DllImport("kernel32", SetLastError = true)]
			public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

			public static bool IsOS64Bit() {
				// We check if we are running in a 64bit operating system right now -> if our pointer is 64bit we are in a 64bit operation system
				// otherwise check if process was started as 64bit process or 32bit process (running 32bit OS version of Windows will always return 32Bit here)
				//else check if we are in a 32bit process using 32bit process in a 64Bit OS
				if (IntPtr.Size == 8
					|| (IntPtr.Size == 4
						&& Is32BitProcessOn64BitProcessor())) {
					return true;
				}
				return false;
			}

			delegate bool IsWow64ProcessDelegate(IntPtr handle, out bool isWow64Process);

			private static bool Is32BitProcessOn64BitProcessor() {
				IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

				if (fnDelegate == null) {
					return false;
				}
				bool isWow64;
				bool retVal = fnDelegate.Invoke(Process.GetCurrentProcess().Handle, out isWow64);

				if (retVal == false) {
					return false;
				}
				return isWow64;
			}

			/// <summary>
			/// Null where kernel32 has no IsWow64Process (then the process cannot be a WOW64 one).
			/// </summary>
			private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate() {
				return Windows7OrLaterInterface.GetNativeFunction<IsWow64ProcessDelegate>("kernel32", "IsWow64Process");
			}
		}

		public partial class Windows7OrLaterInterface {
			[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
			public static extern IntPtr LoadLibrary(string libraryName);

			[DllImport("kernel32", SetLastError = true)]
			public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

			/// <summary>
			/// Null when the awareness level cannot be read. Values of 2 or more count as
			/// per-monitor aware.
			/// </summary>
			public static bool? IsDPIAwarePerMonitor {
				get {
					var dpiAwareness = GetProcessDPIAwareness();
					if (dpiAwareness == null) {
						return default(bool?);
					}
					return (dpiAwareness >= 2);
				}
			}

			public enum DpiType {
				Effective = 0,
				Angular = 1,
				Raw = 2,
			}

			public static System.Drawing.Point? GetDpi(System.Drawing.Point pointOnScreen, DpiType dpiType = DpiType.Effective) {
				try {
					return GetDpi(MonitorFromPoint(pointOnScreen, 2 /*MONITOR_DEFAULTTONEAREST*/), dpiType);
				} catch (Exception) {
				}

				return default(System.Drawing.Point?);
			}

			public static System.Drawing.Point? GetDpi(Window window, DpiType dpiType = DpiType.Effective) {
				if (window == null) {
					var application = Application.Current;
					if (application != null) {
						window = application.MainWindow;
					}
				}

				var pointOnScreen = new Point(0, 0);
				if (window != null) {
					try {
						pointOnScreen = window.PointToScreen(pointOnScreen);
					} catch (InvalidOperationException) {
						return default(System.Drawing.Point?);
					}
				}
				// PointToScreen can yield NaN; the origin is used then.
				if (double.IsNaN(pointOnScreen.X) || double.IsNaN(pointOnScreen.Y)) {
					pointOnScreen = new Point(0, 0);
				}
				return GetDpi(new System.Drawing.Point((int)pointOnScreen.X, (int)pointOnScreen.Y), dpiType);
			}

			public static System.Drawing.Point? GetDpi(System.Windows.Forms.Screen screen, DpiType dpiType = DpiType.Effective) {
				// The screen's top-left corner is offset by one pixel so the point falls inside
				// that monitor.
				var pointOnScreen = screen != null ? new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1) : new System.Drawing.Point(0, 0);
				return GetDpi(pointOnScreen, dpiType);
			}

			/// <summary>
			/// Returns null when GetDpiForMonitor is unavailable, returns a nonzero result, or
			/// throws.
			/// </summary>
			public static System.Drawing.Point? GetDpi(IntPtr hMonitor, DpiType dpiType = DpiType.Effective) {
				try {
					var getDpiForMonitor = GetDpiForMonitorFunction;
					if (getDpiForMonitor != null) {
						uint dpiX = 0;
						uint dpiY = 0;
						var result = getDpiForMonitor(hMonitor, (int)dpiType, out dpiX, out dpiY);
						if (result.ToInt64() == 0) {
							return new System.Drawing.Point((int)dpiX, (int)dpiY);
						}
					}
				} catch (Exception) {
				}

				return default(System.Drawing.Point?);
			}

			[DllImport("User32.dll")]
			private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

			[DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
			internal static extern IntPtr MonitorFromWindow([In] IntPtr handle, [In] int flags);

			public static void DisableProcessWindowsGhosting() {
				try {
					// Resolved at runtime, so the call is silently skipped where user32 lacks the
					// export.
					IntPtr procAddress = GetProcAddress(LoadLibrary("user32.dll"), "DisableProcessWindowsGhosting");
					if (procAddress.ToInt64() == 0) {
						return;
					}

					var disableProcessWindowsGhosting = (DisableProcessWindowsGhostingDelegateFunc)(Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DisableProcessWindowsGhostingDelegateFunc)));
					if (disableProcessWindowsGhosting != null) {
						disableProcessWindowsGhosting();
					}
				} catch (Exception) {
				}
			}

			[UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Ansi)]
			private delegate void DisableProcessWindowsGhostingDelegateFunc();


			private delegate IntPtr GetProcessDPIAwarenessDelegate([In] IntPtr hProcessOrNullForCurrentProcess, out int PROCESS_DPI_AWARENESSe);

			public delegate IntPtr GetDpiForMonitorDelegate([In] IntPtr hmonitor, [In] int dpiType, out uint dpiX, out uint dpiY);

			private static int? _GetProcessDPIAwarenessCache = null;
			private static IntPtr? _GetDpiForMonitorPtr = null;
			private static GetDpiForMonitorDelegate _GetDpiForMonitorDelegate = null;

			public enum NativeDpiType {
				Effective = 0,
				Angular = 1,
				Raw = 2,
			}

			/// <summary>
			/// The PROCESS_DPI_AWARENESS of this process (0 unaware, 1 system aware, 2 per-monitor
			/// aware), read once through shcore.dll; null where that is missing (before Windows 8.1)
			/// or the call fails.
			/// </summary>
			public static int? GetProcessDPIAwareness() {
				if (_GetProcessDPIAwarenessCache != null) {
					return _GetProcessDPIAwarenessCache;
				}
				try {
					var getProcessDpiAwareness = GetNativeFunction<GetProcessDPIAwarenessDelegate>("shcore.dll", "GetProcessDpiAwareness");
					int awareness;
					if (getProcessDpiAwareness != null && getProcessDpiAwareness(IntPtr.Zero, out awareness).ToInt64() == 0) {
						_GetProcessDPIAwarenessCache = awareness;
					}
				} catch (Exception) {
				}
				return _GetProcessDPIAwarenessCache;
			}

			/// <summary>
			/// shcore.dll's GetDpiForMonitor, looked up once; null where it is missing (before
			/// Windows 8.1).
			/// </summary>
			public static GetDpiForMonitorDelegate GetDpiForMonitorFunction {
				get {
					if (_GetDpiForMonitorPtr == null) {
						try {
							_GetDpiForMonitorDelegate = GetNativeFunction<GetDpiForMonitorDelegate>("shcore.dll", "GetDpiForMonitor");
						} catch (Exception) {
							_GetDpiForMonitorDelegate = null;
						}
						_GetDpiForMonitorPtr = _GetDpiForMonitorDelegate == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(_GetDpiForMonitorDelegate);
					}
					return _GetDpiForMonitorDelegate;
				}
			}

			/// <summary>
			/// The export of a native library as a delegate; null where the library or the export
			/// is missing.
			/// </summary>
			internal static T GetNativeFunction<T>(string library, string function) where T : Delegate {
				IntPtr handle = LoadLibrary(library);
				IntPtr fnPtr = handle == IntPtr.Zero ? IntPtr.Zero : GetProcAddress(handle, function);
				return fnPtr == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer<T>(fnPtr);
			}
		}
		
		public static readonly string NETCompileVersion = "NET6";

		private static readonly DateTime _TimeOfDentalConfigInitializationUtc = DateTime.UtcNow;
		public static DateTime TimeOfDentalConfigInitialization {
			get {
				return _TimeOfDentalConfigInitializationUtc.ToLocalTime();
			}
		}
		public static DateTime TimeOfDentalConfigInitializationUtc {
			get {
				return _TimeOfDentalConfigInitializationUtc;
			}
		}

		public static CultureProvider CultureProvider = new CultureProvider();

		public static ITranslationProvider Translation = new I18nProvider();
		public static IconProvider Icon = new IconProvider();

		static UserManualManager _UserManualManager;

		public static readonly OsVersionInfoEx RtlOSVersion;
		public static readonly bool IsRtlOSVersionValid;

		// We need to register the proper character encoding to be able to write arbitraty strings to ony *.ini file using Lightning.IniFile
		// e.g. to set a paths to directories containing washed chars like 'Ä' or 'Ö'
		static ConfigBase() {
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

			try {
				RtlOSVersion.OSVersionInfoSize = (UInt32)Marshal.SizeOf(typeof(OsVersionInfoEx));
				IsRtlOSVersionValid = RtlGetVersion(ref RtlOSVersion) == 0;
			} catch {
				// Ignore
			}
			ErrorReporting.OnConfigBaseInitializeErrorReporting();

			// These fields may already be assigned by a derived class's static code before this
			// runs, so they are only filled when still null.
			if (_ColorParams == null) {
				_ColorParams = new ColorProvider();
			}

			if (_ApplicationSettingsProviderBase == null) {
				_ApplicationSettingsProviderBase = new ApplicationSettingsProviderBase();
			}
			if (_ApplicationSettingsProviderBase.DebugBindingErrors) {
				new BindingErrorListener(delegate (string s) {
					ErrorReporting.HandleException(new Exception("DebugWpfBindingError: " + s), true);
				});
			}
		}

		public static bool VerifyAccessRightsConfigDir() {
			string configDir = ApplicationSettings.ConfigDir;

			if (!Directory.Exists(configDir)) {
				SolverenMessageBox.Show(String.Format("Config directory does not exists. It must be located in application directory {0} and named 'config'.", configDir));
				return false;
			}

			if (!CheckDirectoryReadPermission(configDir)) {
				SolverenMessageBox.Show(String.Format("You do not have read access to config directory {0}. Please contact system administrator to obtain read access to config directory.", configDir));
				return false;
			}

			return true;
		}

		public static bool CheckReadPermission(string fileName) {
			const bool bVerbose = true;
			return CheckReadPermission(fileName, bVerbose);
		}

		public static bool CheckReadPermission(string fileName, bool verbose) {
			if (!File.Exists(fileName)) {
				if (verbose) {
					SolverenMessageBox.Show(String.Format("Cannot check read permissions for file {0}. Specified file does not exists.", fileName));
				}
				return false;
			}

			return AccessCheck(fileName, FileSystemRights.Read, verbose);
		}

		public static bool CheckWritePermissions(string fileName) {
			const bool bVerbose = true;
			return CheckWritePermissions(fileName, bVerbose);
		}

		/// <summary>
		/// For a file that does not exist, walk up to the nearest existing ancestor folder and
		/// check write access there. This answers whether the file could be created.
		/// </summary>
		public static bool CheckWritePermissions(string fileName, bool verbose) {
			if (!File.Exists(fileName)) {
				// We reduce the "path" by one level until we hit a folder that exists and then check the folder.
				while (fileName != null && fileName != "") {
					fileName = Path.GetDirectoryName(fileName);
					if (Directory.Exists(fileName)) {
						break;
					}
				}

				if (fileName == null || fileName == "") {
					if (verbose) {
						SolverenMessageBox.Show(String.Format("Cannot check write permissions for file {0}. Specified file path does not exists.", fileName));
					}
					return false;
				}

				var result = CheckDirectoryWritePermissions(fileName, verbose);
				if (!result & verbose) {
					SolverenMessageBox.Show(String.Format("Cannot check write permissions for file {0}. Specified file path does not exists.", fileName));
				}

				return result;
			}

			return AccessCheck(fileName, FileSystemRights.Write, verbose);
		}

		/// <summary>
		/// A missing file counts as writable here, unlike CheckWritePermissions, which checks the
		/// parent folder.
		/// </summary>
		public static bool CheckExistingFileWritePermissions(string fileName, bool verbose) {
			if (!File.Exists(fileName)) {
				return true;
			}

			return AccessCheck(fileName, FileSystemRights.Write, verbose);
		}

		/// <summary>
		/// Network paths are not checked and always report access. Any exception in the check also
		/// reports access, so a failed check never blocks the caller.
		/// </summary>
		private static bool AccessCheck(String pathName, FileSystemRights accessMask, bool verbose) {
			try {
				if (PathIsNetworkPath(pathName)) {
					return true;
				}

				var result = DentalConfig.Utils.NTSecurity.AccessCheck(pathName, accessMask, false);

				if (verbose && !result) {
					// Format slot {1} is left unused, which is why null is passed; the mask is
					// shown in hex as slot {2}.
					SolverenMessageBox.Show(string.Format("You do not have the desired access (0x{2:X8}) to {0}. Please contact a system administrator and check file/folder permissions.", pathName, null, accessMask));
				}

				return result;
			} catch (Exception) {
				return true;
			}
		}

		public static bool CheckDirectoryReadPermission(string dirName) {
			const bool bVerbose = true;
			return CheckDirectoryReadPermission(dirName, bVerbose);
		}

		public static bool CheckDirectoryReadPermission(string dirName, bool verbose) {
			if (!Directory.Exists(dirName)) {
				if (verbose) {
					SolverenMessageBox.Show(String.Format("Cannot check read permissions for directory {0}. Specified directory does not exists.", dirName));
				}
				return false;
			}

			return AccessCheck(dirName, FileSystemRights.Read, verbose);
		}

		public static bool CheckDirectoryWritePermissions(string dirName) {
			const bool bVerbose = true;
			return CheckDirectoryWritePermissions(dirName, bVerbose);
		}

		public static bool CheckDirectoryWritePermissions(string dirName, bool verbose) {
			if (!Directory.Exists(dirName)) {
				// We reduce the "path" by one level until we hit a folder that exists and then check the folder.
				while (dirName != null && dirName != "") {
					dirName = Path.GetDirectoryName(dirName);
					if (Directory.Exists(dirName)) {
						break;
					}
				}

				if (dirName == null || dirName == "") {
					if (verbose) {
						SolverenMessageBox.Show(String.Format("Cannot check write permissions for directory {0}. Specified path does not exists.", dirName));
					}
					return false;
				}

				var result = CheckDirectoryWritePermissions(dirName, verbose);
				if (!result & verbose) {
					SolverenMessageBox.Show(String.Format("You do not have write access to directory {0}. Please contact system administrator and check directory permissions.", dirName));
				}
				return result;
			}

			return AccessCheck(dirName, FileSystemRights.Write, verbose);
		}

		static readonly bool debug_XmlSerializer = Environment.CommandLine.Contains("/debug_XmlSerializer");

		#region support for new XML generated serializer libraries
		static readonly Dictionary<string, XmlSerializer> _XmlSerializerMap = new();
		static readonly Dictionary<string, Assembly> _XmlSerializerMap_libs = new();
		static readonly Dictionary<string, XmlSerializer> _XmlSerializerMapFinishedGenerated = new();

		public static XmlSerializer GetXmlSerializer(Type typeOfSerializationObject) {
			return GetXmlSerializer(typeOfSerializationObject, null);
		}

		/// <summary>
		/// Cache key is the type's full name, prefixed with "xmlRoot#" when a root alias is given,
		/// so one type can hold one serializer per root name; e.g. root "Case" and type "A.B" give
		/// "Case#A.B". defaultNameSpace is not part of the key, so the first namespace requested
		/// for a key wins for all later callers.
		/// </summary>
		public static XmlSerializer GetXmlSerializer(Type typeOfSerializationObject, string defaultNameSpace, string xmlRoot = null) {
			if (typeOfSerializationObject == null) {
				return null;
			}

			XmlSerializer retVal = null;

			var key = typeOfSerializationObject.FullName;
			if (!string.IsNullOrEmpty(xmlRoot)) {
				key = string.Format("{0}#{1}", xmlRoot, key);
			}

			// Optimization to only lock when needed
			lock (_XmlSerializerMapFinishedGenerated) {
				if (_XmlSerializerMapFinishedGenerated.ContainsKey(key)) {
					return _XmlSerializerMapFinishedGenerated[key];
				}
			}

			// The whole lookup and build runs under this lock, so two threads never build the same
			// serializer twice. It also means a slow build blocks all other serializer requests
			// until it ends.
			lock (_XmlSerializerMap) {
				if (_XmlSerializerMap.ContainsKey(key)) {
					return _XmlSerializerMap[key];
				}

				// The attribute check runs only when the build day is zero or the
				// /debug_XmlSerializer switch is on. Types whose names start with "DentalDB" or
				// "DentalScanner" are skipped unless the switch is on. A type with none of the
				// four attributes only gets a message box; the serializer is still built
				// afterwards.
				if (BuildInfo.BuildNumberDay == 0 || debug_XmlSerializer) {
					// Now we already know a key is missing, let's make sure:
					// Check if the attributes is missing but we have the serializers inside the DLL
					if (!typeOfSerializationObject.FullName.StartsWith("DentalDB") || debug_XmlSerializer) {
						if (!typeOfSerializationObject.FullName.StartsWith("DentalScanner") || debug_XmlSerializer) {
							if ((typeOfSerializationObject.GetCustomAttributes(typeof(XmlTypeAttribute), true).Count() == 0)
							   && (typeOfSerializationObject.GetCustomAttributes(typeof(XmlRootAttribute), true).Count() == 0)
							   && (typeOfSerializationObject.GetCustomAttributes(typeof(GenerateXmlSerializerIncludeAttribute), true).Count() == 0)
							   && (typeOfSerializationObject.GetCustomAttributes(typeof(GenerateXmlSerializerIgnoreAttribute), true).Count() == 0)) {
								SolverenMessageBox.Show("Please define attribute welnodor.GenerateXmlSerializerInclude (preferred) or (welnodor.GenerateXmlSerializerIgnore deprecated) on the classes that you want to use with XML Serialization of type:" + typeOfSerializationObject.FullName);
							}
						}
					}
				}

				var time = DateTime.Now;
				var appdir = ApplicationSettings.AppDir;
				var xmlsAssembly = typeOfSerializationObject.Assembly;

				string libraryPath = xmlsAssembly.Location;

				// With an xmlRoot alias, the prebuilt serializers are looked up in a sibling
				// "<assembly>.XmlRoots" library instead of the type's own assembly.
				if (xmlRoot != null) {
					Trace.WriteLine("Processing alias " + xmlRoot);
					var assemblyName = xmlsAssembly.GetName();
					libraryPath = Path.ChangeExtension(xmlsAssembly.Location, ".XmlRoots.dll");
				}

				// Prebuilt serializer libraries are only tried for assemblies in the same folder
				// as the settings provider's assembly. Types loaded from anywhere else always get
				// a serializer generated at runtime.
				if (Path.GetDirectoryName(libraryPath) == Path.GetDirectoryName(ApplicationSettings.GetType().Assembly.Location)) {
					// now Check Serializer DLL:
					var transferkey = typeOfSerializationObject.Name;

					if (!string.IsNullOrEmpty(xmlRoot)) {
						transferkey = string.Format("{0}_{1}", xmlRoot, transferkey);
					}

					libraryPath = Path.ChangeExtension(libraryPath, ".XmlSerializers.dll");
					//New Example output:
					//d:\GIT\2.7\Bin\Debug\DentalConfig.XmlSerializers.dll
					//This is done at compile time using the flag:
					//GenerateSerializationAssemblies=On

					Assembly serializerAssembly = null;
					// A failed or missing library is cached as null as well, so each library path
					// is probed and loaded at most once per process.
					if (!_XmlSerializerMap_libs.TryGetValue(libraryPath, out serializerAssembly)) {
						Trace.WriteLine("Looking for assembly " + libraryPath);
						if (File.Exists(libraryPath)) {
							try {
								//Keeping the serializer Assembly inmemory
								//will speed up the loading of all XML things
								Trace.WriteLine("Assembly found, loading assembly " + libraryPath);
								serializerAssembly = Assembly.LoadFrom(libraryPath);
								Trace.WriteLine("Loaded XMLSerializer Assembly " + libraryPath + " due to type:" + transferkey + ". Load time=" + (DateTime.Now - time).TotalMilliseconds + "ms");
							} catch (Exception) {
								//Standart XML-Parsing error:
								Trace.WriteLine("Invalid DLL-Serializer file:" + libraryPath + " for type:" + transferkey);
							}
						}
						_XmlSerializerMap_libs[libraryPath] = serializerAssembly;
					}

					if (serializerAssembly != null) {
						var classname = "Microsoft.Xml.Serialization.GeneratedAssembly." + transferkey + "Serializer";
						Trace.WriteLine("Looking for type " + classname);
						try {
							var serializerType = serializerAssembly.GetType(classname);
							if (serializerType != null) {
								retVal = Activator.CreateInstance(serializerType) as XmlSerializer;
								Trace.WriteLine("Using XMLSerializer: " + classname + " from " + libraryPath + ". Load time=" + (DateTime.Now - time).TotalMilliseconds + "ms");
							}
						} catch (Exception) {
							//Standart XML-Parsing error:
							Trace.WriteLine("Invalid DLL-Serializer file:" + libraryPath + " for type CreateInstance failed:" + transferkey);
						}
					}
				}

				// Fallback: generate a serializer at runtime. This is slow, which is why the
				// generation time is traced.
				if (retVal == null) {
					if (!string.IsNullOrEmpty(xmlRoot)) {
						retVal = new XmlSerializer(typeOfSerializationObject, null, null, new XmlRootAttribute(xmlRoot), defaultNameSpace);
					} else {
						retVal = new XmlSerializer(typeOfSerializationObject, defaultNameSpace);
					}
					Trace.WriteLine("Missing XMLSerializer: " + typeOfSerializationObject.ToString() + ". Generation time=" + (DateTime.Now - time).TotalMilliseconds + "ms");

					if (debug_XmlSerializer) {
						SolverenMessageBox.Show("Missing XMLSerializer: " + typeOfSerializationObject.ToString() + ". Generation time=" + (DateTime.Now - time).TotalMilliseconds + "ms");
					}
				}

				_XmlSerializerMap[key] = retVal;
			}

			// Publish to the lock-light map. ContainsKey keeps the first instance if another
			// thread already added one for this key.
			if (retVal != null) {
				// Optimization to only lock when needed
				lock (_XmlSerializerMapFinishedGenerated) {
					if (!_XmlSerializerMapFinishedGenerated.ContainsKey(key)) {
						_XmlSerializerMapFinishedGenerated[key] = retVal;
					}
				}
			}

			return retVal;
		}
		#endregion

		public static IconProvider IconProviderForBinding {
			get {
				return Icon;
			}
		}

		// see ColorProvider.Provider property for details
		protected static ColorProvider _ColorParams = null;
		/// <summary>
		/// <para>Returns the ColorProvider instance that is used as fallback
		/// in the compile unit that has not provided any implementing at application startup.</para>
		/// </summary>
		public static ColorProvider ColorParams {
			get {
				if (_ColorParams == null) {
					_ColorParams = new ColorProvider();
				}
				return _ColorParams;
			}
			set {
				_ColorParams = value;
			}
		}

		// see ApplicationSettingsProvider.Provider property for details
		protected static ApplicationSettingsProviderBase _ApplicationSettingsProviderBase = null;
		/// <summary>
		/// <para>Returns the ApplicationSettingsProvider instance that is used as fallback
		/// in the compile unit that has not provided any implementing at application startup.</para>
		/// </summary>
		public static ApplicationSettingsProviderBase ApplicationSettings {
			get {
				if (_ApplicationSettingsProviderBase == null) {
					_ApplicationSettingsProviderBase = new ApplicationSettingsProviderBase();
				}
				return _ApplicationSettingsProviderBase;
			}
			set {
				_ApplicationSettingsProviderBase = value;
			}
		}

		public static UserManualManager UserManualManager {
			get {
				if (_UserManualManager == null && (ApplicationSettings.UseOfflineManual || ApplicationSettings.UseOfflineManualInMainWindowHelp)) {
					_UserManualManager = new UserManualManager(ApplicationSettings.AppDir, ApplicationSettings.UserManualName);
				}
				return _UserManualManager;
			}
		}

		/// <summary>
		/// On success the ref path becomes relative to the directory and true is returned; on any
		/// failure it is left unchanged and false is returned. Matching is case-insensitive and
		/// uses IndexOf, so the directory may match anywhere in the full path, not only at its
		/// start. A trailing or leading backslash on the directory is ignored.
		/// </summary>
		public static bool MakePathRelativeTo(ref string pathToMakeRelativeTo, string makeRelativeToThisDirectory, int nAllowUpwardLevelWithDoubleDotSlash = 0) {
			string dir = makeRelativeToThisDirectory;
			string tmp = pathToMakeRelativeTo;

			if (tmp == null) {
				return false;
			}

			if (tmp.Trim() == "" || dir == null || dir.Trim() == "") {
				return false;
			}
			try {
				var tmpAbs = Path.GetFullPath(tmp);
				tmpAbs.ToLowerInvariant();
				var dirAbs = Path.GetFullPath(dir).ToLowerInvariant();
				//let it be with or without trailing backslash
				dirAbs = dirAbs.Trim('\\');
				var idx = tmpAbs.ToLowerInvariant().IndexOf(dirAbs);
				if (idx >= 0) {
					tmp = (tmpAbs.Substring(idx + dirAbs.Length));
					while (tmp.StartsWith("\\")) {
						tmp = tmp.Substring(1);
					}
					pathToMakeRelativeTo = tmp;
					return true;
				} else if (nAllowUpwardLevelWithDoubleDotSlash > 0) {
					if (pathToMakeRelativeTo.Length > 0 && makeRelativeToThisDirectory.Length > 0) {
						var directoryNameOfMakeRelativeToThisDirectory = Path.GetDirectoryName(makeRelativeToThisDirectory);
						if (!string.IsNullOrWhiteSpace(directoryNameOfMakeRelativeToThisDirectory)) {
							var newPathToMakeRelativeTo = pathToMakeRelativeTo;
							var functionReturnValue = MakePathRelativeTo(ref newPathToMakeRelativeTo, directoryNameOfMakeRelativeToThisDirectory, nAllowUpwardLevelWithDoubleDotSlash - 1);
							if (functionReturnValue) {
								pathToMakeRelativeTo = "..\\" + newPathToMakeRelativeTo;
								return true;
							}
						}

					}
				}
				return false;
			} catch (Exception) {
				//Something happened like we detected IO errors, make it optional, 
				//the false reporting doesn't mean that the operation would fail, 
				//we just didn`t succeed to uniform the path!
				return false;
			}
		}

		public static string MakePathRelativeToOrReturnOriginal(string pathToMakeRelativeTo, string makeRelativeToThisDirectory, int nAllowUpwardLevelWithDoubleDotSlash) {
			string pathToMakeRelativeToInOut = pathToMakeRelativeTo;
			if (MakePathRelativeTo(ref pathToMakeRelativeToInOut, makeRelativeToThisDirectory, nAllowUpwardLevelWithDoubleDotSlash)) {
				return pathToMakeRelativeToInOut;
			}
			return pathToMakeRelativeTo;
		}

		public static string MakePathRelativeToOrReturnOriginal(string pathToMakeRelativeTo, string makeRelativeToThisDirectory) {
			return MakePathRelativeToOrReturnOriginal(pathToMakeRelativeTo, makeRelativeToThisDirectory, 0);
		}
	}
}
