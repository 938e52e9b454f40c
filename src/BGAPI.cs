using System;
using System.Runtime.InteropServices;

namespace MBTAPI {
    /// <summary>
    /// Codes returned by BGAPI.DLL. Only the no-error code is named; any other value is kept as a
    /// bare number.
    /// </summary>
    public enum ErrorCode : UInt16
    {
        MBTERROR_NOERROR = 0
    }

    /// <summary>
    /// Modes that FBT_PeriphConfigModeNA switches the peripheral between; undefined is the start
    /// of MobiEmgBT's cached mode.
    /// </summary>
    public enum PeriphMode : byte
    {
        undefined = 0,
        autonomous = 1,
        notAutonomous = 2
    }

    /// <summary>
    /// Error buffer filled by every import that takes one: the code and an ANSI, null-terminated
    /// message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _TBTError
    {
        public UInt16 errorCode;
        public fixed byte message[256];
    }

    /// <summary>
    /// Serial port settings, as held by MBTComPort; parity is 1 or 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTParamComPort
    {
        public byte comport;
        public byte nbbit;
        public byte parity;
        public byte nbstopbit;
        public UInt32 baudrate;
    }

    /// <summary>
    /// MBTParamCfg as the DLL takes it, with MBTParamAcq's channels as three arrays of 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _TBTParamCfg
    {
        public _TBTParamComPort comPort;
        public byte mode;
        public byte nbChannelMaxUsed;
        public UInt16 freqAcq;
        public UInt32 waitForTopDepart;
        public fixed byte usedByBt[16];
        public fixed byte usedInFile[16];
        public fixed UInt16 gain[16];
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTParamIniTimeBeforeDeparture
    {
        public UInt16 valueMin;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTParamIni
    {
        public _TBTParamIniTimeBeforeDeparture timeBeforeDeparture;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTPeriphParameter
    {
        public byte nbChannelToUsed;
    }

    /// <summary>
    /// mode holds a PeriphMode value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTPeriphModeNA
    {
        public byte mode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTPeriphTopDepartParam
    {
        public UInt32 ldata;
        public byte cdata;
    }

    /// <summary>
    /// The path of an acquisition file, ANSI and null-terminated, at offset zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _TBTFileAcqParam
    {
        public fixed byte pathFileName[260];
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTAcqParam
    {
        public byte mode;
    }

    /// <summary>
    /// One read of 16 channels of up to 100 points each; channel c's point i is at c*100+i.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _TBTAcqData
    {
        public fixed byte used[16];
        public fixed UInt16 nbPoints[16];
        public fixed byte overflow[16];
        public fixed byte misingPoints[16];
        public fixed byte doublon[16];
        public fixed UInt32 horodate[1600];
        public fixed byte noData[1600];
        public fixed Int32 value[1600];
    }

    /// <summary>
    /// Passed to FBT_AcquisitionStart; nothing in the library reads or writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTAcqFile
    {
    }

    /// <summary>
    /// Filled by FBT_PeriphGetInfo; nothing in the library reads or writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _TBTPeriphInfo
    {
    }
}
