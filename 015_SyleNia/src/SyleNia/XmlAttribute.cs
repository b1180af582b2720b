/*
 * Stores an attribute value and a prefix, and keeps its enabled state in the inherited IsChunked
 * flag. The value lives in the Payload of a Transcoder.Holder field, which every accessor reads or
 * writes. Equals handles string arguments by one of two paths, chosen by where ':' is found, and
 * falls back to the base comparison otherwise. ToString emits the prefix part after a colon, then
 * the value in double quotes after an equals sign.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using SyleNia;
using MelmeTro;
using MelmeTro.AppServer;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Configuration.Install;
using System.ServiceProcess;


namespace SyleNia
{
	internal sealed class XmlAttribute : RequestState
	{
		private string prefix;

		/// <summary>
		/// Every value read, write, comparison and rendering goes through this holder's Payload.
		/// </summary>
		private Transcoder.Holder valueHolder;

		// ----------------------[.ctor-bridges]----------------------
		public XmlAttribute() : this("", "")
		{
			
		}

		public XmlAttribute(string value, string prefixText)
		{
			XmlAttribute attribute = this;
			object boxedValue = (object)value;
			attribute.valueHolder.Payload = (string)boxedValue;
			prefix = prefixText;
		}

		// ----------------------[methods]----------------------
		// methods 
		public string GetValue()
		{
			object boxedValue = (object)valueHolder.Payload;
			return boxedValue as string;
		}

		public string GetRuntimeName()
		{
			object boxedPrefix = (object)prefix;
			return (string)boxedPrefix;
		}

		/// <summary>
		/// There is no separate enabled field, so this getter and SetEnabled share state with
		/// anything else that uses IsChunked.
		/// </summary>
		public bool GetEnabled()
		{
			return IsChunked;
		}

		public void SetValue(string value)
		{
			XmlAttribute attribute = this;
			System.IComparable<string> comparable = (string)value;
			attribute.valueHolder.Payload = (string)(object)comparable;
		}

		public void SetPrefix(string value)
		{
			prefix = value;
		}

		public void SetEnabled(bool value)
		{
			IsChunked = value;
		}


		public override bool Equals(object obj)
		{
			bool flag;
			IEnumerable<char> enumerable;
			if (!(obj is string))
				flag = base.Equals(obj);
			else
			{
				enumerable = (string)obj;
				// The prefixed path runs only when the ':' lookup returns above zero; zero or
				// lower compares the string straight against the payload.
				if (!(SerializerList.FindIndex<string>((string)obj, ':', 802, 809) > 0))
				{
					flag = ((string)(object)enumerable).Equals(valueHolder.Payload);
				}
				else
				{
					// Both sides start with this instance's prefix and a colon; the argument is
					// added whole, so any prefix it carries stays in.
					flag = OidMatcher.E<string, string>(WideKeyCipher.ConcatThree<string, string, string>(prefix, ":", (object)enumerable.ToString(), 398, '\u01C1'), WideKeyCipher.ConcatThree<string, string, string>(prefix, ":", valueHolder.Payload, 356, '\u012B'), 886, 791);
				}
			}
			return flag;
		}

		public override int GetHashCode()
		{
			int num = base.GetHashCode();
			return num;
		}

		public override string ToString()
		{
			StringBuilderWrapper builder = new StringBuilderWrapper();
			builder.AppendString("");
			object obj;
			// The prefix part is added only when OidMatcher.E returns false for the prefix and an
			// empty string.
			if (!OidMatcher.E<string, string>(prefix, "", 384, 481))
			{
				builder.AppendString(DsaKeyBase.JoinStrings<string, string>(":", prefix, 931, '\u0397'));
			}
			builder.AppendString(WideKeyCipher.ConcatThree<string, string, string>("=\"", valueHolder.Payload, "\"", 553, '\u0266'));
			obj = builder.ToString();
			return (string)obj;
		}

		public override object Clone()
		{
			object member;
			// MemberwiseClone copies each field as is, so reference-typed fields are shared with
			// the original.
			member = MemberwiseClone();
			return member;
		}

		public bool MatchesValue(string text)
		{
			return ByteArrayHelper.KO(valueHolder.Payload, text);
		}
	}
}
