using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// Holds the custom user data settings.
	/// </summary>
	internal sealed class UserDataSettings : System.ICloneable
	{
		/* Setting indexes and names */

		/// <summary>
		/// Index of the custom user data setting.
		/// </summary>
		public const int CustomUserDataIndex = 0;

		/// <summary>
		/// Index of the enabled setting.
		/// </summary>
		public const int EnabledIndex = 1;

		/// <summary>
		/// Index of the token setting.
		/// </summary>
		public const int TokenIndex = 2;
		/// <summary>
		/// These names must stay equal to the strings that GetKeyName returns and that GetKeyIndex
		/// matches.
		/// </summary>
		public const string CustomUserDataName = "CustomUserData";
		public const string EnabledName = "Enabled";

		public const string TokenName = "Token";

		/* Private Fields */

		FileReadStream.NameRegistry settings = new FileReadStream.NameRegistry();


		/// <summary>
		/// Constructor that sets all fields to default settings
		/// </summary>
		public UserDataSettings()
		{
			settings.q = new TextBuffer2();
			settings.q.Reset();
			int initial = 0;
			settings.e = initial;
		}

		/// <returns>
		/// The state value.
		/// </returns>
		public int GetStateValue()
		{
			int state = settings.e;
			return (int) state;
		}

		/// <summary>
		/// Gets the data value.
		/// </summary>
		public string GetData()
		{
			object data = settings.q.GetText();
			return (string) data;
		}

		/// <summary>
		/// Sets the state value.
		/// </summary>
		public void SetStateValue(int state)
		{
			UserDataSettings target = this;
			int value = state;
			target.settings.e = value;
		}

		/// <summary>
		/// Sets the data value.
		/// </summary>
		public void SetData(string data)
		{
			settings.q.Set(data);
		}

		/* Public Helper Methods */

		/// <summary>
		/// Returns the name of the index passed in.
		/// </summary>
		public static string GetKeyName(int index)
		{
			string name;
			int key = index;
			switch(key)
			{
				case CustomUserDataIndex:
				{
					name = "CustomUserData";
					break;
				}
				case EnabledIndex:
				{
					name = "Enabled";
					break;
				}
				case TokenIndex:
				{
					name = "Token";
					break;	
				}
				// An unknown index maps to CustomUserData, so this method never fails and never
				// returns null.
				default:
				{
					name = "CustomUserData";
					break;
				}
			}
			return name;
		}

		/// <summary>
		/// Returns the index of the name passed in.
		/// </summary>
		public static int GetKeyIndex(string name)
		{
			object text = new TextBuffer2();
            ((TextBuffer2) text).Set(name);
			if(((TextBuffer2) text).dn("CustomUserData"))
			{
				return (int) CustomUserDataIndex;
			}
			
			if(((TextBuffer2) text).dn("Enabled"))
			{
				return (int) EnabledIndex;
			}
			
			if(((TextBuffer2) text).dn("Token"))
			{
				return (int) TokenIndex;
			}
			// A name matching none of the known names falls back to CustomUserData rather than
			// signalling an error.
			return CustomUserDataIndex;
		}

		/// <summary>
		/// Clones the settings object
		/// </summary>
		public object Clone()
		{
			// This is a shallow copy, so the clone shares the same data buffer; SetData on one
			// object changes the other as well.
			object copy = MemberwiseClone();
			return (object) copy;
		}

		/// <summary>
		/// Copies a file to another location.
		/// </summary>
		internal static void CopyFile<T0, T1>(T1 source, T0 destination, bool overwrite, short tag, char marker) where T0 : class where T1 : class
		{
			System.IO.File.Copy((string)(object)source, (string)(object)destination, overwrite);
		}

		/// <summary>
		/// Returns the keys of the given hashtable.
		/// </summary>
		internal static System.Collections.ICollection GetHashtableKeys<T0>(T0 table, char marker, short tag) where T0 : System.Collections.Hashtable
		{
			return table.Keys;
		}
	}
}
