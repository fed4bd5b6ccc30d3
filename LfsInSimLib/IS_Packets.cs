/*
 * Gives each InSim packet a class whose field order is its byte order, so that RawSerialize can
 * turn it into bytes with Marshal and back. Pack = 1 stops the marshaller from padding, so each
 * field starts right after the one before it and each class marshals to the size its Size
 * initializer names. String fields are fixed ANSI buffers of SizeConst bytes. IS_ISI, IS_TINY,
 * IS_BTN, IS_BFN and IS_MSL spell out their own fields; the rest inherit Header's four bytes,
 * whose protected constructor sets Size to 4 and the given Type.
 */
using System.Runtime.InteropServices;

using LfsInSimLib.IS_Enums;

namespace LfsInSimLib.IS_Packets
{
	// Every packet is laid out byte for byte as InSim version 4 puts it on the wire, and sets its
	// own Size and Type when made with new.

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class IS_ISI
	{
		/// <summary>
		/// 44 = 4 header bytes + UDPPort 2 + Flags 2 + Sp0 1 + Prefix 1 + Interval 2 + Admin 16 +
		/// IName 16, so Admin starts at offset 12 and IName at 28, where the tests and the stub
		/// server read them.
		/// </summary>
		public byte Size = 44;
		public PacketTypeEnum Type = PacketTypeEnum.ISP_ISI;
		public byte ReqI;
		public byte Zero;
		public ushort UDPPort;
		/// <summary>
		/// The enum's ushort base makes Flags two bytes at offset 6; IS_ISF_LOCAL puts the 4 there
		/// that the tests expect.
		/// </summary>
		public IS_ISIFlagsEnum Flags;
		public byte Sp0;
		public byte Prefix;
		public ushort Interval;
		/// <summary>
		/// ByValTStr keeps the field at 16 bytes whatever the string's length, and the zeroed
		/// buffer of RawSerialize.Serialize leaves NULs after a short text, which readers take as
		/// its end.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string Admin;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string IName;
	}

	/// <summary>
	/// Four bytes like Header, with SubT in the last; with TINY_NONE (0) it marshals to {4, 3, 0,
	/// 0}, the keep-alive the tests send and expect.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_TINY
	{
		public byte Size = 4;
		public PacketTypeEnum Type = PacketTypeEnum.ISP_TINY;
		public byte ReqI;
		public IS_TINYTypeEnum SubT;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class IS_BTN
	{
		/// <summary>
		/// 252 = 12 single-byte fields + 240 bytes of Text starting at offset 12.
		/// </summary>
		public byte Size = 252;
		public PacketTypeEnum Type = PacketTypeEnum.ISP_BTN;
		public byte ReqI;
		public byte UCID;
		public byte ClickID;
		public byte Inst;
		/// <summary>
		/// Flags are or-ed together: ISB_DARK | ISB_C1 = 32 + 1 = 33, the byte the tests expect at
		/// offset 6.
		/// </summary>
		public ButtonStyleFlagsEnum BStyle;
		public byte TypeIn;
		public byte L;
		public byte T;
		public byte W;
		public byte H;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 240)]
		public string Text;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_BFN
	{
		/// <summary>
		/// 8 = 4 header bytes (SubT in the fourth) + UCID, ClickID, Inst and Sp3; deleting ClickID
		/// 3 marshals to {8, 42, 0, 0, 0, 3, 0, 0}, and BFN_CLEAR puts 1 in byte 3.
		/// </summary>
		public byte Size = 8;
		public PacketTypeEnum Type = PacketTypeEnum.ISP_BFN;
		public byte ReqI;
		public IS_BFNTypeEnum SubT;
		public byte UCID;
		public byte ClickID;
		public byte Inst;
		public byte Sp3;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
	public class IS_MSL
	{
		/// <summary>
		/// 132 = 4 header bytes (Sound in the fourth) + 128 bytes of Msg starting at offset 4.
		/// </summary>
		public byte Size = 132;
		public PacketTypeEnum Type = PacketTypeEnum.ISP_MSL;
		public byte ReqI;
		public byte Sound;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string Msg;
	}

	// The packets below are used by no one here and carry only the common header.

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_VER : Header { public IS_VER() : base(PacketTypeEnum.ISP_VER) { } }

	/// <summary>
	/// Like IS_VER, each class below marshals only the fields it inherits from Header, giving {4,
	/// type number, 0, 0}; the number follows PacketTypeEnum's order, here ISP_SMALL = 4.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_SMALL : Header { public IS_SMALL() : base(PacketTypeEnum.ISP_SMALL) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_STA : Header { public IS_STA() : base(PacketTypeEnum.ISP_STA) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_SCH : Header { public IS_SCH() : base(PacketTypeEnum.ISP_SCH) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_SFP : Header { public IS_SFP() : base(PacketTypeEnum.ISP_SFP) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_SCC : Header { public IS_SCC() : base(PacketTypeEnum.ISP_SCC) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_CPP : Header { public IS_CPP() : base(PacketTypeEnum.ISP_CPP) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_ISM : Header { public IS_ISM() : base(PacketTypeEnum.ISP_ISM) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_MSO : Header { public IS_MSO() : base(PacketTypeEnum.ISP_MSO) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_III : Header { public IS_III() : base(PacketTypeEnum.ISP_III) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_MST : Header { public IS_MST() : base(PacketTypeEnum.ISP_MST) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_MTC : Header { public IS_MTC() : base(PacketTypeEnum.ISP_MTC) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_MOD : Header { public IS_MOD() : base(PacketTypeEnum.ISP_MOD) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_VTN : Header { public IS_VTN() : base(PacketTypeEnum.ISP_VTN) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_RST : Header { public IS_RST() : base(PacketTypeEnum.ISP_RST) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_NCN : Header { public IS_NCN() : base(PacketTypeEnum.ISP_NCN) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_CNL : Header { public IS_CNL() : base(PacketTypeEnum.ISP_CNL) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_CPR : Header { public IS_CPR() : base(PacketTypeEnum.ISP_CPR) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_NPL : Header { public IS_NPL() : base(PacketTypeEnum.ISP_NPL) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PLP : Header { public IS_PLP() : base(PacketTypeEnum.ISP_PLP) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PLL : Header { public IS_PLL() : base(PacketTypeEnum.ISP_PLL) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_LAP : Header { public IS_LAP() : base(PacketTypeEnum.ISP_LAP) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_SPX : Header { public IS_SPX() : base(PacketTypeEnum.ISP_SPX) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PIT : Header { public IS_PIT() : base(PacketTypeEnum.ISP_PIT) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PSF : Header { public IS_PSF() : base(PacketTypeEnum.ISP_PSF) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PLA : Header { public IS_PLA() : base(PacketTypeEnum.ISP_PLA) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_CCH : Header { public IS_CCH() : base(PacketTypeEnum.ISP_CCH) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PEN : Header { public IS_PEN() : base(PacketTypeEnum.ISP_PEN) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_TOC : Header { public IS_TOC() : base(PacketTypeEnum.ISP_TOC) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_FLG : Header { public IS_FLG() : base(PacketTypeEnum.ISP_FLG) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_PFL : Header { public IS_PFL() : base(PacketTypeEnum.ISP_PFL) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_FIN : Header { public IS_FIN() : base(PacketTypeEnum.ISP_FIN) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_RES : Header { public IS_RES() : base(PacketTypeEnum.ISP_RES) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_REO : Header { public IS_REO() : base(PacketTypeEnum.ISP_REO) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_NLP : Header { public IS_NLP() : base(PacketTypeEnum.ISP_NLP) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_MCI : Header { public IS_MCI() : base(PacketTypeEnum.ISP_MCI) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_MSX : Header { public IS_MSX() : base(PacketTypeEnum.ISP_MSX) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_CRS : Header { public IS_CRS() : base(PacketTypeEnum.ISP_CRS) { } }

	/// <summary>
	/// ISP_BTC is 46, since the enum counts on from the explicit ISP_BTN = 45.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_BTC : Header { public IS_BTC() : base(PacketTypeEnum.ISP_BTC) { } }

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class IS_BTT : Header { public IS_BTT() : base(PacketTypeEnum.ISP_BTT) { } }
}
