namespace App.Archiving {

	/// <summary>Represents a constant or a parameter reference.</summary>
	internal sealed class OperandNode : ExpressionNode {

		public OperandNode(int index, string text) {
			Index = index;
			this.text = text;
		}

		/// <summary>
		/// Returns the value of this expression.
		/// </summary>
		/// <param name="parameters">the parameter values, one for
		/// each @p reference in the expression.</param>
		/// <returns>a numeric value of this expression.</returns>
		protected internal override object Evaluate(string[] parameters) {
			try {
				// "@pN" refers to parameters[N-1]; without parameters or with a bad index the
				// reference fails with an exception.
				if (this.text.StartsWith("@p")) {
					string ptext = App.Data.Sql.EncodingHelper.SubstringFrom(this.text, 2);
					int index = ExpressionUtil.ToInt(ptext, -1) - 1;
					if (parameters != null && parameters.Length > 0 && index > -1) {
						return ExpressionUtil.ParseDouble(parameters[index], 0);
					}
				} else {
					// Literals, including the "1"/"0" produced for true/false, are parsed as
					// doubles; parse failures are reported with this node's position.
					return ExpressionUtil.ParseDouble(this.text, 0);
				}
			} catch (System.Exception) {
			}
			throw new ExpressionException(Index, "Unable to convert the value [" + this.text + "] to double.");
		}

		private string text;

		public override int GetIndex() {
			return Index;
		}

		internal int Index;
	}
}
