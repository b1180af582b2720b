/*
 * Signals that a ListReader was asked for an element past its end.
 */
using System;

namespace HttpOpsl {
	internal sealed class EndOfSequenceException:Exception {
		internal EndOfSequenceException():base("No more elements.") {
		}
	}
}
