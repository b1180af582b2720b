/*
 * Creates a new ExcelQueryItem on each CreateResult call.
 */
using MelmeTro.ExceladoOps;

namespace App.Metadata {
	internal sealed class ExcelQueryItemFactory : ExecutorBase {
		public override ConditionValidatorBase CreateResult() {
			return new ExcelQueryItem();
		}
	}
}
