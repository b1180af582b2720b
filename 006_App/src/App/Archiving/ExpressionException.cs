/*
 * Carries an error message and a position in the expression text, where -1 means Parse should
 * supply the position.
 */
using System;
namespace App.Archiving {
	internal sealed class ExpressionException: Exception {
		private int position;

		public ExpressionException(int position, string message): base(message){
			this.position = position;
		}

		public int GetPosition() {
			return this.position;
		}

		public void SetPosition(int position) {
			this.position = position;
		}
	}
}
