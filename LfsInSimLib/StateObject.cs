namespace LfsInSimLib
{
	/// <summary>
	/// Buffers of IsTcpSocket's receive loop: the header of the next packet, then the whole packet
	/// </summary>
	public class StateObject
	{
		public byte[] initBuf = new byte[4];
		public byte[] messageBuf;
		/// <summary>
		/// Bytes of the packet read so far, as TCP may hand it over in pieces
		/// </summary>
		public int read;
	}
}
