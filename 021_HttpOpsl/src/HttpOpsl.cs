/*
 * Defines plain data holders and thin static wrappers for the HttpOpsl program. StateBlock holds
 * ten integers and WordBlock holds sixteen unsigned words. The other classes group several of
 * these blocks as public fields, created on construction, so each holder owns fresh blocks unless
 * TripleState is handed existing ones. Each static helper forwards to a single platform or library
 * call: a directory check, TLS protocol selection, text reading, certificate lookup, date
 * arithmetic, reflection or an asynchronous web response. GetCertificateDetail is the one helper
 * that branches on its code arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
	/// <summary>
	/// Ten independent integer fields with no validation; the parameterless constructor leaves all
	/// of them zero.
	/// </summary>
	internal sealed class StateBlock
	{
		public int Seed;

		public int Offset;

		public int Length;

		public int Mode;

		public int Flags;

		public int Limit;

		public int Width;

		public int Depth;

		public int Step;

		public int Version;

		public StateBlock()
		{
		}

		public StateBlock(int seed, int offset, int length, int mode, int flags, int limit, int width, int depth, int step, int version)
		{
			Seed = seed;
			Offset = offset;
			Length = length;
			Mode = mode;
			Flags = flags;
			Limit = limit;
			Width = width;
			Depth = depth;
			Step = step;
			Version = version;
		}
	}

	internal sealed class SecurityHelpers
	{
		public long FirstTicks;

		public long SecondTicks;

		public long ThirdTicks;

		public long FourthTicks;

		public long FifthTicks;

		public long SixthTicks;

		public long SeventhTicks;

		public long EighthTicks;

		public long NinthTicks;

		public long TenthTicks;

		public SecurityHelpers()
		{
		}

		/// <summary>
		/// The path is cast through object to string, so a T0 other than string throws
		/// InvalidCastException, and a null path makes Directory.Exists return false.
		/// </summary>
		internal static bool PathExists<T0>(T0 path, short code1, char code2) where T0 : class
		{
			return Directory.Exists((string)(object)path);
		}

		/// <summary>
		/// ServicePointManager.SecurityProtocol applies to the whole AppDomain, so this affects
		/// every connection opened afterwards, not only one request.
		/// </summary>
		internal static void SetSecurityProtocol(SecurityProtocolType protocol, char code1, char code2)
		{
			ServicePointManager.SecurityProtocol = protocol;
		}
	}

	internal sealed class KeyState
	{
		public StateBlock PrimaryState = new StateBlock();

		public StateBlock SecondaryState = new StateBlock();

		public StateBlock TertiaryState = new StateBlock();

		internal sealed class KeyHolder
		{
			internal AsymmetricAlgorithm Key;

			internal int Index;

			internal KeyHolder()
			{
			}
		}
	}

	internal sealed class ChannelState
	{
		/// <summary>
		/// Static, so every ChannelState instance sees this one buffer; it stays null until some
		/// code assigns it.
		/// </summary>
		internal static byte[] SharedBuffer;

		public StateBlock HeaderState = new StateBlock();

		public StateBlock PayloadState = new StateBlock();

		public StateBlock FooterState = new StateBlock();

		public StateBlock TrailerState = new StateBlock();
	}

	internal sealed class ProbeState
	{
		public StateBlock AlphaState = new StateBlock();

		public StateBlock BetaState = new StateBlock();

		public StateBlock GammaState = new StateBlock();

		public StateBlock DeltaState = new StateBlock();
	}

	internal sealed class TripleState
	{
		public StateBlock First;

		public StateBlock Second;

		public StateBlock Third;

		/// <summary>
		/// The parameterless form gives each TripleState three new blocks. The other constructor
		/// stores the given references, so a change made through one holder shows in any other
		/// holder that shares the block.
		/// </summary>
		public TripleState()
		{
			First = new StateBlock();
			Second = new StateBlock();
			Third = new StateBlock();
		}

		public TripleState(StateBlock first, StateBlock second, StateBlock third)
		{
			First = first;
			Second = second;
			Third = third;
		}
	}

	internal sealed class BufferSet
	{
		public StateBlock HeadState = new StateBlock();

		public StateBlock BodyState = new StateBlock();

		public StateBlock TailState = new StateBlock();

		public StateBlock CacheState = new StateBlock();
	}

	/// <summary>
	/// Sixteen unsigned words, all zero after the parameterless constructor.
	/// </summary>
	internal sealed class WordBlock
	{
		public uint Word0;

		public uint Word1;

		public uint Word2;

		public uint Word3;

		public uint Word4;

		public uint Word5;

		public uint Word6;

		public uint Word7;

		public uint Word8;

		public uint Word9;

		public uint Word10;

		public uint Word11;

		public uint Word12;

		public uint Word13;

		public uint Word14;

		public uint Word15;

		public WordBlock()
		{
		}

		public WordBlock(uint word0, uint word1, uint word2, uint word3, uint word4, uint word5, uint word6, uint word7, uint word8, uint word9, uint word10, uint word11, uint word12, uint word13, uint word14, uint word15)
		{
			Word0 = word0;
			Word1 = word1;
			Word2 = word2;
			Word3 = word3;
			Word4 = word4;
			Word5 = word5;
			Word6 = word6;
			Word7 = word7;
			Word8 = word8;
			Word9 = word9;
			Word10 = word10;
			Word11 = word11;
			Word12 = word12;
			Word13 = word13;
			Word14 = word14;
			Word15 = word15;
		}

		/// <summary>
		/// ReadToEnd consumes the reader, so a second call on the same reader returns an empty
		/// string.
		/// </summary>
		internal static string ReadText<T0>(T0 reader, int code1, char code2) where T0 : TextReader
		{
			return reader.ReadToEnd();
		}

		internal static string GetCertificateDetail(IntPtr certificate, char code1, char code2)
		{
			IEnumerable<char> detail = null;
			// The XOR of the two codes, less 13, picks the field. Codes whose XOR is 13 give the
			// issuer, 14 gives the serial number, and any other pair leaves detail null.
			switch ((code1 ^ code2) - 13)
			{
			case 0:
				detail = CertLib.GetIssuer(certificate);
				break;
			case 1:
				detail = CertLib.GetSerialNumber(certificate);
				break;
			}
			// The as cast yields null both when no case matched and when the result is a character
			// sequence that is not a string.
			return detail as string;
		}
	}

	internal sealed class TimeHelpers
	{
		public WordBlock PrimaryBlock = new WordBlock();

		public WordBlock SecondaryBlock = new WordBlock();

		/// <summary>
		/// start is passed by ref but only read; DateTime is immutable, so the caller's value stays
		/// unchanged and the shifted time is the return value.
		/// </summary>
		internal static DateTime AddMilliseconds(ref DateTime start, double milliseconds, char code1, short code2)
		{
			return start.AddMilliseconds(milliseconds);
		}

		internal static TimeSpan Subtract(DateTime later, DateTime earlier, short code1, short code2)
		{
			// The span is negative when later precedes earlier.
			return later - earlier;
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime reorder these fields, so the struct cannot be
		/// marshalled to native code.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ArrayBundle
		{
			internal string[] Names;

			internal int[] Indices;

			internal int Count;

			internal int Size;
		}
	}

	internal sealed class TextHelpers
	{
		public WordBlock FirstBlock = new WordBlock();

		public WordBlock SecondBlock = new WordBlock();

		public WordBlock ThirdBlock = new WordBlock();

		public WordBlock FourthBlock = new WordBlock();

		public WordBlock FifthBlock = new WordBlock();

		public TextHelpers()
		{
		}

		internal static string GetNewLine(char code1, char code2)
		{
			return Environment.NewLine;
		}

		internal sealed class FileRecord
		{
			internal byte[] Data;

			internal int Length;

			internal string Name;

			internal string Path;

			internal string Value;

			internal bool IsValid;

			internal FileRecord()
			{
			}
		}
	}

	internal sealed class BytesHelpers
	{
		public WordBlock BlockA = new WordBlock();

		public WordBlock BlockB = new WordBlock();

		public WordBlock BlockC = new WordBlock();

		public WordBlock BlockD = new WordBlock();

		public WordBlock BlockE = new WordBlock();

		public BytesHelpers()
		{
		}

		/// <summary>
		/// BitConverter reads four bytes from offset in the machine's byte order and throws if
		/// fewer than four bytes remain.
		/// </summary>
		internal static uint ReadUInt32(byte[] data, int offset, char code1, char code2)
		{
			return BitConverter.ToUInt32(data, offset);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ConvertResult
		{
			internal BracketList Item;

			internal int Index;

			internal string Label;
		}
	}

	internal sealed class PropertyWriter
	{
		public WordBlock ValuesA = new WordBlock();

		public WordBlock ValuesB = new WordBlock();

		public WordBlock ValuesC = new WordBlock();

		/// <summary>
		/// target and value are boxed for PropertyInfo.SetValue. index must be null for a
		/// non-indexed property, and a value of the wrong type throws ArgumentException.
		/// </summary>
		internal static void SetPropertyValue<T0, T1, T2>(T1 property, T0 target, T2 value, object[] index, int code1, short code2) where T1 : PropertyInfo
		{
			property.SetValue((object)target, (object)value, index);
		}
	}

	internal sealed class KeyBlock
	{
		public PropertyWriter Writer = new PropertyWriter();

		public WordBlock Block = new WordBlock();

		internal sealed class ProcessFlags
		{
			internal int Count;

			internal bool Done;

			internal ProcessFlags()
			{
			}
		}
	}

	internal sealed class CertRequest
	{
		public int Rank;

		public uint Seed;

		public int Shift;

		public uint[] Table;

		public CertRequest(int rank, uint seed, int shift, uint[] table)
		{
			Rank = rank;
			Seed = seed;
			Shift = shift;
			Table = table;
		}

		/// <summary>
		/// EndGetResponse needs the IAsyncResult from this same request's BeginGetResponse. It
		/// blocks until the response arrives and rethrows any failure, typically as WebException.
		/// </summary>
		internal static WebResponse CompleteRequest<T0, T1>(T0 request, T1 result, int code1, short code2) where T0 : WebRequest where T1 : IAsyncResult
		{
			return request.EndGetResponse(result);
		}

		/// <summary>
		/// The library's success flag is returned unchanged.
		/// </summary>
		internal static bool DeleteStoredCertificate(IntPtr certificate, int code1, short code2)
		{
			return WinSSL.CertDeleteCertificateFromStore(certificate);
		}

		internal sealed class ItemHolder
		{
			internal int[] Items;

			internal ItemHolder()
			{
			}
		}
	}
}
