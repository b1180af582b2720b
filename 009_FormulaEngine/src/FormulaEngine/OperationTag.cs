/*
 * Wraps one named operation, parsed from a path with a query string, so a script can run it.
 * GetResult loads the operation's description and caches it. ExecuteOperation creates the
 * operation anew on each call and rebuilds its parameters from the path plus any suffix. It then
 * either runs a script operation with those parameters as input or, for other operations, answers
 * an info request or builds the input from the description and executes it.
 */
namespace FormulaEngine {
    using System;
    using MelmeTro;

    internal sealed class OperationTag: OperationSpec {
        private string operationName;
        private AttributeItem parameters = new AttributeItem();
        private OperationInfo info = null;

        private MelmeTro.RSBOperation operation;
        private string path = "";
        private string pathSuffix = "";

        public OperationTag(String path) {
            this.path = path;
            String[] target = new String[1];

            // ParseQueryInto fills the parameters and puts the operation name into target[0].
            RequestHelpers.ParseQueryInto(path, this.parameters, target);
            this.operationName = target[0];
        }

        public OperationInfo GetResult(FeedContext context) {
            // The description is loaded once and reused; an operation with no definition text
            // keeps an OperationInfo with no definition loaded.
            bool loaded = this.info != null;
            if (!loaded) {
                this.info = new OperationInfo(this.operationName);
                this.operation = context.CreateOperation(this.operationName);
                String definition = this.operation.Info();
                bool found = definition != null;
                if (found) {
                    this.info.LoadDefinition(definition);
                }
            }

            return this.info;
        }

        /// <summary>
        /// The suffix takes effect at the next ExecuteOperation, which reparses path plus suffix;
        /// the parameters parsed by the constructor are discarded then.
        /// </summary>
        public void SetPathSuffix(String suffix) {
            this.pathSuffix = suffix;
        }

        public void ExecuteOperation(FeedContext context, bool useResponse) {
            this.operation = context.CreateOperation(this.operationName);

            this.parameters = new AttributeItem();
            RequestHelpers.ParseQueryInto(this.path + this.pathSuffix, this.parameters, null);

            ScriptOperation asScript = this.operation as ScriptOperation;
            bool isScript = asScript != null;
            if (isScript) {
                ScriptOperation script = (ScriptOperation) this.operation;
                // Script operations get the caller's input item as a child of their parameters and
                // run with those pushed as input. The input is popped even on failure, and no info
                // or strict handling applies.
                this.parameters.AddChild(context.GetInputItem());
                try {
                    context.PushInput(this.parameters);
                    script.RunWithContext(context, useResponse);
                }
                finally {
                    context.TryPopInput();
                }
                return;
            }

            bool missing = this.info == null;
            if (missing) {
                this.info = new OperationInfo(this.operationName);
                string definition = this.operation.Info();
                bool found = definition != null;
                if (found) {
                    this.info.LoadDefinition(definition);
                }
            }

            // When the output method is the info method, the description answers the request and
            // the operation is not executed.
            bool infoRequest = ((context.OutputOptions.Method != null) && ConfigKeys.Info.Equals(context.OutputOptions.Method));
            if (infoRequest) {
                this.info.HandleRequest(context);
                return;
            }

            this.parameters.AddChild(context.GetInputItem());
            AttributeItem input = this.info.BuildInfoResult(this.parameters, context);

            // A non-strict description also passes the raw query parameters through as a child of
            // the built input.
            bool strict = this.info.Strict;
            if (!strict) {
                input.AddChild(this.parameters);
            }

            FeedItem2 inputItem = new FeedItem2(input);

            FeedItem2 outputItem = new FeedItem2(context.CurrentOutput());
            FeedItem2 currentItem = new FeedItem2(context.CurrentItem());

            AttributeItem item = context.CurrentItem();

            bool hasNamespaces = this.info.GetNamespaceCount() > 0;
            if (hasNamespaces) {
                outputItem.SetNamespacePrefix(this.info.GetCurrentPrefix());
            }

            try {
                // The current item carries "_path" from the top of the root stack only during
                // Exec; the finally block clears it and trims pending output values by the
                // description's namespace count.
                item.ReplaceAttr("_path", (string) context.rootStack.Peek());

                this.operation.Exec(new ScriptContext(context, inputItem, outputItem, currentItem, context.GetHandler()));
            }

            catch (System.Exception ex) {
            if (ex is LocatedScriptException)
                throw (LocatedScriptException) ex;

            if (ex is ReadOnlyItemException)
                throw (ReadOnlyItemException) ex;

            // An RSBException without a code is raised again with the operation name, in colon
            // form, as its code; other exceptions become RSBExceptions that carry their message
            // and stack trace.
            if (ex is RSBException) {
                if ((((RSBException) ex).GetCode() == null) || (((RSBException) ex).GetCode().Length == 0))
                    throw new RSBException(RequestHelpers.ToColonName(this.operationName), ((RSBException) ex).GetMessage(), ((RSBException) ex).GetDetails());
                else
                    throw (RSBException) ex;
            }

            throw new RSBException(RequestHelpers.ToColonName(this.operationName), ex.Message, ex.StackTrace);
            }

            finally {
                item.ReplaceAttrValues("_path", (ObjectList3) null);
                context.CurrentOutput().TrimPendingValues(this.info.GetNamespaceCount());
            }
        }
    
}

	}
