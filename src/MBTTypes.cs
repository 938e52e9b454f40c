/*
 * Plain data holders carry values between callers and the native acquisition API: an error code
 * with its text, sampled channel points, serial port and acquisition settings, and start
 * parameters. A few types convert to or from native structures through unsafe pointers, reading or
 * writing fields in place, so the caller's pointer must stay valid for the call. MBTParamCfg
 * groups a port and acquisition settings by reference, so later changes to either object show
 * through it. MBTError.NoError gives the success value that callers compare against.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace MBTAPI {
	#region MBTAPI
    public class MBTError
    {
        public ErrorCode errorCode;
        public string message;

        public MBTError(ErrorCode errorCode, string message)
        {
            this.errorCode = errorCode;
            this.message = message;
        }

        /// <summary>
        /// Casts any 16-bit code into ErrorCode without checking that it is a defined member, so a
        /// value with no matching name still keeps its number.
        /// </summary>
        public MBTError(UInt16 errorCode)
        {
            this.errorCode = (ErrorCode)errorCode;
            this.message = "Unknown Error";
        }

        public MBTError(ErrorCode errorCode)
        {
            this.errorCode = errorCode;
            this.message = "Unknown Error";
        }

        /// <summary>
        /// Returns a new instance on each call, so callers compare errorCode rather than
        /// references.
        /// </summary>
        public static MBTError NoError()
        {
            return new MBTError(ErrorCode.MBTERROR_NOERROR, "No Error");
        }
    }
    public class MBTAcqChannelPoint
    {
        public Int32 value;
        public uint horodate;
        public bool noData;

        public MBTAcqChannelPoint(uint horodate, bool noData, Int32 value)
        {
            this.horodate = horodate;
            this.noData = noData;
            this.value = value;
        }

        /// <summary>
        /// A default point is marked as having no data, with value and horodate left at zero.
        /// </summary>
        public MBTAcqChannelPoint()
        {
            this.noData = true;
        }

    }
    /// <summary>
    /// points stays null and nbPoints zero until something fills them, so code that walks points
    /// must check for null first; the three flags start false.
    /// </summary>
    public class MBTAcqChannel
    {
        public bool used;
        public List<MBTAcqChannelPoint> points;
        public UInt16 nbPoints;
        public bool overflow;
        public bool misingPoints;
        public bool doublon;

        public MBTAcqChannel()
        {
            this.nbPoints = 0;
            this.points = null;
            this.doublon = false;
            this.misingPoints = false;
            this.overflow = false;
        }
    }
    public class MBTDateTime
    {
        /// <summary>
        /// Holds a boxed value, so reading it back needs a cast to the exact stored type, or the
        /// unbox throws InvalidCastException.
        /// </summary>
        public ValueType dateTime;
        public MBTDateTime(ValueType dateTime)
        {
            this.dateTime = dateTime;
        }
    }
    public class MBTAcqStart
    {
        public byte mode;
        public ValueType dateTime;
        public MBTAcqStart(byte mode, ValueType dateTime)
        {
            this.mode = mode;
            this.dateTime = dateTime;
        }
    }
    public class MBTFileAcqStart
    {
        public string pathFileName;

        public unsafe MBTFileAcqStart(_TBTFileAcqParam* fileAcqParam)
        {
            // The path text starts at the structure's first byte, so the structure's own address
            // is read as a null-terminated ANSI string.
            pathFileName = Marshal.PtrToStringAnsi((IntPtr)fileAcqParam);
        }

        public MBTFileAcqStart(string pathFileName)
        {
            this.pathFileName = pathFileName;
        }

        /// <summary>
        /// Writes the path at the start of the native structure, in the ANSI encoding that the
        /// constructor reads, followed by a null byte. A path longer than the buffer is cut so
        /// that the null still fits.
        /// </summary>
        public unsafe void ToTBTFileAcqParam(_TBTFileAcqParam* fileAcqParam)
        {
            IntPtr ansi = Marshal.StringToHGlobalAnsi(pathFileName);
            byte* source = (byte*)ansi;
            int i;
            // The loop stops at the string's terminator or the size bound: a 10-byte ANSI path
            // copies indexes 0 to 9, and the null goes to index 10.
            for (i = 0; i < sizeof(_TBTFileAcqParam) - 1 && source[i] != 0; ++i)
                fileAcqParam->pathFileName[i] = source[i];
            fileAcqParam->pathFileName[i] = 0;
            // The unmanaged copy from StringToHGlobalAnsi is freed only after copying, because the
            // garbage collector does not reclaim it.
            Marshal.FreeHGlobal(ansi);
        }
    }
    /// <summary>
    /// Serial port settings kept in the byte form of the native port structure, with parity held as
    /// 0 or 1; the parameterless constructor leaves every field zero.
    /// </summary>
    public class MBTComPort
    {
        byte comport;
        byte nbbit;
        byte parity;
        byte nbstopbit;
        UInt32 baudrate;

        public MBTComPort(
            byte comport,
            UInt32 baudrate,
            byte nbbit,
            bool parity,
            byte nbstopbit)
        {
            this.comport = comport;
            this.nbbit = nbbit;
            this.parity = (byte)(parity ? 1 : 0);
            this.nbstopbit = nbstopbit;
            this.baudrate = baudrate;
        }

        public MBTComPort()
        {
        }

        public String Name
        {
            get
            {
                // Port 3 gives "COM3".
                return "COM" + comport;
            }
            set
            {
                // A value not starting with "COM" (the check is case-sensitive) leaves the port
                // unchanged.
                if (value.StartsWith("COM"))
                {
                    int i;
                    int length = value.Length;
                    String r = "";
                    // Collects the digits after "COM" up to the first non-digit: "COM12:" yields
                    // "12" and port 12. "COM" alone leaves an empty string, which Convert.ToByte
                    // rejects with FormatException, and a number above 255 raises
                    // OverflowException.
                    for (i = 3; i < length; ++i)
                    {
                        if (value[i] >= '0' && value[i] <= '9')
                            r = r + value[i];
                        else
                            break;
                    }
                    comport = Convert.ToByte(r);
                }
            }
        }

        public byte Number
        {
            get
            {
                return comport;
            }
            set
            {
                comport = value;
            }
        }

        public UInt32 BaudRate
        {
            get
            {
                return baudrate;
            }
            set
            {
                baudrate = value;
            }
        }

        public byte NbBit
        {
            get
            {
                return nbbit;
            }
            set
            {
                nbbit = value;
            }
        }

        public bool Parity
        {
            get
            {
                // Any nonzero stored byte reads as true.
                return parity != 0;
            }
            set
            {
                parity = (byte)(value ? 1 : 0);
            }
        }

        public byte NbStopBit
        {
            get
            {
                return nbstopbit;
            }
            set
            {
                nbstopbit = value;
            }
        }
    }
    public class MBTParamAcqChannel
    {
        public bool usedByBt;
        public bool usedInFile;
        public UInt16 gain;

        public MBTParamAcqChannel(bool usedByBt, bool usedInFile, UInt16 gain)
        {
            this.usedByBt = usedByBt;
            this.usedInFile = usedInFile;
            this.gain = gain;
        }
    }
    public class MBTParamAcq
    {
        public byte mode;
        public byte nbChannelMaxUsed;
        public UInt16 freqAcq;
        public UInt32 waitForTopDepart;
        public MBTParamAcqChannel[] channels;

        public MBTParamAcq()
        {
            // Defaults are mode 1, at most 16 channels, freqAcq 2000 and waitForTopDepart 1000.
            mode = 0x01;
            nbChannelMaxUsed = 16;
            freqAcq = 2000;
            waitForTopDepart = 1000;
            // All 16 entries start null; SetParameters sends a null entry as an unused channel, so
            // only the channels to enable need objects.
            channels = new MBTParamAcqChannel[16];
        }
    }
    public class MBTParamCfg
    {
        public MBTComPort comport;
        public MBTParamAcq paramAcq;

        public MBTParamCfg(MBTComPort comport, MBTParamAcq paramAcq)
        {
            // Both references are stored as given, without copying.
            this.comport = comport;
            this.paramAcq = paramAcq;
        }
    }
    public class MBTParamIniTimeBeforeDeparture
    {
        public ushort valueMin;

        /// <summary>
        /// Copies valueMin from the native structure; ToTBTParamIniTimeBeforeDeparture writes it
        /// back.
        /// </summary>
        public unsafe MBTParamIniTimeBeforeDeparture(_TBTParamIniTimeBeforeDeparture* topDep)
        {
            this.valueMin = topDep->valueMin;
        }
        public unsafe void ToTBTParamIniTimeBeforeDeparture(_TBTParamIniTimeBeforeDeparture* topDep)
        {
            topDep->valueMin = this.valueMin;
        }
    }
    public class MBTPeriphParameter
    {
        public Byte nbChannelToUsed;
        /// <summary>
        /// Reads the channel count of the native parameter block.
        /// </summary>
        public unsafe MBTPeriphParameter(_TBTPeriphParameter* periphParameter)
        {
            nbChannelToUsed = periphParameter->nbChannelToUsed;
        }
    }
    public class MBTPeriphTopDepartParam
    {
        public uint ldata;
        public byte cdata;
        public MBTPeriphTopDepartParam(uint ldata, byte cdata)
        {
            this.ldata = ldata;
            this.cdata = cdata;
        }
    }
	#endregion
}
