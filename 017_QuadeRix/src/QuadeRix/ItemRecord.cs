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
            this.name.L(name);
            this.code.L(code);
            this.values.k.L(title);
            this.category.L(category);
            this.region.L(region);
            this.values.M.L(brand);
            this.keywords.L(keywords);
            this.values.ksr.L(description);
            this.sortOrder.L(sortOrder);
            this.values.S.L(url);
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
            this.name.L();
            this.code.L();
            this.values.k.L();
            this.category.L();
            this.region.L();
            this.values.M.L();
            this.keywords.L();
            this.values.ksr.L();
            this.sortOrder.L();
            this.values.S.L();
            // Numbers and flags go back to zero or false, matching a default record.
            this.values.P = 0;
            this.pageNumber = 0;
            this.values.u = false;
            this.ticks = 0L;
            this.values.n = 0L;
        }
        public string GetName()
        {
            return this.name.y();
        }
        public string GetCode()
        {
            return this.code.y();
        }
        public string GetTitle()
        {
            return this.values.k.y();
        }
        public string GetCategory()
        {
            return this.category.y();
        }
        public string GetRegion()
        {
            return this.region.y();
        }
        public string GetBrand()
        {
            return this.values.M.y();
        }
        public string GetKeywords()
        {
            return this.keywords.y();
        }
        public string GetDescription()
        {
            return this.values.ksr.y();
        }
        public string GetSortOrder()
        {
            return this.sortOrder.y();
        }
        public string GetUrl()
        {
            return this.values.S.y();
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
            this.name.L(value);
        }
        public void SetCode(string value)
        {
            this.code.L(value);
        }
        public void SetTitle(string value)
        {
            this.values.k.L(value);
        }
        public void SetCategory(string value)
        {
            this.category.L(value);
        }
        public void SetRegion(string value)
        {
            this.region.L(value);
        }
        public void SetBrand(string value)
        {
            this.values.M.L(value);
        }
        public void SetKeywords(string value)
        {
            this.keywords.L(value);
        }
        public void SetDescription(string value)
        {
            this.values.ksr.L(value);
        }
        public void SetSortOrder(string value)
        {
            this.sortOrder.L(value);
        }
        public void SetUrl(string value)
        {
            this.values.S.L(value);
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
            object copy = new ItemRecord(this.values.P, this.name.y(), this.values.n, this.code.y(), this.values.u, this.values.k.y(), this.category.y(), this.region.y(), this.values.M.y(), this.keywords.y(), this.values.ksr.y(), this.pageNumber, this.sortOrder.y(), this.values.S.y(), this.ticks);
            return copy;
        }

    }
}
