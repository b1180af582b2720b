/*
 * Wraps a security credentials handle and frees it through SecurityBase.FreeCredentialsHandle at
 * most once, from either Dispose or the finalizer. Configure stores a set of settings that
 * MatchesSettings later compares with a candidate set, so a caller can tell whether a wrapper was
 * set up the same way. Equals compares the two halves of the wrapped handle. Two static helpers
 * forward to DateTime.ParseExact and Stream.ReadByte.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
	sealed internal class SecurityHandleWrapper : IDisposable
	{
		/// <summary>
		/// Both generic arguments are cast through object, so anything other than a string and an
		/// IFormatProvider throws InvalidCastException.
		/// </summary>
		internal static System.DateTime ParseDate<T0, T1>(T0 a, string[] formats, T1 provider, System.Globalization.DateTimeStyles styles, char c, char d) where T0 : class where T1 : class { return System.DateTime.ParseExact((string)(object)a, formats, (System.IFormatProvider)(object)provider, styles); }

		/// <summary>
		/// Returns the next byte as 0 to 255, or -1 at end of stream.
		/// </summary>
		internal static int ReadStreamValue<T0>(T0 a, char c, int d) where T0 : System.IO.Stream { return a.ReadByte(); }

		private SecHandle handle = null;
		private bool disposed = false;
		private static class Aes256Decryptor { internal sealed class DecryptState { internal int Offset; internal bool IsDone; internal IntPtr Handle; } }
		private Aes256Decryptor.DecryptState state = new Aes256Decryptor.DecryptState();
		private bool firstFlag;
		private bool secondFlag;
		private int number;
		private string firstText;
		private string secondText;

		public SecurityHandleWrapper(SecHandle value) => handle = value;
		/// <summary>
		/// Release frees the handle whatever the flag, so the finalizer frees it if Dispose never
		/// ran.
		/// </summary>
		~SecurityHandleWrapper() => Release(false);

		public SecHandle GetHandle() => handle as SecHandle;

		public void Dispose()
		{
			Release();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Any exception from the native free is swallowed, the handle is nulled either way, and
		/// disposed is set even when the handle was already null.
		/// </summary>
		private void Release(bool disposing = true)
		{
			if (!disposed && handle != null)
			{
				try
				{
					SecurityBase.FreeCredentialsHandle(handle);
				}
				catch
				{ }
				finally { handle = null; }
			}
			disposed = true;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is SecurityHandleWrapper))
				return false;
			else
			{
				var other = (SecurityHandleWrapper)obj;
				// A wrapper with a null handle is equal to no wrapper, itself included.
				return handle != null && other.GetHandle() != null && handle.dwLower == other.GetHandle().dwLower && handle.dwUpper == other.GetHandle().dwUpper;
			}
		}

		public override int GetHashCode() => base.GetHashCode();

		public void Configure(int offset, bool flag1, bool flag2, bool isDone, int value, string text1, string text2, IntPtr handlePointer)
		{
			state.Offset = offset;
			firstFlag = flag1;
			secondFlag = flag2;
			state.IsDone = isDone;
			number = value;
			firstText = text1;
			secondText = text2;
			state.Handle = handlePointer;
		}

		/// <summary>
		/// Each text matches when both are null; a stored null against a non-null candidate fails.
		/// </summary>
		public bool MatchesSettings(int offset, bool flag1, bool flag2, bool isDone, int value, string text1, string text2, IntPtr handlePointer) => state.Offset == offset && firstFlag == flag1 && secondFlag == flag2 && state.IsDone == isDone && number == value && ((firstText == null && text1 == null) || (firstText != null && NodeLocation.MatchesText<string, string>(firstText, text1, 417, 'ƞ'))) && ((secondText == null && text2 == null) || (secondText != null && NodeLocation.MatchesText<string, string>(secondText, text2, 267, 'Ĵ'))) && HandleComparer.ComparePointers(state.Handle, handlePointer, 484, 387);
	}
}
