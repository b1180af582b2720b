/*
 * Adapts CriteriaAttributeProvider to ConditionValidatorBase: ListAttrs and GetAttr forward to one
 * static provider instance shared by every ExcelQueryItem.
 */
using MelmeTro;

namespace MelmeTro {
    namespace ExceladoOps {
		public class ExcelQueryItem : App.Metadata.ConditionValidatorBase {
			private static App.Metadata.CriteriaAttributeProvider impl = new App.Metadata.CriteriaAttributeProvider();

			public override App.Metadata.ItemList<string> ListAttrs() {
				return impl.ListAttrs();
			}
			public override string GetAttr(string name, App.Metadata.RsbItemCatalog qryContext) {
				return impl.GetAttr(name, qryContext);
			}
		}
    }
}
