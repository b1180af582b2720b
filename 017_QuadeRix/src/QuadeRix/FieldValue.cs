using System;

namespace QuadeRix
{
	/// <summary>
	/// FieldValue holds a named value together with its data type.
	/// </summary>
	internal sealed class FieldValue : System.ICloneable
	{
		/* Data type indexes */

		public const int StringTypeIndex = 0;
		public const int NumberTypeIndex = 1;
		public const int BinaryTypeIndex = 2;
		/* Data type names */
		public const string StringTypeName = "String";
		public const string NumberTypeName = "Number";
		public const string BinaryTypeName = "Binary";
		private TextBuffer2 name;

		private TextBuffer2 valueText;
		private MacData.MacState typeState;

		/* Constructors */ 
		
		public FieldValue()
		{
			typeState = new MacData.MacState();
            name = new TextBuffer2();
			valueText = new TextBuffer2();
			name.Reset();
			valueText.Reset();
			int initial = 0;
            typeState.Count = initial;
		}

		/* Accessors */ 
		
		/// <returns>
		/// the Name property's value
		/// </returns>
		public string GetName()
		{
			object text = name.GetText();
			return (string) text;
		}

		/// <returns>
		/// the data type index.
		/// </returns>
		public int GetDataType()
		{
			int type = typeState.Count;
			return (int) type;
		}

		/// <returns>
		/// the Value property's value data in a String.
		/// </returns>
		public string GetValueText()
		{
			object text = valueText.GetText();
			return (string) text;
		}
		
		/// <summary>
        /// Sets the Name property value.
		/// </summary>
		public void SetName(string value)
		{
			name.Set(value);
		}
		
		/// <summary>
		/// Sets the Type property value.
		/// </summary>
		public void SetDataType(int type)
		{
			FieldValue target = this;
			int value = type;
			target.typeState.Count = value;
		}
		
		/// <summary>
		/// Sets the Value property value.
		/// </summary>
		public void SetValueText(string value)
		{
			valueText.Set(value);
		}

		/* Public Helper Methods */

		/// <summary>
		/// Converts the data type index into its corresponding String form.
		/// </summary>
		public static string GetTypeName(int index)
		{
			object typeName;
			int type = index;
			// Out-of-range indexes are named "String", so a bad type index is sent as String and
			// is not rejected.
			switch(type)
			{
				case StringTypeIndex:
				{
					typeName = StringTypeName;
					break;
				}
				case NumberTypeIndex:
				{
					typeName = NumberTypeName;
					break;
				}
				case BinaryTypeIndex:
				{
					typeName = BinaryTypeName;
					break;
				}
				default:
				{
					typeName = StringTypeName;
					break;
				}
			}
			return (string) typeName;
		}

		/// <summary>
		/// Returns the data type index of the String passed in.
		/// </summary>
		public static int GetTypeIndex(string typeName)
		{
			object text = new TextBuffer2();
            ((TextBuffer2) text).Set(typeName);
			if(((TextBuffer2) text).dn(StringTypeName))
			{
				return (int) StringTypeIndex;
			}
			
			if(((TextBuffer2) text).dn(NumberTypeName))
			{
				return (int) NumberTypeIndex;
			}
			
			if(((TextBuffer2) text).dn(BinaryTypeName))
			{
				return (int) BinaryTypeIndex;
			}
			// An unrecognised type name maps to the String index.
			return StringTypeIndex;
		}

		/// <summary>
		/// Returns the clone
		/// </summary>
		public object Clone()
		{
			// This is a shallow copy, so the name and value buffers are shared with the original
			// and a setter on either object changes both.
			object copy = MemberwiseClone();
			return (object) copy;
		}
	}
}
