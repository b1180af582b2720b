/*
 * Filters names for Gn. cR accepts a name only when the GC built from directory.GM() and the name
 * passes Gj, and WG.Gp then accepts the name against the pattern. The pattern stays '*' unless a
 * mask is given.
 */
using System;
using System.Windows.Forms;
using MelmeTro;
using nsoftware.Sys.Internal.Public;
using MelmeTro.Net.AnyMsg;

namespace shared30f
{
	internal sealed class IId : Gn
	{
		private je.hl _pattern;
		public IId()
		{
			_pattern = new je.hl();
			_pattern.X = (string) "*";
		}
		public IId(string mask)
		{
			_pattern = new je.hl();
			_pattern.X = (string) "*";
			_pattern.X = (string) mask;
		}
		public bool cR(GC directory, string name)
		{
			GC entry = new GC(directory.GM(), name);
			bool result = entry.Gj() && WG.Gp(name, _pattern.X);
			return result;
		}

		internal static void I<T0>(T0 control, bool enabled, short check1, short check2) where T0 : System.Windows.Forms.Control
		{
			control.Enabled = enabled;
		}
	}
}
