using System;
using System.Runtime.InteropServices;
using System.Text;

namespace velnotec.mimeRia
{
	/// <summary>
	/// Conversions between the packed message structs and their byte images, and of the
	/// byte fields the devices use (MAC, zero-terminated strings).
	/// </summary>
	public static class Convert
	{
		public static byte[] ToArray(object aStruct)
		{
			int size = Marshal.SizeOf(aStruct);
			byte[] result = new byte[size];
			IntPtr ptr = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(aStruct, ptr, false);
				Marshal.Copy(ptr, result, 0, size);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
			return result;
		}

		/// <summary>
		/// Throws when the buffer is shorter than the struct; longer buffers are cut.
		/// </summary>
		public static object ToObject(byte[] aBuffer, Type aType)
		{
			int size = Marshal.SizeOf(aType);
			if (aBuffer == null || aBuffer.Length < size)
				throw new ArgumentException(String.Format("{0} bytes received, {1} needs {2}",
					aBuffer == null ? 0 : aBuffer.Length, aType.Name, size));
			IntPtr ptr = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(aBuffer, 0, ptr, size);
				return Marshal.PtrToStructure(ptr, aType);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
		}

		/// <summary>
		/// The 6 MAC bytes as one number, first byte highest.
		/// </summary>
		public static ulong MAC(byte[] aMac)
		{
			ulong result = 0;
			for (int i = 0; i < aMac.Length && i < 6; i++)
				result = (result << 8) | aMac[i];
			return result;
		}

		public static string ToHexString(byte[] aData)
		{
			return BitConverter.ToString(aData).Replace('-', ' ') + " ";
		}

		/// <summary>
		/// A zero-terminated byte field as a string.
		/// </summary>
		public static string ToString(byte[] aData)
		{
			if (aData == null)
				return "";
			int len = Array.IndexOf(aData, (byte)0);
			return Encoding.Default.GetString(aData, 0, len < 0 ? aData.Length : len);
		}

		/// <summary>
		/// A string as a zero-terminated byte field of aLength bytes.
		/// </summary>
		public static byte[] ToByte(string aText, int aLength)
		{
			byte[] result = new byte[aLength];
			byte[] text = Encoding.Default.GetBytes(aText ?? "");
			Array.Copy(text, result, Math.Min(text.Length, aLength - 1));
			return result;
		}
	}
}
