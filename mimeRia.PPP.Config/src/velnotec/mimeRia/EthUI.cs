/*
 * Declares a packed message made of one command byte followed by PPPSetupT parameters, plus
 * command codes paired as request and response.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace velnotec.mimeRia
{
  #region Eth232PPPSetup
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  public struct Eth232PPPSetupT
  {
    public Byte      Command;
    public PPPSetupT Parameter;
  }//Eth232PPPSetup
  #endregion

  /// <summary>
  /// Codes are implicit and count up from 0, so reordering the members changes their values.
  /// </summary>
  enum PPPCommand
  {
    Eth232SetupRequest,
    Eth232SetupResponse,

    Eth232SetupQueryRequest,
    Eth232SetupQueryResponse,
      
    Eth232PingRequest,
    Eth232PingResponse
  }//PPPCommand
}//namespace velnotec.mimeRia
