/*
 * Binds the functions of BGAPI.DLL and wraps some of them in static methods that return MBTError.
 * All entry points but two take a pointer to an error structure that the DLL fills. SetParameters
 * and SetPeriphMode keep that structure and their input structure as locals on their own stack,
 * pass their addresses, and hand the returned code to ToMBTError, where zero means success. Two
 * static fields hold state for the whole process: acqStarted, which IsAcqStarted reports, and
 * periphMode, the last mode the DLL accepted, which the Mode property reads and compares before it
 * calls SetPeriphMode.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace MBTAPI {
	public partial class MobiEmgBT {
        public MobiEmgBT()
        {
        }

        /// <summary>
        /// Every import uses stdcall and ExactSpelling, so the runtime looks up the entry point by
        /// exactly this name, with no A or W suffix. SetLastError lets Marshal.GetLastWin32Error be
        /// read right after a call. Pointer arguments must point to memory that cannot move during
        /// the call, such as the locals of an unsafe method.
        /// </summary>
        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode,SetLastError=true,ExactSpelling=true)]
        public static extern unsafe UInt16 FBT_FileLocalAcqStop(_TBTError* pError);

        [DllImport("BGAPI.DLL", CallingConvention =CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_FileLocalAcqRead(_TBTError* pError, _TBTAcqData* pData);

        [DllImport("BGAPI.DLL", CallingConvention =CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_FileLocalAcqStart(_TBTError* pError, _TBTFileAcqParam* pParam);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_FileBluetoothAcqStop(_TBTError* pError);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_FileBluetoothAcqRead(_TBTError* pError, _TBTAcqData* pData);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_FileBluetoothAcqStart(_TBTError* pError, _TBTFileAcqParam* pParam);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_AcquisitionStop(_TBTError* pError);

		[DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
		public static extern unsafe UInt16 FBT_AcquisitionRead(_TBTError* pError, _TBTAcqData* pData);

		[DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
		public static extern unsafe UInt16 FBT_AcquisitionStart(_TBTError* pError, _TBTAcqParam* acqParam,
																			 _TBTAcqFile* acqFile);

		[DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_PeriphSendTopDepart(_TBTError* pError, _TBTPeriphTopDepartParam* pParamTopDepart, _TBTParamComPort* pParamComPort);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_PeriphConfigModeNA(_TBTError* pError, _TBTPeriphModeNA* pModeNA);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_PeriphSynchronisation(_TBTError* pError);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_PeriphGetInfo(_TBTError* pError, _TBTPeriphInfo* periphInfo);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_PeriphGetParameter(_TBTError* pError, _TBTPeriphParameter* periphParam);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_ParameterSet(_TBTError* pError, _TBTParamCfg* pParamCfg);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_ParameterGet(_TBTError* pError, _TBTParamCfg* pParamCfg, _TBTParamIni* pParamIni);

        /// <summary>
        /// Takes no error pointer, so the returned code alone reports the outcome.
        /// </summary>
        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern UInt16 FBT_QuitBGIHM();

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_DemonStop(_TBTError* pError);

        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        public static extern unsafe UInt16 FBT_DemonStart(_TBTError* pError);

        /// <summary>
        /// Returns a 32-bit value that IsDemonStarted reduces to a bool.
        /// </summary>
        [DllImport("BGAPI.DLL", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    public static extern UInt32 FBT_DemonIsStarted();

    /// <summary>
    /// Starts false, and IsAcqStarted returns it as stored.
    /// </summary>
    static bool acqStarted = false;

		public static bool IsDemonStarted() {
			// Any nonzero return counts as started.
			return FBT_DemonIsStarted() != 0;
		}

		public static MBTAPI.MBTError QuitBGIHM() {
			// With no error buffer to read, the code goes through the UInt16 constructor rather
			// than ToMBTError, so callers should go by errorCode; the message is always the
			// constructor's fixed text.
			return new MBTAPI.MBTError(FBT_QuitBGIHM());
		}

		public static MBTAPI.MBTError SetParameters(MBTAPI.MBTComPort comPort, MBTAPI.MBTParamAcq paramAcq) {
			// Wraps both objects by reference in a new MBTParamCfg and takes the same path as the
			// other overload.
			return SetParameters(new MBTAPI.MBTParamCfg(comPort, paramAcq));
		}

		/// <summary>
		/// Copies the configuration into a _TBTParamCfg, the port through MBTComPort's properties,
		/// and passes it to FBT_ParameterSet. A channel entry still null goes as unused, with gain 0.
		/// </summary>
		public static unsafe MBTAPI.MBTError SetParameters(MBTAPI.MBTParamCfg paramCfg) {
			// new zero-initialises every field, including the three per-channel arrays, and that
			// zero is what a skipped channel keeps.
			_TBTParamCfg cfg = new _TBTParamCfg();
			// paramCfg, its comport and its paramAcq must all be non-null, or a
			// NullReferenceException is thrown before the DLL is called.
			cfg.comPort.comport = paramCfg.comport.Number;
			cfg.comPort.nbbit = paramCfg.comport.NbBit;
			cfg.comPort.parity = (byte)(paramCfg.comport.Parity ? 1 : 0);
			cfg.comPort.nbstopbit = paramCfg.comport.NbStopBit;
			cfg.comPort.baudrate = paramCfg.comport.BaudRate;
			cfg.mode = paramCfg.paramAcq.mode;
			cfg.nbChannelMaxUsed = paramCfg.paramAcq.nbChannelMaxUsed;
			cfg.freqAcq = paramCfg.paramAcq.freqAcq;
			cfg.waitForTopDepart = paramCfg.paramAcq.waitForTopDepart;
			// Always walks 16 entries, so channels needs at least 16 elements, as the MBTParamAcq
			// constructor gives. A shorter array throws IndexOutOfRangeException, and entries past
			// the sixteenth are not sent.
			for (int i = 0; i < 16; ++i) {
				MBTAPI.MBTParamAcqChannel channel = paramCfg.paramAcq.channels[i];
				if (channel != null) {
					cfg.usedByBt[i] = (byte)(channel.usedByBt ? 1 : 0);
					cfg.usedInFile[i] = (byte)(channel.usedInFile ? 1 : 0);
					cfg.gain[i] = channel.gain;
				}
			}
			// The DLL fills this on failure; ToMBTError reads its message only for a nonzero code,
			// so an unfilled buffer is not read on success.
			_TBTError error;
			return ToMBTError(FBT_ParameterSet(&error, &cfg), &error);
		}

		/// <summary>
		/// Sends the mode with FBT_PeriphConfigModeNA and, when the DLL takes it, caches it.
		/// </summary>
		public static unsafe MBTAPI.MBTError SetPeriphMode(MBTAPI.PeriphMode mode) {
			_TBTPeriphModeNA modeNA;
			// The cast keeps only the low 8 bits of the enum value, so PeriphMode values must lie
			// between 0 and 255 to reach the device unchanged.
			modeNA.mode = (byte)mode;
			_TBTError error;
			MBTAPI.MBTError result = ToMBTError(FBT_PeriphConfigModeNA(&error, &modeNA), &error);
			// A rejected mode leaves the cache at its previous value, so Mode keeps reporting the
			// last mode the DLL accepted.
			if (result.errorCode == MBTAPI.ErrorCode.MBTERROR_NOERROR)
				periphMode = mode;
			return result;
		}

		/// <summary>
		/// NoError for a zero code, else the code with the ANSI message of the error buffer.
		/// </summary>
		static unsafe MBTAPI.MBTError ToMBTError(UInt16 errorCode, _TBTError* pError) {
			if (errorCode == 0)
				return MBTAPI.MBTError.NoError();
			// The message buffer is read as a null-terminated ANSI string starting at its first
			// byte.
			return new MBTAPI.MBTError((MBTAPI.ErrorCode)errorCode, Marshal.PtrToStringAnsi((IntPtr)pError->message));
		}

		public static bool IsAcqStarted() {
			return acqStarted;
		}

        public static void PrepareToRecover() {
        }

        /// <summary>
        /// Starts as undefined, so the first assignment of any other mode through Mode reaches the
        /// DLL.
        /// </summary>
        static MBTAPI.PeriphMode periphMode = MBTAPI.PeriphMode.undefined;
		public static MBTAPI.PeriphMode Mode{
			// The MBTError from SetPeriphMode is dropped here; read Mode afterwards to learn
			// whether the device took the new mode.
			set {
				// Assigning the mode already cached does not call SetPeriphMode. The cache is read
				// here but updated only inside SetPeriphMode.
				if (value != periphMode)
					SetPeriphMode(value);
			}
			get {
				return periphMode;
			}
		}
	}
}
