/*
 * Wraps a StringBuilder with append, insert, remove and search methods, each returning the same
 * instance so that calls can be chained. Byte input becomes text through CertificateCodec's
 * default encoding, and ToBytes converts back the same way.
 */
using System.Text;

namespace AS2Connector34y
{
	internal sealed class TextBuffer
	{
		private System.Text.StringBuilder builder;
		internal TextBuffer( string text ) : this()   
		{
			AppendText( text );
		}
		internal TextBuffer()   
		{
			builder = new System.Text.StringBuilder();
		}
		internal TextBuffer( int capacity )   
		{
			builder = new System.Text.StringBuilder( capacity );
		}
		internal void EnsureCapacity( int length )   
		{
			// Sets the length, not the capacity: a larger value pads with '\0' characters and a
			// smaller one truncates.
			Capacity = length;
		}
		public  TextBuffer AppendByte( byte value )   
		{
			// Appends the number as decimal text, so 65 adds "65" rather than 'A'.
			builder.Append( value );
			object result = this;
			return result as TextBuffer;
		}
		public  TextBuffer AppendObject( object value )   
		{
			// A null value throws NullReferenceException here.
			object result = AppendText( value.ToString() );
			return (TextBuffer)result;
		}
		public  TextBuffer AppendBuffer( TextBuffer other )   
		{
			object result = AppendText( other.ToText() );
			return result as TextBuffer;
		}
		public  TextBuffer AppendBytes( byte[] data )   
		{
			object result = AppendByteRange( data, 0, data.Length );
			return result as TextBuffer;
		}
		public  TextBuffer AppendByteRange( byte[] data, int offset, int count)   
		{
			builder.Append( CertificateCodec.GetDefaultEncoding().GetChars( data, offset, count ) );
			object result = this;
			return (TextBuffer)result;
		}
		public  TextBuffer AppendText( string text )   
		{
			builder.Append( text );
			object result = this;
			return result as TextBuffer;
		}
		public  TextBuffer AppendChar( char value )   
		{
			builder.Append( value );
			object result = this;
			return result as TextBuffer;
		}
		public  TextBuffer AppendCharRange( char[] chars, int offset, int count)   
		{
			builder.Append( chars, offset, count );
			object result = this;
			return result as TextBuffer;
		}
		public  TextBuffer RemoveRange( int start, int end ) 
		{
			// end is exclusive: RemoveRange(2, 5) removes the characters at 2, 3 and 4.
			builder.Remove( start, end - start );
			object result = this;
			return (TextBuffer)result;
		}
		public  char CharAt( int index )   
		{
			return builder[ index ];
		}
		public  void SetCharAt( int index, char value )
		{
			builder[ index ] = value;
		}
		public  byte[] ToBytes()
		{
			return CertificateCodec.EncodeDefault( ToText() );
		}
		public  string ToText()
		{
			return builder.ToString();
		}
		public  string Substring( int start, int length )   
		{
			return builder.ToString( start, length );
		}
		public  int IndexOf( string value )   
		{
			// Builds the whole string on each call, and string.IndexOf(string) compares by the
			// current culture.
			return builder.ToString().IndexOf( value );
		}
		public  int IndexOfFrom( string value, int start )   
		{
			return builder.ToString().IndexOf( value, start );
		}
		public  TextBuffer ReplaceRange( int start, int end, string text)   
		{
			// An invalid or empty range changes nothing, so no text is inserted when start equals
			// end.
			if( start >= 0 && start < end && end <= builder.Length )
			{
				builder.Remove( start, end - start );
				builder.Insert( start, text );
			}
			object result = this;
			return (TextBuffer)result;
		}
		public  TextBuffer InsertText( int index, string text)   
		{
			if( text == null )
			{
				// A null text inserts the four characters "null" rather than nothing.
				builder.Insert( index, "null" );
				object result = this;
				return result as TextBuffer;
			}
			builder.Insert( index, text );
			object inserted = this;
			return inserted as TextBuffer;
		}
		public  TextBuffer InsertChars( int index, params char[] chars)   
		{
			builder.Insert( index, chars );
			object result = this;
			return (TextBuffer)result;
		}

		/// <summary>
		/// Despite its name this is the builder's current length, the same value EnsureCapacity
		/// sets.
		/// </summary>
		public int Capacity
		{
			get
			{
				int length = builder.Length;
				return length;
			}
			set
			{
				builder.Length = value;
			}
		}

		public char this[ int index ]
		{
			get
			{
				char result = builder[ index ];
				return result;
			}
		}
	}
}
