using System;
using System.Xml.Serialization;

namespace MelmeTro
{
	/// <summary>
	/// Summary description for ConnectorAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ConnectorAttribute : Attribute
	{
        #region Private Properties
        /// <summary>
        /// Fields start as empty text rather than null, so a property the assembly never sets reads
        /// back as "" and callers can skip a null check.
        /// </summary>
        private string keywords = "";
		private string cURL = "";
		private string platforms = "";
		#endregion

		#region Public Properties
        /// <summary>
        /// Assembly keywords
        /// </summary>
        public string Keywords
		{
			get
			{
				return keywords;
			}
			set
			{
				keywords = value;
			}
		}
		/// <summary>
		/// Homepage of the assembly
		/// </summary>
		public string URL
		{
			get
			{
				return cURL;
			}
			// The setter stores the value unchecked, so null or malformed text is kept as given.
			set
			{
				cURL = value;
			}
		}
		/// <summary>
		/// Supported platforms
		/// </summary>
		public string Platforms
		{
			get
			{
				return platforms;
			}
			set
			{
				platforms = value;
			}
		}
		#endregion
	}

}
