using System.Runtime.InteropServices;

using LfsInSimLib.IS_Enums;

namespace LfsInSimLib
{
	/// <summary>
	/// The first four bytes every InSim packet starts with
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class Header
	{
		public byte Size;
		public PacketTypeEnum Type;
		public byte ReqI;
		public byte Data;

		public Header()
		{
		}

		/// <summary>
		/// A packet that is no more than this header
		/// </summary>
		protected Header(PacketTypeEnum type)
		{
			Size = 4;
			Type = type;
		}
	}
}
