/*
 * Holds one named command parameter whose DbType follows its value: a non-null Value is mapped
 * from its runtime type by the type mapper, and null gives DbType.Object. Constructors start from
 * the defaults set by ResetDbType and then apply their arguments, and the static and internal
 * helpers test for and strip the "@" name prefix.
 */
namespace System.Data.RSSBus.Excel
{
	using System;
	using System.Data;
	using System.Data.Common;

	public class ExcelParameter : DbParameter, ICloneable
	{
		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }

		public override object Value
		{
			get
			{
				return value;
			}
			set
			{
				// Each assignment replaces DbType, so an explicit DbType has to be set after Value
				// or it is lost.
				this.value = value;
				if (value == null)
					DbType = System.Data.DbType.Object;
				else
					DbType = App.Data.Sql.TypeMapper.ToDbType(value.GetType());
			}
		}

		object value;

		public ExcelParameter()
		{
			ResetDbType();
		}

		public ExcelParameter(string name, DbType dbType)
			: this()
		{
			this.ParameterName = name;
			this.DbType = dbType;
		}

		public ExcelParameter(string name, object value)
			: this()
		{
			ParameterName = name;
			Value = value;
		}

		public ExcelParameter(string name, DbType dbType, string sourceColumn)
			: this(name, dbType)
		{
			SourceColumn = sourceColumn;
		}

		/// <summary>
		/// Resets more than DbType: it clears value, name and source column, and makes the
		/// parameter a nullable input bound to the current row version.
		/// </summary>
		public override void ResetDbType()
		{
			Value = null;
			DbType = System.Data.DbType.Object;
			ParameterName = null;
			SourceColumn = null;
			IsNullable = true;
			SourceVersion = System.Data.DataRowVersion.Current;
			Direction = System.Data.ParameterDirection.Input;
		}

		public static bool IsParam(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			return name.StartsWith("@");
		}

		internal string GetNameWithoutPrefix()
		{
			if (string.IsNullOrEmpty(ParameterName))
				return ParameterName;

			if (ParameterName.StartsWith("@"))
				return ParameterName.Substring(1);
			else
				return ParameterName;
		}

		/// <summary>
		/// Value is passed first, so the DbType it infers is then overwritten by the original's;
		/// only name, value, DbType and Direction carry over.
		/// </summary>
		public ExcelParameter Clone()
		{
			return new ExcelParameter(ParameterName, Value) { DbType = DbType, Direction = Direction };
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
