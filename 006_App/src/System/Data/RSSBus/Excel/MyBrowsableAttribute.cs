/*
 * Property attribute carrying a single integer, NamedInt, which can be set by name where the
 * attribute is applied and defaults to 0.
 */
using System;

namespace System.Data.RSSBus.Excel{
	/*
	* System.Data.RSSBus.Excel.MyBrowsableAttribute
	*/
	[AttributeUsageAttribute(AttributeTargets.Property, AllowMultiple=false, Inherited=false)]
    public sealed class MyBrowsableAttribute : Attribute{
		
		private int namedInt;

		public MyBrowsableAttribute() {
		}
		public int NamedInt{
            get { return this.namedInt; }
            set { this.namedInt = value; }
        }
	}
}
