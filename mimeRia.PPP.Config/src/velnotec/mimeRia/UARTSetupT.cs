using System;
using System.Runtime.InteropServices;

namespace velnotec.mimeRia
{
  #region UARTSetup
  /// <summary>
  /// Pack = 1 puts BaudRate at byte offset 3, with no padding, making the layout nine bytes long.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  public struct UARTSetupT
  {
    public Byte   ParameterError;
    public Byte   Parity;
    public Byte   DataBits;
    public  UInt16 BaudRate;
    public  UInt16 RxdTimeout;
    public Byte   CharTimeout;
    public Byte   StopBits;
  }//UARTSetupT
  #endregion
}//namespace velnotec.mimeRia
