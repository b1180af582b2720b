/*
 * Defines an abstract result source derived from ProviderBase, plus one list-backed
 * implementation. ResultSource declares what every source must supply: its item list, per-index
 * values, HasNext, Reset, edit and validity checks. It gives GetCount a default of -1 and makes
 * ToTable throw NotSupportedException unless overridden. ListResultSource keeps the count and list
 * handed to its constructor, returns fixed null or false from its other members, and answers
 * ToTable with an empty SchemaTable.
 */
namespace App.Metadata
{
    using MelmeTro;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    abstract public class ResultSource : ProviderBase
    {
        internal ItemDescriptor Owner;

        abstract public List<RSBItem> GetItems();

        abstract public object GetValue(int index);

        // virtual not abstract because of sproc calls, etc.
        public virtual int GetCount()
        {
            // -1 stands for an unknown count; the parameterless ListResultSource constructor
            // passes the same value.
            return -1;
        }

        abstract public bool HasNext();
        abstract public bool CanEdit();
        abstract public void Reset();
        abstract public bool IsValid();

        // used only in metadatacollection schema purposes
        public virtual DataTable ToTable()
        {
            throw new NotSupportedException();
        }
    }

    sealed class ListResultSource : ResultSource
    {
        List<RSBItem> items;
        int count;

        internal ListResultSource()
            : this(-1)
        {
        }

        internal ListResultSource(int count)
            : this(count, new List<RSBItem>())
        {
        }

        internal ListResultSource(int count, List<RSBItem> items)
        {
            // The caller's list reference is stored, not copied, so later changes to that list
            // show through GetItems.
            this.items = items;
            this.count = count;
        }

        public override int GetCount()
        {
            return count;
        }

        public override List<RSBItem> GetItems()
        {
            return items;
        }

        public override Object GetValue(int index)
        {
            Object res = null;
            return res;
        }

        public override bool HasNext()
        {
            bool res = false;
            return res;
        }

        public override bool CanEdit()
        {
            bool res = false;
            return res;
        }

        public override void Reset()
        {
        }

        public override bool IsValid()
        {
            bool res = false;
            return res;
        }

        public override DataTable ToTable()
        {
            // SchemaTable adds its columns in its constructor, so this returns the full column
            // layout with no rows.
            DataTable res = new SchemaTable();
            return res;
        }
    }
}
