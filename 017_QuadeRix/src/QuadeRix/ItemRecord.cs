using System;
using MelmeTro;
using System.Resources;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.CompilerServices;
using System.Web;
using System.Timers;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Holds one catalog item. Some fields live directly on the record and the rest in a
    /// CallStatement.ValueHolder, so every member has to be set up in both places.
    /// </summary>
    internal sealed class ItemRecord : System.ICloneable
    {
        #region Properties

        private TextBuffer2 name;
        private TextBuffer2 code;
        private TextBuffer2 category;
        private TextBuffer2 region;
        private TextBuffer2 keywords;
        private TextBuffer2 sortOrder;
        private int pageNumber;
        private long ticks;
        private CallStatement.ValueHolder values;
        #endregion

        #region Constructors
        public ItemRecord(int pageSize, string name, long price, string code, bool enabled, string title, string category, string region, string brand, string keywords, string description, int pageNumber, string sortOrder, string url, long ticks)
        {
            // The holder must exist before its k, M, ksr and S buffers are assigned. If it were
            // created later, those assignments would hit a null holder.
            this.values = new CallStatement.ValueHolder();
            this.name = new TextBuffer2();
            this.code = new TextBuffer2();
            this.values.k = new TextBuffer2();
            this.category = new TextBuffer2();
            this.region = new TextBuffer2();
            this.values.M = new TextBuffer2();
            this.keywords = new TextBuffer2();
            this.values.ksr = new TextBuffer2();
            this.sortOrder = new TextBuffer2();
            this.values.S = new TextBuffer2();
            // Buffers are created before they are filled because L writes into an existing
            // TextBuffer2.
            this.name.Set(name);
            this.code.Set(code);
            this.values.k.Set(title);
            this.category.Set(category);
            this.region.Set(region);
            this.values.M.Set(brand);
            this.keywords.Set(keywords);
            this.values.ksr.Set(description);
            this.sortOrder.Set(sortOrder);
            this.values.S.Set(url);
            this.pageNumber = pageNumber;
            this.values.P = pageSize;
            this.values.u = enabled;
            this.ticks = ticks;
            this.values.n = price;
        }
        /// <summary>
        /// Allocates the same buffers as the full constructor and then clears them. The getters
        /// never see a null buffer, even on a default record.
        /// </summary>
        public ItemRecord()
        {
            this.values = new CallStatement.ValueHolder();
            this.name = new TextBuffer2();
            this.code = new TextBuffer2();
            this.values.k = new TextBuffer2();
            this.category = new TextBuffer2();
            this.region = new TextBuffer2();
            this.values.M = new TextBuffer2();
            this.keywords = new TextBuffer2();
            this.values.ksr = new TextBuffer2();
            this.sortOrder = new TextBuffer2();
            this.values.S = new TextBuffer2();
            ResetRecord();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears all properties.
        /// </summary>
        public void ResetRecord()
        {
            // L with no argument empties a buffer in place and keeps the same instance, so the
            // holder's references stay valid.
            this.name.Reset();
            this.code.Reset();
            this.values.k.Reset();
            this.category.Reset();
            this.region.Reset();
            this.values.M.Reset();
            this.keywords.Reset();
            this.values.ksr.Reset();
            this.sortOrder.Reset();
            this.values.S.Reset();
            // Numbers and flags go back to zero or false, matching a default record.
            this.values.P = 0;
            this.pageNumber = 0;
            this.values.u = false;
            this.ticks = 0L;
            this.values.n = 0L;
        }
        public string GetName()
        {
            return this.name.GetText();
        }
        public string GetCode()
        {
            return this.code.GetText();
        }
        public string GetTitle()
        {
            return this.values.k.GetText();
        }
        public string GetCategory()
        {
            return this.category.GetText();
        }
        public string GetRegion()
        {
            return this.region.GetText();
        }
        public string GetBrand()
        {
            return this.values.M.GetText();
        }
        public string GetKeywords()
        {
            return this.keywords.GetText();
        }
        public string GetDescription()
        {
            return this.values.ksr.GetText();
        }
        public string GetSortOrder()
        {
            return this.sortOrder.GetText();
        }
        public string GetUrl()
        {
            return this.values.S.GetText();
        }
        public int GetPageNumber()
        {
            return this.pageNumber;
        }
        public int GetPageSize()
        {
            return this.values.P;
        }
        public bool GetEnabled()
        {
            return this.values.u;
        }
        public long GetTicks()
        {
            return this.ticks;
        }
        public long GetPrice()
        {
            return this.values.n;
        }
        public void SetName(string value)
        {
            this.name.Set(value);
        }
        public void SetCode(string value)
        {
            this.code.Set(value);
        }
        public void SetTitle(string value)
        {
            this.values.k.Set(value);
        }
        public void SetCategory(string value)
        {
            this.category.Set(value);
        }
        public void SetRegion(string value)
        {
            this.region.Set(value);
        }
        public void SetBrand(string value)
        {
            this.values.M.Set(value);
        }
        public void SetKeywords(string value)
        {
            this.keywords.Set(value);
        }
        public void SetDescription(string value)
        {
            this.values.ksr.Set(value);
        }
        public void SetSortOrder(string value)
        {
            this.sortOrder.Set(value);
        }
        public void SetUrl(string value)
        {
            this.values.S.Set(value);
        }
        public void SetPageNumber(int value)
        {
            this.pageNumber = value;
        }
        public void SetPageSize(int value)
        {
            this.values.P = value;
        }
        public void SetEnabled(bool value)
        {
            this.values.u = value;
        }
        public void SetTicks(long value)
        {
            this.ticks = value;
        }
        public void SetPrice(long value)
        {
            this.values.n = value;
        }
        #endregion
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public object Clone()
        {
            // Rebuilds the record from the text values and numbers through the full constructor.
            // The copy gets its own buffers and holder, so changing it does not touch this
            // instance. The argument order must match the constructor's parameter order.
            object copy = new ItemRecord(this.values.P, this.name.GetText(), this.values.n, this.code.GetText(), this.values.u, this.values.k.GetText(), this.category.GetText(), this.region.GetText(), this.values.M.GetText(), this.keywords.GetText(), this.values.ksr.GetText(), this.pageNumber, this.sortOrder.GetText(), this.values.S.GetText(), this.ticks);
            return copy;
        }

    }
}
