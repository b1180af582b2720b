/*
 * Accepts only names for which RsbUtilities.TryGetNonEmpty returns ".xlsx"; it then holds an
 * ExcelTemplate and forwards GetRootKeyWord, ExecRSB and Reset to it unchanged.
 */
namespace QuadeRix
{
    using MelmeTro;

    internal sealed class RichTemplate : IResettable, IKeywordResolver
    {
        private SecretList.SecretHolder templateHolder;

        public RichTemplate(string excelTemplate, string tempTitle)
        {
            this.templateHolder = new SecretList.SecretHolder();
            this.templateHolder.Owner = null;
            string left = RsbUtilities.TryGetNonEmpty(excelTemplate);
            if (RsbUtilities.MatchesOrBothNull(left, ".xlsx"))
            {
                this.templateHolder.Owner = new ExcelTemplate(excelTemplate, tempTitle);
            }
            else
            {
                // Any other result, including null, stops construction with an rsb:rich_template
                // error that names it.
                throw new RSBException("rsb:rich_template", "Unknown template type: " + left + ".");
            }
        }

        public HelpPageBase GetRootKeyWord()
        {
            INodeVisitor reader = this.templateHolder.Owner.GetRootKeyWord();
            // The as cast gives null instead of throwing when the root is not a HelpPageBase.
            return (reader as HelpPageBase);
        }

        public void ExecRSB(ScriptContext profile_RST)
        {
            this.templateHolder.Owner.ExecRSB(profile_RST);
        }

        public void Reset()
        {
            this.templateHolder.Owner.Reset();
        }

    	internal static string DecodeUrlText<T0>(T0 text, char key1, int key2) where T0 : class { return MelmeTro.core.j2cs.CHttpUtility.UrlDecode((string)(object)text); }
    }
}
