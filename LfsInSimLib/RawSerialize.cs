using System;
using System.Runtime.InteropServices;

namespace LfsInSimLib
{
	/// <summary>
	/// Turns a packet into the bytes of its layout and back
	/// </summary>
	public class RawSerialize
	{
		public static byte[] Serialize(object anyObject)
		{
			byte[] rawData = new byte[Marshal.SizeOf(anyObject)];
			GCHandle handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(anyObject, handle.AddrOfPinnedObject(), false);
			}
			finally
			{
				handle.Free();
			}
			return rawData;
		}

		/// <summary>
		/// Bytes missing at the end (a shorter packet than the layout) are read as 0.
		/// </summary>
		public static object Deserialize(byte[] rawData, Type anyType)
		{
			byte[] buffer = new byte[Marshal.SizeOf(anyType)];
			Array.Copy(rawData, buffer, Math.Min(rawData.Length, buffer.Length));
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), anyType);
			}
			finally
			{
				handle.Free();
			}
		}
	}
}
