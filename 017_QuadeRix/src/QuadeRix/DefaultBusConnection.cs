/*
 * Defines a SqliteException subclass whose constructors forward their arguments to the matching
 * base constructors.
 */
using QuadeRix;

namespace QuadeRix {
	internal class DefaultBusConnection:SqliteException {
		/// <summary>
		/// With no arguments, code 0 is passed to the base.
		/// </summary>
		public DefaultBusConnection():base(0) {
		}

		public DefaultBusConnection(int code):base(code) {
		}

		public DefaultBusConnection(int code, string message):base(code, message) {
		}

		public DefaultBusConnection(string message):base(message) {
		}
	}
}
