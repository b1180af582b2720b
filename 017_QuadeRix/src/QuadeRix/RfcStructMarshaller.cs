using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>
	/// Copies the structures SapRfcNative hands to the classic RFC library to and from the bytes
	/// of their native layout, so they can be placed in a native block and read back after the
	/// call. Arrays are laid out element after element.
	/// </summary>
	internal static class RfcStructMarshaller
	{
		/// <summary>The length of a capture; the last two arguments are not used.</summary>
		internal static int f<T0>(T0 capture, int key1, int key2) where T0 : class
		{
			return ((System.Text.RegularExpressions.Capture)(object)capture).Length;
		}

		/// <summary>Sets a socket option to the given bytes; the last two arguments are not used.</summary>
		internal static void i<T0>(T0 socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, byte[] value, char key1, int key2) where T0 : class
		{
			((System.Net.Sockets.Socket)(object)socket).SetSocketOption(level, name, value);
		}

		private static byte[] ToBytes(object value)
		{
			int size = Marshal.SizeOf(value);
			IntPtr block = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(value, block, false);
				byte[] bytes = new byte[size];
				Marshal.Copy(block, bytes, 0, size);
				return bytes;
			}
			finally
			{
				Marshal.FreeHGlobal(block);
			}
		}

		private static T FromBytes<T>(byte[] bytes, int offset) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			IntPtr block = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(bytes, offset, block, size);
				return (T)Marshal.PtrToStructure(block, typeof(T));
			}
			finally
			{
				Marshal.FreeHGlobal(block);
			}
		}

		private static byte[] ArrayToBytes<T>(T[] items) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = new byte[size * items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				Array.Copy(ToBytes(items[i]), 0, bytes, i * size, size);
			}
			return bytes;
		}

		private static void ArrayFromBytes<T>(byte[] bytes, T[] items) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			for (int i = 0; i < items.Length && (i + 1) * size <= bytes.Length; i++)
			{
				items[i] = FromBytes<T>(bytes, i * size);
			}
		}

		public static byte[] ErrorInfoToBytes(NativeApi.ClassicErrorInfo error, bool unicode)
		{
			return ToBytes(error);
		}

		public static void ErrorInfoFromBytes(byte[] bytes, ref NativeApi.ClassicErrorInfo error, bool unicode)
		{
			error = FromBytes<NativeApi.ClassicErrorInfo>(bytes, 0);
		}

		public static byte[] CallInfoToBytes(NativeApi.ClassicCallInfo callInfo, bool unicode)
		{
			return ToBytes(callInfo);
		}

		public static void CallInfoFromBytes(byte[] bytes, ref NativeApi.ClassicCallInfo callInfo, bool unicode)
		{
			callInfo = FromBytes<NativeApi.ClassicCallInfo>(bytes, 0);
		}

		public static byte[] AttributesToBytes(NativeApi.ClassicAttributes attributes, bool unicode)
		{
			return ToBytes(attributes);
		}

		public static void AttributesFromBytes(byte[] bytes, ref NativeApi.ClassicAttributes attributes, bool unicode)
		{
			attributes = FromBytes<NativeApi.ClassicAttributes>(bytes, 0);
		}

		public static byte[] ParametersToBytes(NativeApi.ParamDesc[] parameters)
		{
			return ArrayToBytes(parameters);
		}

		public static void ParametersFromBytes(byte[] bytes, ref NativeApi.ParamDesc[] parameters)
		{
			ArrayFromBytes(bytes, parameters);
		}

		public static byte[] TablesToBytes(NativeApi.TableDesc[] tables)
		{
			return ArrayToBytes(tables);
		}

		public static void TablesFromBytes(byte[] bytes, ref NativeApi.TableDesc[] tables)
		{
			ArrayFromBytes(bytes, tables);
		}
	}
}
