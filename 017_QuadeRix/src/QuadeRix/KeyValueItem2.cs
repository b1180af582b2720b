/*
 * Holds a name and a value plus an enabled flag. The parameterless constructor gives empty strings
 * and enabled true, and the two-argument constructor defaults enabled to true.
 */
#define EXP
using System.Text;
using System.Runtime.InteropServices;
using QuadeRix;
using MelmeTro;

namespace QuadeRix {
	internal sealed class KeyValueItem2 : EdiNodeBase {
		private string name = "";
		private string value = "";
		private bool enabled = true;

		public KeyValueItem2() : this("", "", true) {
		}

		public KeyValueItem2(string name, string value) : this(name, value, true) {
		}

		public KeyValueItem2(string name, string value, bool enabled) {
			this.name = name;
			this.value = value;
			this.enabled = enabled;
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return value;
		}


		public bool GetEnabled() {
			return enabled;
		}

		public void SetName(string name) {
			this.name = name;
		}

		public void SetValue(string value) {
			this.value = value;
		}

		public void SetEnabled(bool enabled) {
			this.enabled = enabled;
		}


		/// <summary>
		/// MemberwiseClone copies the fields shallowly; the strings are immutable, so changing one
		/// copy through the setters leaves the other unchanged.
		/// </summary>
		public override object Clone() {
			object ret1;
			ret1 = MemberwiseClone();
			return ret1;
		}

		/// <summary>
		/// Wraps a single StringBuilder; its layout is left to the runtime.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct TextAccumulator {
			internal StringBuilder buffer;
		}
	}
}
