using System;
using System.Collections;
using System.Web;

using Formattersu;

namespace MelmeTro.Formatters
{
	public abstract class SingleValueNotNullFormatter
	{
		public abstract string Format(string aval, string[] param);

		/// <summary>
		/// Accepts exactly one non-null value; both wrong cases and any failure inside Format are
		/// rethrown as RSBException with this formatter's name.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			try
			{
				if (aval.Length > 1)
				{
					throw new RSBException(Formattersu.FormatUtil.OT(this), "This formatter accepts only single valued attributes.");
				}
				else if (aval.Length < 1 || aval[0] == null)
				{
					throw new RSBException(Formattersu.FormatUtil.OT(this), "The attribute does not exist. This formatter cannot be called with nonexistent attributes.");
				}
				else
				{
					return this.Format(aval[0], param);
				}
			}
			catch (Exception e)
			{
				throw new RSBException(Formattersu.FormatUtil.OT(this), Formattersu.FormatUtil.OX(e));
			}
		}

		internal static bool ContainsItem<T0, T1>(T0 list, T1 item, int key, short check) where T0 : ArrayList
		{
			return list.Contains(item);
		}

	}
}
