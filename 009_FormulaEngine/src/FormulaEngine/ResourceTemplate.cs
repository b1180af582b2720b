/*
 * Loads a script from a file or an embedded resource and runs it in a child context whose records
 * come back to this object. ProcessTemplate saves the parent's output item, input, handler,
 * current item and context in fields and then runs the template. Each record reaches
 * CollectResults, which copies it into the saved output item, makes the record's item current in
 * the parent context and hands it to the saved handler. Both methods share the restoreItem flag,
 * which makes sure the item pushed for the last record is popped when the run ends.
 */
namespace FormulaEngine {
    using System;

    internal class ResourceTemplate : OperationSpec, IFeedHost {
        protected internal ScriptParser template;
        private string[] pathParts = new string[2];

        private IFeedHost previousHandler = null; // previous output
        private FeedContext callbackContext = null; // store context for callback
        private AttributeItem inputItem = null; // store headers
        private AttributeItem currentItem = null; // store arguments
        private AttributeItem output = null; // store target
        private bool restoreItem = false; // used to determine if restore output needs to occur

        private string resourcePath = ""; // external file

        protected internal ObjectList3 collected = new ObjectList3();
        protected internal AttributeItem extraParams = new AttributeItem();

        public ResourceTemplate(string path) {
            bool embedded = false;
            bool cond = path.StartsWith("resource://");
            if (cond) {
                this.resourcePath = TextHelper.Tail(path, "resource://".Length);
                embedded = true;
            }
            else {
                cond = path.StartsWith("jar://");
                if (cond) {
                    this.resourcePath = TextHelper.Tail(path, "jar://".Length);
                    embedded = true;
                }
                else {
                    this.resourcePath = path;
                }
            }

            // pathParts[0] is the script path used to parse the script; pathParts[1], when set,
            // becomes the child context's data tag.
            RequestHelpers.ParseQueryInto(this.resourcePath, this.extraParams, this.pathParts);

            cond = embedded;
            if (!cond) {
                this.template = new ScriptParser(this.pathParts[0]);
                this.template.ParseFile();
            }
            else {
                this.template = new ScriptParser(null);
                this.template.ParseScript(null, this.pathParts[0], RequestHelpers.ResolveName(this.pathParts[0]), null, null);
            }
        }

        /// <summary>
        /// Rebuilds extraParams from the stored path plus the suffix; pathParts and the parsed
        /// script are left as they are.
        /// </summary>
        public void SetPathSuffix(String suffix) {
            this.extraParams = new AttributeItem();
            RequestHelpers.ParseQueryInto(this.resourcePath + suffix, this.extraParams, null); // null target since this is runtime intilaization
        }

        public virtual void ProcessTemplate(FeedContext context, bool useResponse) {
            StreamWrapper3 response = null, parentWriter = null;
            this.output = context.CurrentOutput();
            this.inputItem = context.GetInputItem();
            this.previousHandler = context.GetHandler();
            this.currentItem = context.CurrentItem();
            this.callbackContext = context;

            this.callbackContext.OutputOptions.ScriptStack.Push(this.template.Script);

            // Only when the response is used does the child get the parent's response stream and
            // parent writer; the finally block hands them back to the parent.
            if (useResponse) {
                response = context.ResponseStream;
                parentWriter = context.GetParentWriter();
            }

            FeedContext child = this.callbackContext.CreateChildContext(this, response, parentWriter);
            // The child shares the parent's OutputOptions object, so the script stack, the
            // inherited keys and data tag changes are seen by both.
            child.OutputOptions = this.callbackContext.OutputOptions;

            child.ItemStore.Exchange(((string) FeedContext.MetaPrefix), this.currentItem);

            int i;
            // Inherited keys are copied only when the parent has a non-null item for them; the
            // loop bound and the keys come from the same list because OutputOptions is shared.
            for (i = 0; i < child.OutputOptions.InheritedKeys.CountItems(); i++) {
                String key = (String) this.callbackContext.OutputOptions.InheritedKeys.GetItem(i);
                if (this.callbackContext.ItemStore.Lookup(key) != null) {
                    child.ItemStore.Exchange(key, this.callbackContext.ItemStore.Lookup(key));
                }
            }

            child.TryPopItem(); // get the session from the parent data context
            child.PushItem(this.currentItem);

            // set the default data tag for the current source
            if (this.pathParts[1] != null) {
                child.OutputOptions.DataTag = this.pathParts[1];
            }

            // inherit properties from parent
            AttributeItem input = child.GetOrAddItem((string) FeedContext.InputPrefix);
            input.AddChild(this.extraParams);
            input.AddChild(this.inputItem);
            child.ApplyFormatDirectives(); // after copying the settings from parent

            child.IsLocked = context.IsLocked;

            this.collected = new ObjectList3();
            try {
                this.template.Execute(child);
                bool hasResults = ((this.collected != null) && (this.collected.CountItems() > 0));
                if (hasResults) {
                    this.template.Script.GetCache().StoreResult(context, this.collected);
                }
            }
            finally {
                // Pops the item that CollectResults left pushed on the parent, if any; the flag is
                // cleared before popping so the next run starts without it.
                bool restore = this.restoreItem;
                this.restoreItem = false;
                if (restore) {
                    this.callbackContext.TryPopItem(); // restore the session
                }

                this.callbackContext.OutputOptions.ScriptStack.Pop();
                if (useResponse) {
                    context.ResponseStream = child.ResponseStream; // response is not wrapped, get ready for the next wrapper!

                    context.SetParentWriter(child.GetParentWriter());
                }
            }
        }

        public virtual void CollectResults(FeedContext context, AttributeItem item) {
            this.output.ClearAttr(((string) null));
            this.output.CopyFrom(item, false);

            // Pops the record's item from the context the template used; when it differs from that
            // context's new current item, the current item is attached beneath it.
            AttributeItem popped = context.PopItem();
            AttributeItem current = context.CurrentItem();
            if (popped != current) {
                popped.AddChild(current);
            }

            if (this.restoreItem) {
                this.callbackContext.TryPopItem(); // drop the item pushed for the previous record
            }
            this.callbackContext.PushItem(popped);
            this.restoreItem = true; // we want to switch back at the end
            this.previousHandler.WriteRecord(this.callbackContext, this.output);
            this.output.ClearAttr(((string) null));

            CacheElement cache;
            bool cond = ((this.template.Script != null) && ((this.template.Script.GetCache() != null)));

            if (!cond)
                return;

            cache = this.template.Script.GetCache();

            cond = cache.IsCached() || (!cache.shouldCache);
            if (cond)
                return;

            // As in the loop variant, the collected list starts with a copy of the saved current
            // item, followed by one copy per record.
            cond = this.collected.CountItems() == 0;
            if (cond) {
                this.collected.Add(AttributeItem.CloneItem(this.currentItem, false));
            }

            this.collected.Add((object) AttributeItem.CloneItem(item, false));
        }

        /// <summary>
        /// Returns the loaded script's operation description; nothing is executed.
        /// </summary>
        public OperationInfo GetResult(FeedContext context) {
            OperationInfo info = this.template.Script.GetOperation();
            return info;
        }
    
}

	}
