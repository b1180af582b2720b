/*
 * Filters names for Gn. cR needs entry.Gp() on the GC built from directory.GM() and the name, plus
 * WG.Gp on the name and the pattern, which defaults to '*'. The && skips WG.Gp whenever the first
 * test fails.
 */
using System;
using System.Windows.Forms;
using MelmeTro;
using nsoftware.Sys.Internal.Public;
using MelmeTro.Net.AnyMsg;

namespace shared30f
{
	internal sealed class IIs : Gn
	{
		private je.hl _pattern;
		public IIs()
		{
			_pattern = new je.hl();
			_pattern.X = (string) "*";
		}
		public IIs(string mask)
		{
			_pattern = new je.hl();
			_pattern.X = (string) "*";
			_pattern.X = (string) mask;
		}
		public bool cR(GC directory, string name)
		{
			GC entry = new GC(directory.GM(), name);
			bool result = entry.Gp() && WG.Gp(name, _pattern.X);
			return result;
		}

		internal static void y<T0>(T0 button, DialogResult result, short check1, char check2) where T0 : Button
		{
			button.DialogResult = result;
		}

		/// <summary>
		/// Returns the chars decoded from count bytes of bytes, starting at index.
		/// </summary>
		internal static char[] p<T0>(T0 encoding, byte[] bytes, int index, int count, char check1, short check2) where T0 : System.Text.Encoding
		{
			return encoding.GetChars(bytes, index, count);
		}
	}
}
