using QuadeRix;

namespace QuadeRix {
	internal class BusConnection8:SqliteException {
		/// <summary>
		/// Every constructor only forwards its arguments to SqliteException.
		/// </summary>
		public BusConnection8(int code):base(code) {
		}

		public BusConnection8(int code, string message):base(code, message) {
		}

		public BusConnection8(string message):base(message) {
		}
	}
}
