/*
 * Holds a binding name, a key and a value type.
 */
using System;

namespace App.Metadata
{
	internal sealed class Binding
	{
		public String BindingName = null;
		public String Key = null;
		public System.Type ValueType = null;
	}
}
