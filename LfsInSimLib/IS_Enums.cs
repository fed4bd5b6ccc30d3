using System;

namespace LfsInSimLib.IS_Enums
{
	/// <summary>
	/// Packet type numbers of InSim version 4, the second byte of every packet.
	/// </summary>
	public enum PacketTypeEnum : byte
	{
		ISP_NONE, ISP_ISI, ISP_VER, ISP_TINY, ISP_SMALL, ISP_STA, ISP_SCH, ISP_SFP, ISP_SCC, ISP_CPP,
		ISP_ISM, ISP_MSO, ISP_III, ISP_MST, ISP_MTC, ISP_MOD, ISP_VTN, ISP_RST, ISP_NCN, ISP_CNL,
		ISP_CPR, ISP_NPL, ISP_PLP, ISP_PLL, ISP_LAP, ISP_SPX, ISP_PIT, ISP_PSF, ISP_PLA, ISP_CCH,
		ISP_PEN, ISP_TOC, ISP_FLG, ISP_PFL, ISP_FIN, ISP_RES, ISP_REO, ISP_NLP, ISP_MCI, ISP_MSX,
		ISP_MSL, ISP_CRS, ISP_BFN,
		ISP_BTN = 45, ISP_BTC, ISP_BTT
	}

	/// <summary>
	/// SubT of an IS_TINY
	/// </summary>
	public enum IS_TINYTypeEnum : byte
	{
		TINY_NONE = 0	// keep alive
	}

	/// <summary>
	/// SubT of an IS_BFN
	/// </summary>
	public enum IS_BFNTypeEnum : byte
	{
		BFN_DEL_BTN = 0,	// delete one button (ClickID)
		BFN_CLEAR = 1		// delete all buttons of this InSim program
	}

	/// <summary>
	/// Flags of an IS_ISI
	/// </summary>
	[Flags]
	public enum IS_ISIFlagsEnum : ushort
	{
		IS_ISF_LOCAL = 4	// guest or single player program
	}

	/// <summary>
	/// BStyle of an IS_BTN, flags to combine
	/// </summary>
	[Flags]
	public enum ButtonStyleFlagsEnum : byte
	{
		ISB_C1 = 1,
		ISB_LIGHT = 16,
		ISB_DARK = 32
	}
}
