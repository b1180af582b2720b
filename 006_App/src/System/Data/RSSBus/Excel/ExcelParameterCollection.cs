/*
 * Keeps parameters in insertion order and also indexes them by ParameterName through a nested
 * keyed collection, so lookups work by position or by name. The typed indexers and the Add helpers
 * route through the base-class overrides, which cast each item to ExcelParameter. Removing or
 * replacing by name first finds the position with a linear scan over ParameterName.
 */
namespace System.Data.RSSBus.Excel
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data.Common;

	public class ExcelParameterCollection : DbParameterCollection
	{
		KeyedCollection<string, ExcelParameter> collection = new ParameterNameKeyedCollection();

		public override int Count { get { return collection.Count; } }

		public override bool IsFixedSize { get { return false; } }

		public override bool IsReadOnly { get { return false; } }

		public override bool IsSynchronized { get { return false; } }

		public override object SyncRoot { get { return (null); } }

		public new ExcelParameter this[string name]
		{
			get { return (ExcelParameter)GetParameter(name); }
			set { SetParameter(name, value); }
		}

		public new ExcelParameter this[int index]
		{
			get
			{
				return (ExcelParameter)GetParameter(index);
			}
			set { SetParameter(index, value); }
		}

		/// <summary>
		/// Items are appended, so the new index is Count - 1; a name already present makes the
		/// keyed collection throw.
		/// </summary>
		public override int Add(object excelParameter)
		{

			var parameter = (ExcelParameter)excelParameter;
			collection.Add(parameter);

			return Count - 1;
		}

		public ExcelParameter Add(string name)
		{
			var parameter = new ExcelParameter(name, null);
			Add(parameter);
			return parameter;
		}

		public ExcelParameter AddWithValue(string name, object value)
		{
			var parameter = new ExcelParameter(name, value);
			Add(parameter);
			return parameter;
		}

		public override void AddRange(Array values)
		{
			foreach (ExcelParameter parameter in values)
				collection.Add(parameter);
		}

		public override void Clear()
		{
			collection.Clear();
		}

		public override bool Contains(string value)
		{
			return collection.Contains(value);
		}

		/// <summary>
		/// Matches by reference, not by name, so a separate parameter with the same name and value
		/// is not found.
		/// </summary>
		public override bool Contains(object value)
		{
			foreach (var param in collection)
				if (value == param)
					return true;

			return false;
		}

		public override void CopyTo(Array array, int index)
		{
			for (int i = 0; i < Count && i < index + array.Length; i++)
				array.SetValue(this[i], i + index);
		}

		public override IEnumerator GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		/// <summary>
		/// Keyed lookup; a missing name throws instead of returning null.
		/// </summary>
		protected override DbParameter GetParameter(string parameterName)
		{
			return collection[parameterName];
		}

		protected override DbParameter GetParameter(int index)
		{
			return collection[index];
		}

		public override int IndexOf(string parameterName)
		{
			for (int index = 0; index < Count; ++index)
				if (collection[index].ParameterName == parameterName)
					return index;

			return -1;
		}

		public override int IndexOf(object value)
		{
			return collection.IndexOf((ExcelParameter)value);
		}

		public override void Insert(int index, object value)
		{
			collection.Insert(index, (ExcelParameter)value);
		}

		public override void Remove(object value)
		{
			collection.Remove((ExcelParameter)value);
		}

		/// <summary>
		/// An unknown name gives index -1, which RemoveAt rejects with an exception.
		/// </summary>
		public override void RemoveAt(string parameterName)
		{
			collection.RemoveAt(IndexOf(parameterName));
		}

		public override void RemoveAt(int index)
		{
			collection.RemoveAt(index);
		}

		/// <summary>
		/// When the name exists, the old parameter is removed and the new one is inserted at the
		/// same position, so the order is kept.
		/// </summary>
		protected override void SetParameter(string parameterName, System.Data.Common.DbParameter value)
		{
			int index = IndexOf(parameterName);

			if (index >= 0)
				collection.RemoveAt(index);

			Insert(index, value);
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			collection[index] = (ExcelParameter)value;
		}

		/// <summary>
		/// The key is read from ParameterName when an item is added, so renaming a parameter while
		/// it is in the collection leaves it filed under its old name.
		/// </summary>
		sealed class ParameterNameKeyedCollection : KeyedCollection<string, ExcelParameter>
		{
			protected override string GetKeyForItem(ExcelParameter item) { return item.ParameterName; }
		}
	}
}
