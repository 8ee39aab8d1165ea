/*
 * Holds one serial port's settings and running state, filled from a device configuration record
 * and then read and updated by the port's users. The constructor first resets the line control,
 * modem status and modem control structs. It then clamps the timeouts, turns each flag into 0 or
 * 1, parses the TC57 numbers and takes the transmit reserve fraction. The nested structs keep
 * per-signal values next to a bit mask built from the MCR and MSR flags, and translate line
 * settings and TC57 options into numeric codes and strings. The transmit members combine the
 * free-space count, the reserve fraction and TxBufMax to size write blocks and estimate send
 * times.
 */
using System;

using static velnotec.SerialPort.CommBase;
using CommParity = velnotec.SerialPort.CommBase.Parity;

namespace velnotec.mimeRia.mimeRia232
{
  public class DeviceParams
  {
    /// <summary>
    /// Raises a value below the floor to the floor and leaves the rest unchanged, so a configured
    /// read timeout of 3 becomes 10.
    /// </summary>
    private ushort CheckMin(ushort val, ushort min)
    {
      if (val < min) return min;
      return (val);
    }
    
    /// <summary>
    /// Clamps into min..max inclusive; with the character timeout limits, 2 gives 5, 300 gives 255
    /// and 40 stays 40.
    /// </summary>
    private uint CheckMinMax(uint val, uint min, uint max)
    {
      if (val < min) return min;
      if (val > max) return max;
      return val;
    }
    //------

    /// <summary>
    /// Ctor: Intialize data from devinfo record 
    /// </summary>
    /// <param name="config">reference to serial structure(Devices.xml)</param>
    public DeviceParams(DeviceListDevice config)
    {
      // LineControl gets 8 data bits, no parity and one stop bit, and both modem structs are
      // cleared to zero; as these are struct fields, the calls change the stored values in place,
      // not copies.
      LineControl.Init();
      ModemStatus.Init();
      ModemControl.Init();

      //Checking device configuration: 
      RxdTimeout    = CheckMin((ushort)config.TotalReadTimeout, RXTIMEOUT_MIN);
      // Only the value 1 selects the application setting; any other value makes the branch below
      // clamp the configured character distance.
      useappcharto  = config.UseAppCharTO == 1;

      // With the application setting CharTimeout keeps its field default; otherwise the
      // configured character distance is taken, clamped to 5..255 ms.
      if (useappcharto && CharTimeout != UInt32.MaxValue)
        CharTimeout = CheckMinMax(CharTimeout, CHARTIMEOUT_MIN, CHARTIMEOUT_MAX);
      else
        CharTimeout = CheckMinMax(config.CharacterDistance, CHARTIMEOUT_MIN, CHARTIMEOUT_MAX);

    // get parameter members from record
    NoModemSignals  = config.NoModemSignals < 1 ? 0 : 1;
    HalfDuplex      = config.HalfDuplex     < 1 ? 0 : 1;
    
    // As with the two flags above, zero or a negative value gives 0 and any positive value gives
    // 1. This replaces the field defaults of 1 for FlowDTR and FlowRTS, so those end up off unless
    // the record sets them.
    FlowCTS         = config.FlowControlCTS < 1 ? 0 : 1;
    FlowDSR         = config.FlowControlDSR < 1 ? 0 : 1;
    FlowDTR         = config.FlowControlDTR < 1 ? 0 : 1;
    FlowRTS         = config.FlowControlRTS < 1 ? 0 : 1;
    FlowXON         = config.FlowControlXon < 1 ? 0 : 1;

    // The Use setter turns only 1 into true; any other number leaves TC57 off, and TC57ToTM then
    // returns no.
    TC57.Use = config.UseTC57;
    // Convert.ToUInt16 fails on values that are not numbers or lie outside 0..65535; the catch
    // rethrows with all three configured values in the message and the original as inner
    // exception, so construction stops there.
    try
    {
      // The number is cast into TC57FormatT without a range check; a value outside 0..3 is kept
      // and TC57ToTM maps it to no.
      TC57.Format  = System.Convert.ToUInt16(config.TC57Format);
      TC57.Header  = System.Convert.ToUInt16(config.TC57Header);
      TC57.Len     = System.Convert.ToUInt16(config.TC57Len);
      }
      catch (Exception ex)
      {
        throw new Exception(String.Format("Correct value(s) expected in TC57 configuration " +
                                          "[TC57Format={0} TC57Header={1} TC57Len={2}]",
                                          config.TC57Format, config.TC57Header, config.TC57Len),
                                          ex);
      }
      Password      = config.Password;

      // The reserve is a fraction of TxBufMax, accepted only in (0, 1]; for example 0.25 holds
      // back 2048 of 8192 bytes. Any other value leaves the fraction at 0, so nothing is held
      // back.
      if (config.BufferMinFree > 0 && config.BufferMinFree <= 1)
        TxBufMinFreeInPercent = config.BufferMinFree;

      // fill serial properties
      SerProperties = new byte[64];

      for (int i = 0; i < SerProperties.GetLength(0); i++)
          SerProperties[i] = 0;
    }

    /// <summary>
    /// Keeps data bits, parity and stop bits as raw values behind byte properties, and converts
    /// them to numeric codes through the ToCM properties and to strings through the ToTM methods.
    /// </summary>
    public struct LineControlT
    {
      public const uint ParityNone   = 0;
      public void Init()
      {
          Databits = 8;
          parity   = CommParity.none;
          stopbits = StopBits.one;
      }

      uint      databits;
      CommParity parity;
      StopBits  stopbits;

      public byte Databits { get { return (byte)databits; }  set { databits = value; } }
      /// <summary>
      /// The setters cast the byte into the enum unchecked, so an unknown value is stored and later
      /// falls to the default branch of the converters.
      /// </summary>
      public byte Parity { get { return (byte)parity; } set { parity = (CommParity)value; } }
      public byte Stopbits { get { return (byte)stopbits; } set { stopbits = (StopBits)value; } }

      // LineControl to whatever the CM wants
      public byte DatabitsToCM
      {
        // Only 7 data bits map to 0; 8 and any other count map to 1.
        get { return databits == 7 ? (byte)0 : (byte)1; }
      }
      public byte StopbitsToCM
      {
        // Two stop bits give 2; one and one and a half both give 1.
        get { return stopbits == StopBits.two ? (byte)2 : (byte)1; }
      }
      public byte ParityToCM
      {
        get
        {
          // An unlisted parity value falls back to 0, the same code as none.
          switch (parity)
          {
            case CommParity.none:
              return 0;
            case CommParity.even:
              return 1;
            case CommParity.odd:
              return 2;
            case CommParity.mark:
              return 3;
            case CommParity.space:
              return 4;
            default:
              return 0;
          }
        }
      }
      // LineControl to whatever TelnetManager wants
      public string StopBitsToTM(int arg)
      {
        // Converts the argument rather than this struct's stop bits, so the caller passes the
        // value, as in StopBitsToTM(Stopbits); unknown values give 1.
        switch ((StopBits)arg)
        {
          case StopBits.one:
            return "1";
          case StopBits.onePointFive:
            return "1.5";
          case StopBits.two:
            return "2";
          default:
            return "1";
        }
      }
      public string ParityToTM(int arg)
      {
        // Mark and space become the digits 1 and 0, not letters; unknown values give n.
        switch ((CommParity)arg)
        {
          case CommParity.none:
            return "n";
          case CommParity.odd:
            return "o";
          case CommParity.even:
            return "e";
          case CommParity.mark:
            return "1";
          case CommParity.space:
            return "0";
          default:
            return "n";
        }
      }
    } //struct LineControlT

    /// <summary>
    /// Each setter stores its signal byte and sets or clears one bit of MS. From 0, CTS = 1 gives
    /// MS 0x10, DCD = 5 then gives 0x90, and CTS = 0 leaves 0x80. Writing MS directly replaces the
    /// mask without touching the per-signal bytes, so the two can then disagree.
    /// </summary>
    public struct ModemStatusT
    {
        public void Init()
        {
            myMS = 0;
            myCTS = myDSR = myRING = myDCD = 0;
        }

        volatile byte myMS;
        byte myCTS;
        byte myDSR;
        byte myRING;
        byte myDCD;

        public byte MS { get { return myMS; } set { myMS = value; } }
        public byte CTS 
        {
          get
          {
            return myCTS;
          }
          set
          {
            myCTS = value;
            SetBit(value, MSR.CTS);
          }
        }
        public byte DSR
        {
          get
          {
            return myDSR;
          }
          set
          {
            myDSR = value;
            SetBit(value, MSR.DSR);
          }
        }
        public byte RING 
        {
          get
          {
            return myRING;
          }
          set
          {
            myRING = value;
            SetBit(value, MSR.RING);
          }
        }
        public byte DCD
        {
          get
          {
            return myDCD;
          }
          set
          {
            myDCD = value;
            SetBit(value, MSR.DCD);
          }
        }


        /// <summary>
        /// Any nonzero value counts as set; only zero clears the bit.
        /// </summary>
        void SetBit(uint value, MSR bit)
        {
            // The MSR value is the mask, as the MCR value is in ModemControlT.
            byte b = (byte)bit;
            if (value == 0)
                myMS &= (byte)~b;
            else
                myMS |= b;
        }
    } //struct ModemStatusT

    /// <summary>
    /// Same scheme for the output signals: DTR and RTS keep their own values and set or clear bits
    /// 0x01 and 0x02 of MC, while assigning MC or AsByte changes only the mask.
    /// </summary>
    public struct ModemControlT
    {
        public void Init()
        {
            myMC = 0;
            myDTR = myRTS = 0;
        }

        uint myMC;
        uint myDTR;
        uint myRTS;

        /// <summary>
        /// The getter keeps the low eight bits of the mask; the setter widens the byte, so any
        /// higher bits are cleared.
        /// </summary>
        public byte AsByte { get { return (byte)myMC; } set { myMC = value; } }

        public uint MC { get { return myMC; } set { myMC = value; } }
        public uint DTR
        {
          get
          {
            return myDTR;
          }
          set
          {
            myDTR = value;
            SetBit(value, MCR.DTR);
          }
        }
        public uint RTS
        {
          get
          {
            return myRTS;
          }
          set
          {
            myRTS = value;
            SetBit(value, MCR.RTS);
          }
        }

        /// <summary>
        /// Compares the whole mask, so with DTR and RTS both set only 3 matches.
        /// </summary>
        public bool Equals(uint val)
        {
            if (myMC == val)
                return true;
            return false;
        }

        public bool isSet(MCR bit)
        {
            // True when any bit of the given flag is present in the mask.
            return ((myMC & (uint)bit) > 0);
        }

        /// <summary>
        /// toggle bit flags
        /// </summary>
        /// <param name="value"></param>
        /// <param name="bit"></param>
        void SetBit(uint value, MCR bit)
        {
            uint b = (uint)bit;
            if (value == 0)
                myMC &= ~b;
            else
                myMC |= b;
        }
    } //struct ModemControlT

    //WindowsCE defines
    [Flags]
    public enum MCR : byte
    {
        DTR = 0x01,
        RTS = 0x02,
    }
    [Flags]
    public enum MSR : byte
    {
        /// <summary>
        /// ModemStatusT's setters maintain only the high four state bits; none of them writes these
        /// low four bits.
        /// </summary>
        DCTS = 0x01,
        DDSR = 0x02,
        TERI = 0x04,
        DDCD = 0x08,
        CTS  = 0x10,
        DSR  = 0x20,
        RING = 0x40,
        DCD  = 0x80,
    }

    [Flags]
    public enum LSR : uint
    {
        DR = 0x01,
        OE = 0x02,
        PE = 0x04,
        FE = 0x08,
        THRE = 0x20,
        TEMT = 0x40,
    }
    //--------

    public enum TC57FormatT
    {
      FormatFT1_1 = 0,
      FormatFT1_2 = 1,
      FormatFT2 = 2,
      FormatFT3 = 3,
    }

    public struct TC57T
    {
      bool use;
      TC57FormatT fmt;
      ushort hdr;
      ushort len;

      public uint Use
      {
        get { return (use == false ? 0u : 1u);}
        set { use = value == 1 ? true : false; }
      }
      public ushort Format
      {
        get { return (ushort)fmt; }
        set { fmt = (TC57FormatT)value; }
      }
      public ushort Header
      {
        get { return hdr; }
        set { hdr = value; }
      }
      public ushort Len
      {
        get { return len; }
        set { len = value; }
      }

      public string TC57ToTM
      {
        get
        {
          // Without use the result is no whatever the format. FT1_2 appends the length and FT2 the
          // length and then the header, so length 255 and header 2 give 2,255,2.
          if (use)
          {
            switch (fmt)
            {
              case TC57FormatT.FormatFT1_1:
                return "1.1";
              case TC57FormatT.FormatFT1_2:
                return "1.2," + len.ToString();
              case TC57FormatT.FormatFT2:
                return "2," + len.ToString() + "," + hdr.ToString();
              case TC57FormatT.FormatFT3:
                return "2," + len.ToString() + "," + hdr.ToString();
              default:
                return "no";
            }
          }
          return ("no");
        }
      }
    } //struct TC57T

    const ushort  RXTIMEOUT_MIN   = 10;// min readtimout 10ms
    const uint    CHARTIMEOUT_MIN =  5;// min CharTimeout 5ms
    const uint    CHARTIMEOUT_MAX =255;// max CharTimeout 255ms

    public const uint TXBUFFER_MAX  = 8192;// max. size of TX buffer per port

    /// <summary>
    /// Starts at 0, so while a reserve is set TxBufUsableSpace stays negative until a free count is
    /// written.
    /// </summary>
    private Int32 txBufFree   = 0; /* Free space in Txbuffer */
    private double TxBufMinFreeInPercent;

    public int TxBufUsableSpace {
      // Free space minus the reserve: with 3000 free, a 0.25 reserve and TxBufMax 8192, the
      // reserve is 2048 and the result 952. It goes negative when free space is below the reserve.
      get { return (txBufFree - (int)(TxBufMinFreeInPercent * TxBufMax)); }
    }
    public int TxBufFree {
      get
      {
        return txBufFree;
      }
      set
      {
        // The write is atomic so another thread can update the free count; each DeviceParams
        // instance (each port) keeps its own.
        System.Threading.Interlocked.Exchange(ref txBufFree, value);
      }
    }

    /// <summary>
    /// A public field read on every call of TxBlockSize and TxBufUsableSpace, so changing it
    /// changes both results.
    /// </summary>
    public int TxBufMax = (int)TXBUFFER_MAX;

    // calculate block size: min(1000, [TxBufMax - min. free space], datalen)
    // 
    public int TxBlockSize(int datalen)
    {
      // The reserve is truncated: 0.9 * 8192 = 7372.8 gives 7372, so a 5000-byte request is cut to
      // 8192 - 7372 = 820; with no reserve it is cut to 1000.
      int minfreeblock = (int)(TxBufMinFreeInPercent * TxBufMax);
      int size = datalen;

      if (size > 1000)
          size = 1000;

      if (size > TxBufMax - minfreeblock)
          size = TxBufMax - minfreeblock;

      return size;
    }

    // calculate default block size (must only differ from TxBlockSize
    // for LonWork2)
    public int TxDefaultBlockSize(int datalen)
    {
      // Caps at 1000 only, ignoring TxBufMax and the reserve.
      return (datalen <= 1000) ? datalen : 1000;
    }

    public int TxTimeToWait(int datalen)
    {
        //return max. time in ms
        int bytes_per_second = (int)(Baudrate / 8);
        // Counts eight bits per byte in integer math: at 9600 baud that is 1200 bytes per second,
        // so 600 bytes give 500 ms. A Baudrate below 8 makes the divisor 0 and throws
        // DivideByZeroException.
        return ((1000 * datalen) / bytes_per_second);
    }

    public ushort BaudrateAsShort
    {
      get
      {
        // Rates above 65535, such as 115200, are reported as 65535; the setter stores the value
        // unchanged.
        if (Baudrate > ushort.MaxValue)
          return ushort.MaxValue;
        return (ushort)Baudrate;
      }
      set
      {
        Baudrate = value;
      }
    }

    public uint   Baudrate   = 9600;
    public string Password   = "";
    public bool   HasExclusiveAccess = true;

    /*Serial settings of port*/
    public int            NoModemSignals, FlowCTS, FlowDSR, FlowXON, FlowDTR = 1, FlowRTS = 1;
    public int            HalfDuplex;

    ASCII xonchar;
    ASCII xoffchar;
    /// <summary>
    /// Both characters are held as the ASCII enum and exposed as bytes; the constructor does not
    /// set them, so they start at zero.
    /// </summary>
    public byte XonChar
    {
      get { return (byte)xonchar; }
      set { xonchar = (ASCII)value; }
    }
    public byte XoffChar
    {
      get { return (byte)xoffchar; }
      set { xoffchar = (ASCII)value; }
    }

    /// <summary>
    /// A struct field, so assignments through TC57.Use and the other properties change this
    /// instance's value in place.
    /// </summary>
    public TC57T TC57;

    public byte EofChar    = 0;
    public byte ErrorChar  = 0;
    public byte BreakChar  = 0;
    public byte EventChar  = 0;

    /// <summary>
    /// The constructor replaces this default with the configured total read timeout, raised to at
    /// least 10.
    /// </summary>
    public ushort RxdTimeout = 100;// default readtimout 100ms
    //info: keep TL max. time in mind
    //roundtrip = (TsReadMax /1s*100) = 200 --> truncated: RD_MIN = 500/ 2= 250ms
    //if less than 100ms fast databuffer answer expected! 

    public uint   CharTimeout= 5;  //default=5ms
    /// <summary>
    /// Set once by the constructor, where it only picks the source that CharTimeout is clamped
    /// from.
    /// </summary>
    private bool  useappcharto;

    public int RxBufFree, RxBufMax;

    // buffers for serial driver write and read operations
    public ModemStatusT   ModemStatus;
    public ModemControlT  ModemControl;
    public LineControlT   LineControl;

    public byte[]  SerProperties;

    // Flow control
    public uint   HandShake, FlowReplace;
    public int    XonLimit, XoffLimit;

  }//class DeviceParams
}//namespace
