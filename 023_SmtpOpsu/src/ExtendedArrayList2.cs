using System;
using System.Collections;
using System.Text;

namespace SmtpOpsu
{
	public class ExtendedArrayList2 : ArrayList
	{
		internal static object UriToString<T0>(T0 a, int c, int d) where T0 : Uri { return a.ToString(); }

		public ExtendedArrayList2()
		{
		}

		public ExtendedArrayList2(ICollection c)
			: base(c)
		{
		}

		public int GetCount()
		{
			return Rc4Unsupported.CountItems<ArrayList>(this, 180, 193);
		}

		public virtual void InsertItem(object value, int pos)
		{
			base.Insert(pos, value);
		}

		public virtual void AddItem(object value)
		{
			base.Add(value);
		}

		public virtual void AddRange(ICollection c)
		{
			BlowfishDecryptor.AddAllItems<ArrayList, ICollection>(this, c, '\u0356', 844);
		}

		public virtual void Insert(int p, object ob)
		{
			InsertItem(ob, p);
		}

		public virtual void SetItemAt(int p, object ob)
		{
			InsertAt(ob, p);
		}

		public virtual void InsertAt(object o, int p)
		{
			EcKeyBase.SetListItem<object, ArrayList>(this, p, o, 'ƕ', 'ƿ');
		}

		public object GetItemAt(int p)
		{
			return BlowfishEncryptor.GetArrayListItem<ArrayList>(this, p, 310, 358);
		}

		public virtual bool ContainsItem(object o)
		{
			int num = SocketNativeHelper.IndexOfItem<ArrayList, object>(this, o, 222, 180);
			bool result = num != -1;
			if (result)
			{
				base.RemoveAt(SocketNativeHelper.IndexOfItem<ArrayList, object>(this, o, 773, 879));
			}
			return result;
		}

		internal virtual void RemoveAt(int n)
		{
			base.RemoveAt(n);
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append('[');
			int i = 0;
			for (; i < Count; i++)
			{
				if (i > 0)
				{
					builder.Append(", ");
				}
				builder.Append(GetItemAt(i));
			}
			builder.Append(']');
			return builder.ToString();
		}

		public override object Clone()
		{
			return new ExtendedArrayList2(this);
		}

		internal static string GetLocalPath<URI>(URI uri, int cUnused1, short cUnused2) where URI : Uri
		{
			return uri.LocalPath;
		}

		internal static nint FindCertificate<X509Cert>(nint store, X509Cert cert, byte[] oidB, bool indexOnly, short c1, char c2) where X509Cert : class
		{
			return nsoftware.Sys.Internal.Public.CertLib.FindCert(store, (string)(object)cert, oidB, indexOnly);
		}
	}
}
