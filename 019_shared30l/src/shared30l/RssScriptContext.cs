/*
 * Adapts a QuerySession to the MelmeTro.RSBContext interface that scripts use. It wraps the
 * session's current output, item and input as output, input and meta RssItemWrapper objects, and
 * keeps the current handler. SetOutput and AddOutputAttr fill the output item, and PushItem hands
 * it to the handler, then clears it. The Call overloads check their arguments, supply empty items
 * where none are given and delegate to session.Execute, while GetFeed runs a feed into a FeedCache
 * and returns its entries as items.
 */
using System;

namespace shared30l
{
    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : RssScriptContext
    //
    // Object for passing API specific values for the current request context 
    //
    ////////////////////////////////////////////////////////////////////////////////
    

    internal sealed class RssScriptContext : MelmeTro.RSBContext
    {

        /// <summary>
        /// Receives each item that PushItem emits; the first constructor takes it from PeekHandler.
        /// </summary>
        private IApplier handler = null;	
        private QuerySession session = null;	
        /// <summary>
        /// Null when the first constructor finds no current item, and the GetInput methods then
        /// throw NullReferenceException.
        /// </summary>
        private RssItemWrapper inputItem = null;	
        /// <summary>
        /// Active wrapper around the session's input attributes, returned by GetMetaItem.
        /// </summary>
        private RssItemWrapper metaItem = null;	
        /// <summary>
        /// Active wrapper that collects fields for the next pushed item.
        /// </summary>
        private RssItemWrapper outputItem = null;	
        
        public RssScriptContext(QuerySession session)
        {
            this.session = session;
            // Output and meta wrappers are marked active so Call accepts them as outputs; the
            // input wrapper is left inactive here.
            ItemAttributes attrs = session.PeekOutput();
            if (attrs != null)
            {
                this.outputItem = new RssItemWrapper(attrs);
                this.outputItem.SetActive(true);
            }
    
            // The script's input comes from PeekItem, while PeekInput supplies the meta item.
            attrs = session.PeekItem();
            if (attrs != null)
            {
                inputItem = new RssItemWrapper(attrs);
            }
    
            attrs = session.PeekInput();
            if (attrs != null)
            {
                this.metaItem = new RssItemWrapper(attrs);
                this.metaItem.SetActive(true);
            }
    
            this.handler = session.PeekHandler();
        }

        /// <summary>
        /// output and meta are dereferenced to mark them active, so neither may be null; input is
        /// stored unchecked.
        /// </summary>
        public RssScriptContext(QuerySession session, RssItemWrapper input, RssItemWrapper output, RssItemWrapper meta, IApplier handler)
        {
            this.session = session;
            this.outputItem = output;
            this.outputItem.SetActive(true);
            inputItem = input;
            this.metaItem = meta;
            this.metaItem.SetActive(true);
            this.handler = handler;
        }

        public void AddOutputAttr(string name, string value)
        {
            this.outputItem.SetPrefixedAttr(name, value);
        }

        public void Call(string operation)
        {
            
            // Every Call overload rejects a null operation before touching the session.
            if ((operation == null)) 
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation name cannot be null.");
            }
    
            // This overload passes no input, handler, output or meta.
            session.Execute(operation, null, null, null, null);
        }

        public void Call(string operation, MelmeTro.RSBItem input)
        {
            
            RssItemWrapper inputWrapper= null;
            
            if ((operation == null)) 
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation name cannot be null.");
            }
    
            // A null input becomes an empty item, so Execute always receives an attribute set
            // here.
            if ((input == null)) 
            {
                input = new RssItemWrapper(new ItemAttributes());
            }
    
            // Only an RssItemWrapper can be unwrapped to the attribute set Execute needs, and any
            // other RSBItem fails.
            if ((input is RssItemWrapper)) 
            {
                inputWrapper = ((RssItemWrapper)(input));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            // Execute takes operation, input, callback handler, output and meta in that order, and
            // this overload passes null for the last three.
            session.Execute(operation, inputWrapper.GetAttrSet(), null, null, null);
        }

        public void Call(string operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback)
        {
            
            RssItemWrapper inputWrapper= null;
            ItemCallbackHandler callbackHandler= null;
            
            if ((operation == null)) 
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation name cannot be null.");
            }
    
            if ((input == null)) 
            {
                input = new RssItemWrapper(new ItemAttributes());
            }
    
            if ((input is RssItemWrapper)) 
            {
                inputWrapper = ((RssItemWrapper)(input));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            // The script callback is wrapped in an ItemCallbackHandler for Execute's handler slot.
            callbackHandler = new ItemCallbackHandler(callback);
            session.Execute(operation, inputWrapper.GetAttrSet(), callbackHandler, null, null);
        }

        public void Call(string operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output)
        {
            
            RssItemWrapper inputWrapper= null;
            RssItemWrapper outputWrapper= null;
            ItemCallbackHandler callbackHandler= null;
            
            if ((operation == null)) 
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation name cannot be null.");
            }
    
            if ((input == null)) 
            {
                input = new RssItemWrapper(new ItemAttributes());
            }
    
            // A missing output is created already active, so it passes the active check below.
            if ((output == null)) 
            {
                output = new RssItemWrapper(new ItemAttributes());
                ((RssItemWrapper)(output)).SetActive(true);
            }
    
            if ((input is RssItemWrapper)) 
            {
                inputWrapper = ((RssItemWrapper)(input));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            if ((output is RssItemWrapper)) 
            {
                outputWrapper = ((RssItemWrapper)(output));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            // An inactive wrapper, such as the input wrapper from the first constructor, is
            // refused as an output.
            if (!outputWrapper.IsActive()) 
            {
                throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
            }
    
            callbackHandler = null;
            callbackHandler = new ItemCallbackHandler(callback);
            session.Execute(operation, inputWrapper.GetAttrSet(), callbackHandler, outputWrapper.GetAttrSet(), null);
        }

        public void Call(string operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output, MelmeTro.RSBItem meta)
        {
            
            RssItemWrapper inputWrapper= null;
            RssItemWrapper outputWrapper= null;
            RssItemWrapper metaWrapper= null;
            ItemCallbackHandler callbackHandler= null;
            
            if ((operation == null)) 
            {
                throw new MelmeTro.RSBException("rsb:call", "The operation name cannot be null.");
            }
    
            if ((input == null)) 
            {
                input = new RssItemWrapper(new ItemAttributes());
            }
    
            if ((output == null)) 
            {
                output = new RssItemWrapper(new ItemAttributes());
                ((RssItemWrapper)(output)).SetActive(true);
            }
    
            // Meta follows the same rule as output: it is created active when missing and refused
            // when inactive.
            if ((meta == null)) 
            {
                meta = new RssItemWrapper(new ItemAttributes());
                ((RssItemWrapper)(meta)).SetActive(true);
            }
    
            if ((input is RssItemWrapper)) 
            {
                inputWrapper = ((RssItemWrapper)(input));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            if ((output is RssItemWrapper)) 
            {
                outputWrapper = ((RssItemWrapper)(output));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            if ((meta is RssItemWrapper)) 
            {
                metaWrapper = ((RssItemWrapper)(meta));
            }
            else 
            {
                throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }
    
            if (!outputWrapper.IsActive()) 
            {
                throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
            }
    
            if (!metaWrapper.IsActive()) 
            {
                throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
            }
    
            callbackHandler = null;
            callbackHandler = new ItemCallbackHandler(callback);
            session.Execute(operation, inputWrapper.GetAttrSet(), callbackHandler, outputWrapper.GetAttrSet(), metaWrapper.GetAttrSet());
        }

        public void Clear(string name)
        {
            // Clear and both SetOutput methods act on the output item only.
            this.outputItem.ClearAttrs(name);
        }

        /// <summary>
        /// Items made here are active, so scripts can pass them to Call as output or meta.
        /// </summary>
        public MelmeTro.RSBItem CreateItem()
        {
            ItemAttributes attrs = new ItemAttributes();
            RssItemWrapper item = new RssItemWrapper(attrs);
            item.SetActive(true);
            return item;
        }
        
        public MelmeTro.RSBItem CombineItems(MelmeTro.RSBItem[] items)
        {
            ItemAttributes attrs = new ItemAttributes();
            
            if ((items != null)) 
            {
                StringList list = new StringList();
                
                for (int i= 0; (i < items.Length); i++) 
                {
                    if ((items[i] != null)) 
                    {
                        Asn1Object.AddOrIndexOf(list, items[i], 280, 276);
                    }
                }
            }
    
            RssItemWrapper result = new RssItemWrapper(attrs);
            result.SetActive(true);
            return result;
        }        

        public QuerySession GetContext()
        {
            return session;
        }

        public MelmeTro.RSBItem[] GetFeed(string name, MelmeTro.RSBItem input)
        {
            // Starts empty, so every path without usable entries returns a zero-length array
            // rather than null.
            MelmeTro.RSBItem[] items = new MelmeTro.RSBItem[0];
            // The cache is keyed by the top of the session's key stack and by the feed name.
            FeedCache cache = new FeedCache(((string)(session.keyStack.Peek())), name);
            cache.CacheMode = FeedCache.ModeStore;
            try
            {
                // A supplied input must be an RssItemWrapper, because the cast throws otherwise;
                // its attributes are pushed for the feed run.
                if ((input != null)) 
                {
                    cache.SkipHeader = true;
                    session.PushItem(((RssItemWrapper)(input)).GetAttrSet());
                }
                else 
                {
                    cache.SkipHeader = false;
                }
        
                cache.WriteEntries(session);
                StringList entries = cache.GetEntries();
                // Entry 0 is left out, so n entries give n-1 items; for example, 4 entries give 3
                // items, and 1 entry or none gives an empty array.
                if (((entries != null) 
                            && (entries.Count() > 1)))
                {
                    items = new MelmeTro.RSBItem[(entries.Count() - 1)];
                    for (int i= 1; (i < entries.Count()); i++)
                    {
                        items[(i - 1)] = new RssItemWrapper(((ItemAttributes)(entries.Get(i))));
                    }
                }
            }
            finally
            {
                // Popping in finally keeps the session's item stack balanced even when
                // WriteEntries throws.
                if ((input != null))
                {
                    session.PopItem();
                }
            }
        
            return items;
        }

        public string GetInput(string name)
        {
            return inputItem.GetAttr(name);
        }

        public string GetInput(string name, int index)
        {
            return inputItem.GetAttr(name, index);
        }

        public int GetInputCount(string name)
        {
            return inputItem.GetAttrCount(name);
        }

        public MelmeTro.RSBItem GetInputItem()
        {
            return inputItem;
        }
        
        public MelmeTro.RSBItem GetMetaItem()
        {
            return this.metaItem;
        }
        
        public MelmeTro.RSBItem GetOutputItem()
        {
            return this.outputItem;
        }

        public string MapPath(string path)
        {
            
            // A null path maps to null without consulting the session.
            if ((path == null))
            {
                return null;
            }
            
            return WebUtils.ResolveFilePath(session, path);
        }

        public void PushItem()
        {
            try
            {
                // handler must be set; it receives the output item's current attributes.
                this.handler.Apply(session, this.outputItem.GetAttrSet());
            }
            finally
            {
                // Clear("*") runs in finally, so it happens whether or not Apply throws.
                Clear("*");
            }
        }

        public void PushItem(string title, string description)
        {
            // Title and description are set on the output item just before it is pushed and
            // cleared.
            this.outputItem.SetAttr("rss:title", title);
            this.outputItem.SetAttr("rss:description", description);
            PushItem();
        }

        public void SetOutput(string name, string value)
        {
            this.outputItem.SetAttr(name, value);
        }

        public void SetOutput(string name, string value, int index)
        {
            this.outputItem.SetAttr(name, value, index);
        }

        public object GetService(string name)
        {
            return session.CreateFormatter(name);
        }

    }
    
}
