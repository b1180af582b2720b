/*
 * Property attribute holding a comma-separated list of candidate values.
 * ExcelConnectionStringBuilderConverter.GetStandardValues splits this list to offer the property's
 * standard values.
 */
using System;

namespace System.Data.RSSBus.Excel{
	/*
	* System.Data.RSSBus.Excel.CandidateValueAttribute
	*
	* Class attribute for candidate configuration settings.
	*
	*/
	[AttributeUsageAttribute(AttributeTargets.Property, AllowMultiple=false, Inherited=false)]
    public sealed class CandidateValueAttribute : Attribute{
		//
		// private data members
		//
        private string value;

		public string Value {
            get { return this.value; }
        }

        public CandidateValueAttribute(string value) {
			this.value = value;
		} 
	}
}
