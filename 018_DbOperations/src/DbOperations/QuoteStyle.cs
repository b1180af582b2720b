/*
 * Holds an identifier quoting style made of a format pattern with one {0} slot, a parameter prefix
 * and several flags. QuoteIdentifier applies the pattern to each dot-separated part of a name. The
 * two ready-made styles, Brackets and Backticks, are built once by static factories and both use
 * the prefix "@".
 */
using System;

namespace DbOperations
{
	public class QuoteStyle
	{
		private String prefix;
		private bool isCaseSensitive;
		private bool isWrapped;
		private bool isSchemaAware;
		private SqliteTypeMapping.ColumnInfo info;
		/// <summary>
		/// Parameters land in members whose names differ from their own: i_reg_format becomes the
		/// format pattern, i_delim the prefix, i_toLowerCase isWrapped, i_isDelim IsNullable (read
		/// by IsAnsiMode), i_normalSpace isSchemaAware, i_delim_increment IsPrimaryKey (read by
		/// IsTrimmed), i_delim_remove isCaseSensitive and i_clear_space IsUnique. IsAutoIncrement
		/// always starts false and HasDefault true.
		/// </summary>
		public QuoteStyle( String i_reg_format, String i_delim, bool i_toLowerCase, bool i_isDelim, bool i_normalSpace, bool i_delim_increment, bool i_delim_remove, bool i_clear_space)
		{
			info = new SqliteTypeMapping.ColumnInfo();
			info.IsAutoIncrement = false;
			info.HasDefault = true;
			info.TypeName = i_reg_format;
			prefix = i_delim;
			info.IsPrimaryKey = i_delim_increment;
			isCaseSensitive = i_delim_remove;
			isWrapped = i_toLowerCase;
			info.IsNullable = i_isDelim;
			isSchemaAware = i_normalSpace;
			info.IsUnique = i_clear_space;
		 }
		 /// <summary>
		 /// Same as the full constructor, with i_clear_space fixed to true.
		 /// </summary>
		 public QuoteStyle( String i_reg_format, String i_delim, bool i_toLowerCase, bool i_isDelim, bool i_normalSpace, bool i_delim_increment, bool i_delim_remove):this(i_reg_format, i_delim, i_toLowerCase, i_isDelim, i_normalSpace, i_delim_increment, i_delim_remove, true)
		 {
		 
		 }
		public bool IsWrappedValue()
		{
			return isWrapped;
		}
		public bool IsAnsiMode()
		{
			return info.IsNullable;
		}
		public bool IsSchemaAwareValue()
		{
			return isSchemaAware;
		}
		public bool IsTrimmed()
		{
			return info.IsPrimaryKey;
		}
		public bool IsCaseSensitiveValue()
		{
			return isCaseSensitive;
		}
		public String QuoteIdentifier( String identifier )
		{
			// A null identifier, or one whose measured length is zero or less, comes back
			// unchanged before any formatting.
			if ( identifier == null || CreateTableStatement.GetTextLength<string>( identifier, 528, '\u0231' ) <= 0 )
				return identifier;
			if ( Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>( "*", identifier, 888, '\u033E' ) )
				return identifier;
			// IsTrimmed takes precedence over IsCaseSensitiveValue. With both flags false, as in
			// Brackets and Backticks, the identifier is formatted as given.
			if ( IsTrimmed() )
				identifier = AccessTypeMapper.FormatUpperName<string>( IdentifierQuoter.TrimValue<string>( identifier, 987, '\u03CF' ), 670, '\u02D5' );
			else if ( IsCaseSensitiveValue() )
				identifier = SelectStatement2.ConvertToLower<string>( IdentifierQuoter.TrimValue<string>( identifier, 638, '\u026A' ), 863, 812 );
			TextBuffer buffer = new TextBuffer();
			// IsAutoIncrement selects whole-name formatting. Otherwise the name is quoted part by
			// part.
			if ( info.IsAutoIncrement )
			{
				buffer.Append( Condition.FormatText<object, string>( info.TypeName, identifier, 554, 630 ) );
			}
			else
			{
				// Each part is passed through string.Format with the pattern and rejoined with
				// dots. If Split2 yields "dbo" and "Users", Brackets produces "[dbo].[Users]".
				string[] parts = TextBuffer.Split2<string>( identifier, new char[] { '.' }, 160, 190 );
				for ( int i = 0; i < parts.Length; i++ )
				{
					if ( i > 0 )
						buffer.Append( "." );
					buffer.Append( string.Format( info.TypeName, parts[i] ) );
				}
			}
			return buffer.ToString();
		}
		public String GetPrefix()
		{
			return prefix;
		}
		public bool IsEnabled()
		{
			return info.HasDefault;
		}
		public static QuoteStyle CreateBrackets()
		{
			return new QuoteStyle( "[{0}]", "@", true, false, true, false, false);
		}
		public static QuoteStyle CreateBackticks()
		{
			return new QuoteStyle( "`{0}`", "@", true, false, true, false, false);
		}
		/// <summary>
		/// Shared public static instances created at type initialization from the factories above.
		/// </summary>
		public static QuoteStyle Brackets = CreateBrackets();
		public static QuoteStyle Backticks = CreateBackticks();
		
	
	}
}
