using System;

namespace QuadeRix
{

    
	/// <summary>
	/// Each Name-Value pair that is set in the parameters
	/// is stored as a NameValuePair. 
	/// </summary>
	internal sealed class NameValuePair : System.ICloneable
	{
        
        /// <summary>
		/// The name of the pair
		/// </summary>
		private TextBuffer2 name = new TextBuffer2();
        
		/// <summary>
		/// The value of the pair.
		/// </summary>
		private TextBuffer2 value = new TextBuffer2();
		
		/// <summary>
		/// The parameterless constructor leaves the name and value buffers freshly constructed,
		/// with no text loaded into them.
		/// </summary>
		public NameValuePair()
		{
		}
        
		/// <summary>
		/// The Constructor that sets the pair's
		/// Name and Value.
		/// </summary>
		/// <param name="name"> Name of the pair.</param>
		/// <param name="value"> Value of the pair.</param>
		public NameValuePair(string name, string value)
		{
			/* Encapsulate new Strings in a buffer */
			this.name.Set(name);
			this.value.Set(value);
		}

		/// <returns>
		/// the Name of the pair
		/// </returns>
		public string GetKey()
		{
			object text = name.GetText();
			return (string) text;
		}

		/// <returns>
		/// the Value of the pair
		/// </returns>
		public string GetValue()
		{
			object text = value.GetText();
			return (string) text;
		}

		/// <summary>
		/// Sets the Name of the pair.
		/// </summary>
		/// <param name="name"> Name to be set.</param>
		public void SetKey(string name)
		{
			this.name.Set(name);
		}

		/// <summary>
		/// Sets the Value of the pair.
		/// </summary>
		/// <param name="value"> Value to be set.</param>
		public void SetValue(string value)
		{
			this.value.Set(value);
		}

		/// <summary>
		/// Clones the pair.
		/// </summary>
		/// <returns>
		/// A clone of the pair.
		/// </returns>
		public object Clone()
		{
			// This is a shallow copy, so the clone shares both buffers with the original; SetKey
			// or SetValue on one changes the other.
			object copy = MemberwiseClone();
			return (object) copy;
		}
	}
}
