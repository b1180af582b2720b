/*
 * Runs a resource template inside the current context rather than a child one, registering itself
 * as the record handler while it runs. Each record is passed straight to the handler that was
 * active before. When the script's cache is enabled and not yet filled, copies of the records are
 * kept and stored in the cache afterwards.
 */
namespace FormulaEngine {
    using System;

    internal sealed class ResourceLoopTemplate: ResourceTemplate {
        private int recordCount = 0;
        private IFeedHost previousHandler = null;

        public ResourceLoopTemplate(String path): base(path) {
        }

        public override void ProcessTemplate(FeedContext context, bool useResponse) {
            context.OutputOptions.ScriptStack.Push(this.template.Script);
            AttributeItem input = context.GetOrAddItem((string) FeedContext.InputPrefix);
            input.AddChild(this.extraParams);

            this.collected = new ObjectList3();

            try {
                this.previousHandler = context.GetHandler();
                // The old handler is saved before this object is pushed, so records can be
                // forwarded to it.
                context.PushHandler(this);
                this.template.Execute(context); // build the results

                bool hasResults = ((this.collected != null) && (this.collected.CountItems() > 0));
                if (hasResults) {
                    this.template.Script.GetCache().StoreResult(context, this.collected);
                }
            }
            finally {
                context.TryPopHandler();
                context.OutputOptions.ScriptStack.Pop();
            }
        }

        public override void CollectResults(FeedContext context, AttributeItem item) {
            this.recordCount++;

            bool cond = this.previousHandler != null;
            if (cond) {
                this.previousHandler.WriteRecord(context, item);
            }

            cond = ((this.template.Script != null) && ((this.template.Script.GetCache() != null)));

            if (!cond) {
                return;
            }

            CacheElement cache = this.template.Script.GetCache();
            cond = cache.IsCached() || (!cache.shouldCache);
            if (cond) {
                return;
            }

            // The current item is copied once, ahead of the first record, so the stored list is
            // that item followed by each record: three records give four entries.
            cond = this.collected.CountItems() == 0;
            if (cond) {
                this.collected.Add(AttributeItem.CloneItem(context.CurrentItem(), false));
            }

            this.collected.Add((object) AttributeItem.CloneItem(item, false));
        }
    
}

	}
