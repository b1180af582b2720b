/*
 * Collects the items a callback fires into a list. The first item is stored as it arrives, after
 * being made writable. Each later item is copied into a fresh item from the context, and every
 * column recorded as boolean is rewritten to "1" when its value is "true" in any case and to "0"
 * otherwise. Boolean column names come from the context's meta item schema or, unless raw items
 * were requested, from the host's output attributes whose type starts with "bool". Release drops
 * the context and the list.
 */
using System;
using System.Linq;

namespace FormulaEngine
{
    /// <summary>
    /// Operation specific
    /// </summary>
    internal sealed class ItemCallbackHandler : MelmeTro.RSBCallback
    {
        /// <summary>
        /// Assigned only in the schema branch of FireItem, and null otherwise.
        /// </summary>
        private MelmeTro.RSBItem metaItem;

        private ObjectList3 items = new ObjectList3();
        private ObjectList3 metaItemSchema = new ObjectList3();
        private ObjectList3 typeSchema = new ObjectList3();
        /// <summary>
        /// Names of the columns whose values are rewritten to "1" or "0" in each later item.
        /// </summary>
        private ObjectList3 boolColumnNames = new ObjectList3();
        /// <summary>
        /// Counts every stored item, the first one included.
        /// </summary>
        private int rowsReceived = 0;
        private bool returnRawItems = false;
        private bool itemAdded = false;
        private MelmeTro.RSBContext context = null;

        public ItemCallbackHandler(MelmeTro.RSBContext src, bool returnRawItems)
        {
            this.context = src;
            this.returnRawItems = returnRawItems;
        }

        public void Release()
        {
            this.context = null;
            this.items = null;
        }

        public void FireItem(MelmeTro.RSBItem item)
        {
            if (!this.itemAdded)
            {
                ((FeedItem2)item).SetWritable(true);
                this.itemAdded = true;

                this.items.Add(item);
                rowsReceived++;
            }
            else
            {
                // Skipped once Release has cleared the context or the list.
                if (this.context != null && this.items != null)
                {
                    //Copy the item schema if there are no rows returned.
                    if (rowsReceived == 0)
                    {
                        this.metaItem = this.context.CreateItem();
                        this.metaItem.CopyFrom(this.context.GetMetaItem());

                        AttributeItem metaItemData = ((FeedItem2)this.metaItem).GetItemData();
                        this.typeSchema = metaItemData.FindValues("info:attr@xs:type", false);
                        this.metaItemSchema = metaItemData.FindValues("info:attr@name", false);

                        boolColumnNames = new ObjectList3();

                        //Add to boolColumnNames only columns whose type is bool, in the same order in which you find them in typeSchema
                        if (this.typeSchema != null && this.metaItemSchema != null && typeSchema.CountItems() == metaItemSchema.CountItems())
                        {
                            for (int i = 0; i < this.typeSchema.CountItems(); i++)
                            {
                                // The prefix test is done on lowercased text, so "bool", "boolean"
                                // and "Boolean" all match.
                                if (this.typeSchema.GetObject(i).ToString().ToLower().StartsWith("bool"))
                                    boolColumnNames.Add(this.metaItemSchema.GetObject(i));
                            }
                        }
                    }
                    //If returnRawItems flag is not set, take the bool columns from the output attributes.
                    else if (!this.returnRawItems)
                    {
                        ObjectTable outputAttributes = ((ScriptContext)this.context).GetHost().OutputOptions.ako;
                        ArrayListCursor keys = outputAttributes.KeyList();

                        while (keys.IsAtEnd())
                        {
                            ObjectList3 attributes = ((OperationInfo)outputAttributes.Lookup(keys.NextItem())).dataAttributes;

                            for (int i = 0; i < attributes.CountItems(); i++)
                            {
                                ProviderState attribute = (ProviderState)attributes.GetObject(i);

                                if (attribute.H.ToString().ToLower().StartsWith("bool"))
                                    boolColumnNames.Add(attribute.I);
                            }
                        }
                    }
                }

                MelmeTro.RSBItem resultItem = this.context.CreateItem();

                //Copy the item data.
                AttributeItem sourceData = ((FeedItem2)item).GetItemData();
                AttributeItem targetData = ((FeedItem2)resultItem).GetItemData();
                targetData.CopyFrom(sourceData, false);

                //Traverse through the columns in boolColumnNames list and convert the values.
                for (int i = 0; i < boolColumnNames.CountItems(); i++)
                {
                    string columnName = (string)boolColumnNames.GetObject(i);
                    string valueReceived = targetData.GetValue(columnName);
                    // A missing value counts as false. Example: "TRUE" becomes "1", while "yes",
                    // "1" or an absent column become "0".
                    if (valueReceived != null && TextHelper.EqualsIgnoreCase(valueReceived, "true"))
                        targetData.SetAttr(columnName, "1");
                    else
                        targetData.SetAttr(columnName, "0");
                }

                this.items.Add(resultItem);
                rowsReceived++;
            }
        }

        /// <summary>
        /// The collected items.
        /// </summary>
        /// <returns></returns>
        internal ObjectList3 GetItems()
        {
            return items;
        }


        /// <summary>
        /// The item holding the schema when no rows were returned.
        /// </summary>
        /// <returns></returns>
        internal MelmeTro.RSBItem GetCurrentItem()
        {
            return metaItem;
        }
    }
}
