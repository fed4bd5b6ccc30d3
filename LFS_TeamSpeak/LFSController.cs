using System;
using System.Threading;

using LfsInSimLib;
using LfsInSimLib.IS_Packets;
using LfsInSimLib.IS_Enums;

using System.Net.Sockets;

namespace LFS_TeamSpeak {
  /// <summary>
  /// Stores the InSim socket, coordinates sending of TCP packets.
  /// Main entry point for the LFS interface.
  /// Provides wrappers to Add/Delete LFSButtons and Messages with error checking.
  /// </summary>
  class LFSController {
    /// <summary>
    /// Holds the InSim connection
    /// </summary>
    IsTcpSocket isTcpSocket;
    /// <summary>
    /// Holds configuration parameters
    /// </summary>
    Configuration cfg;
    /// <summary>
    /// Holds reference to update status messages in the user interface
    /// </summary>
    MainWnd wnd;
    /// <summary>
    /// Timer to reconnect the InSim socket
    /// </summary>
    StatusTimer connectTimer;
    /// <summary>
    /// Timer to resend a plain TCP packet to keep the connection alive
    /// </summary>
    StatusTimer statusTimer;

    /// <summary>
    /// Constructor, initializes the InSimWrapper
    /// </summary>
    /// <param name="window">Reference to mainwnd.cs</param>
    /// <param name="config">Configuration from the configuration file.</param>
    public LFSController (ref MainWnd window, Configuration config) {
      cfg = config;
      wnd = window;
    }

    /// <summary>
    /// Wrapper to send a TCP packet, with error checking
    /// </summary>
    /// <param name="obj">IS_STRUCT based TCP packet to send</param>
    /// <returns>true on success, false otherwise</returns>
    bool Send (System.Object obj) {
      try {
        // Before the first connect there is no socket, and nothing is sent.
        if (isTcpSocket == null) { return false; }
        isTcpSocket.Send (obj);
      } catch (SocketException) {
        // Only a SocketException counts as a disconnect; other exceptions pass to the caller,
        // which may be a timer thread.
        wnd.ISConnected (false);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Connects to LFS
    /// </summary>
    /// <returns>A result with the connection status</returns>
    public bool Connect () {
      // The old connection is closed before it is replaced, so two sockets are never open at once.
      if (isTcpSocket != null && isTcpSocket.Connected) { isTcpSocket.Disconnect (); }

      isTcpSocket = new IsTcpSocket ();
      isTcpSocket.Connect (cfg.InSimHost.getHostString());
      // isTcpSocket cannot be null here; the Connected check alone decides the result.
      if (isTcpSocket == null || !isTcpSocket.Connected) { return false;  }

      // Send SI
      IS_ISI isISI = new IS_ISI();
      // A non-zero ReqI asks LFS to reply with its version packet.
      isISI.ReqI = 1;
      isISI.Flags = IS_ISIFlagsEnum.IS_ISF_LOCAL;     // local InSim program
      isISI.UDPPort = 30999;    // Not used but keep it at 30999 (13575 would be the "L.F.S" port)
      isISI.Prefix = 0;
      isISI.Interval = 0;
      isISI.Admin = cfg.InSimHost.AdminPassword;        // admin password (if server has one)
      isISI.IName = "LFS TeamSpeak";      // default nickname
      // If the init packet fails, Send has shown the link as down, and so does the result.
      return Send (isISI);
    }

    /// <summary>
    /// Called by connectTimer. (see class constructor).
    /// Calls Connect() if required.
    /// </summary>
    /// <param name="x"></param>
    public void TimerCallbackConnect (System.Object x) {
      // Connection problems are shown in the window; a SocketException from Connect is caught
      // here.
      if (isTcpSocket == null || !isTcpSocket.Connected) {
        try {         // continue to resend the connect request
          wnd.ISConnected (Connect ());
          return;
        } catch (SocketException) {
          wnd.ISConnected (false);
        }
      }
      // Reached when the socket is already connected, or after a failed connect.
      wnd.ISConnected (isTcpSocket.Connected);
    }

    /// <summary>
    /// Called by statusTimer. (see class constructor).
    /// Calls SendKeepAlive(), which sends a TCP package.
    /// </summary>
    /// <param name="x"></param>
    public void TimerCallbackStatus (System.Object x) {
      SendKeepAlive();
    }

    /// <summary>
    /// Tells the LFSController about the Timers
    /// </summary>
    /// <param name="connect">Connect StatusTimer</param>
    /// <param name="status">Status StatsTimer</param>
    public void AttachTimers (ref StatusTimer connect, ref StatusTimer status) {
      connectTimer = connect;
      statusTimer = status;
    }

    /// <summary>
    /// Wrapper to send a IS_BTN packet to generate a button,
    /// ignores reqI and UCID (i.e. Both = 0 for all Buttons).
    /// </summary>
    /// <param name="ClickID">A unique button identifier</param>
    /// <param name="UCID">The Connection ID to send this button to (0: any)</param>
    /// <param name="Inst">Number of the insim-instance of this button (0)</param>
    /// <param name="L">The left border of the button = x-coord</param>
    /// <param name="T">The top border of the button = y_coord</param>
    /// <param name="W">Button size, x-coord</param>
    /// <param name="H">Button size, y-coord</param>
    /// <param name="style">LfsInSimLib.IS_Enums.ButtonStyleFlagsEnum value</param>
    /// <param name="text">Buttons text (key)</param>
    /// <returns>True on success, false otherwise</returns>
    public bool AddButton (byte ClickID, byte UCID, byte Inst,
                          byte L, byte T, byte W, byte H,
                          ButtonStyleFlagsEnum style, string text) {
      IS_BTN isButton = new IS_BTN();
      // A non-zero ReqI is required by InSim for IS_BTN.
      isButton.ReqI = 1;        // user request, so server respons about button click
      isButton.UCID = UCID;     // send the button only to this connection
      isButton.L = L;
      isButton.T = T;
      isButton.W = W;
      isButton.H = H;
      isButton.ClickID = ClickID;
      isButton.Inst = Inst;
      isButton.BStyle = style;
      isButton.Text = text;

      return Send (isButton);
      
    }
    /// <summary>
    /// Wrapper to send a IS_BTN packet to generate a button,
    /// forwards to AddButton(6xbyte, ButtonStyleFlagsEnum, string).
    /// </summary>
    /// <param name="btn">IS_BTn Struct based TSWrapper button</param>
    /// <returns>True on success, false otherwise</returns>
    public bool AddButton (LFSButton btn) {
      // l and t are narrowed to byte here, so coordinates above 255 wrap.
      return AddButton (btn.clickID, 0, 0, (byte)btn.l, (byte)btn.t, btn.w, btn.h, btn.style, btn.text);
    }

    /// <summary>
    /// Wrapper to send a IS_BFN packet to remove the button,
    /// ignores reqI and UCID (i.e. Both = 0 for all Buttons).
    /// </summary>
    /// <param name="ClickID">A unique button identifier</param>
    /// <returns>True on success, false otherwise</returns>
    public bool ClearButton (byte ClickID) {
      IS_BFN isBFN = new IS_BFN();
      // The other BFN fields are left at 0, so the delete goes to the default connection and
      // instance.
      isBFN.SubT = IS_BFNTypeEnum.BFN_DEL_BTN;
      isBFN.ClickID = ClickID;

      return Send (isBFN);

    }

    /// <summary>
    /// Wrapper to clear all buttons packet to remove the button,
    /// ignores reqI and UCID (i.e. Both = 0 for all Buttons).
    /// </summary>
    /// <returns>True on success, false otherwise</returns>
    public bool ClearButtons () {
      IS_BFN isBFN = new IS_BFN ();
      // BFN_CLEAR removes every button this InSim instance has placed, not only the ones held in
      // ButtonMap.
      isBFN.SubT = IS_BFNTypeEnum.BFN_CLEAR;

      return Send (isBFN);

    }

    /// <summary>
    /// Wrapper to send a IS_MSL packet (short message)
    /// </summary>
    /// <param name="text">Text to send</param>
    /// <returns>True on success, false otherwise</returns>
    public bool SendMessage (string text) {

      // By default, messages only reach the current driver with this.
      // For connected spectators use IS_MSX to send the message
      IS_MSL isMSL = new IS_MSL();
      // Text longer than the packet's message field is limited by LfsInSimLib's packing, not here.
      isMSL.Msg = text;

      return Send (isMSL);

    }

    /// <summary>
    /// Wrapper to send a IS_TINY packet of type TINY.NONE (keep alive)
    /// </summary>
    /// <returns>True on success, false otherwise</returns>
    public bool SendKeepAlive () {
      IS_TINY isTINY = new IS_TINY();
      // A TINY_NONE packet is InSim's keep-alive; LFS closes idle InSim links that send nothing.
      isTINY.SubT = IS_TINYTypeEnum.TINY_NONE;
      return Send(isTINY);
    }
  }
}
