/*
 * Processor for an rsb:last element. The constructor requires the parent's processor to be an
 * RsbCallHandler or ItemEnumerator and the element to carry no attributes, and throws
 * RssScriptException otherwise. Processing runs the element's child processors in document order,
 * and the process name is their names concatenated.
 */
using MelmeTro;

namespace shared30l
{
    internal sealed class LastTag : IProcessor
    {

        private XPathNode node;

        public LastTag(XPathNode pw)

        {
            this.node = pw;

            // Builds the parent's processor first if it has none, so the type test below can see
            // it; CreateTag leaves a parent that is already tagged alone.
            TagParserFactory.CreateTag(this.node.GetParent());

            if (!(this.node.GetParent().Tag is RsbCallHandler || this.node.GetParent().Tag is ItemEnumerator))
            {
                throw new RssScriptException("rsb:last", "rsb:last can only be within rsb:call or rsb:enum.", this.node);

            }
            if (!(pw.Attributes == null || pw.Attributes.nU() == 0))
            {

                throw new RssScriptException("rsb:last", "rsb:last should not have any attributes.", this.node);

            }
        }

        public void Process(QuerySession pK)
        {

            pK.InvokeErrorHandler();
            // The session depth is set to this element's depth before any child runs.
            pK.SetDepth(this.node.Depth);
            NodeList cols = this.node.ToList();
            global::ItemEnumerator colenum = cols.nt();
            while (colenum.nl())
            {
                XPathNode stmt = (XPathNode) (colenum.nU());
                IProcessor p = (IProcessor) stmt.Tag;

                // Children without a processor are skipped.
                if (!(p == null))
                {
                    p.Process(pK);
                }
            }
        }
        public string GetProcessName()
        {
            string ret = "";
            NodeList cols = this.node.ToList();
            global::ItemEnumerator colenum = cols.nt();
            while (colenum.nl())
            {
                XPathNode stmt = (XPathNode) (colenum.nU());
                IProcessor p = (IProcessor) stmt.Tag;

                if (!(p == null))
                {
                    ret = ret + p.GetProcessName();
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Thin wrapper over Assembly.Load; the two integer arguments are ignored.
        /// </summary>
        internal static System.Reflection.Assembly LoadAssembly(string assemblyName, int check1, int check2)
		{

			return System.Reflection.Assembly.Load(assemblyName);

		}
    }
}
