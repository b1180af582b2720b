using QuadeRix;

namespace QuadeRix {
	internal class BusConnection8:ConnectionBase6 {
		/// <summary>
		/// Every constructor only forwards its arguments to ConnectionBase6.
		/// </summary>
		public BusConnection8(int code):base(code) {
		}

		public BusConnection8(int code, string message):base(code, message) {
		}

		public BusConnection8(string message):base(message) {
		}
	}
}
