/*
 * Keeps a growable stack of names, each paired with an integer counter at the same position in a
 * parallel array, so Names and Indices always share one Size. Push adds a name with its counter at
 * zero, the top counter is then set or incremented, and Pop discards the top entry. Two static
 * helpers pass a response's headers and a blob's name encoding straight through.
 */
using System;
namespace HttpOpsl
{
    internal sealed class HeaderInfo 
    {
        private int level;
        private TimeHelpers.ArrayBundle stack;

        /// <summary>
        /// When Size reaches capacity both arrays double and their used part is copied, so the 17th
        /// push on a new instance grows them from 16 to 32.
        /// </summary>
        public void Push(string name)
        {
            if( this.stack.Size == this.stack.Count )
            {
                this.stack.Count = this.stack.Count*2;
                string[] newNames = new string[this.stack.Count];
                DateTimeUtility.CopyArray( this.stack.Names, 0, newNames, 0, this.stack.Size );
                this.stack.Names = newNames;
                int[] newIndices = new int[this.stack.Count];
                DateTimeUtility.CopyArray( this.stack.Indices, 0, newIndices, 0, this.stack.Size );
                this.stack.Indices = newIndices;
            }

            this.stack.Names[this.stack.Size] = name;
            this.stack.Indices[this.stack.Size] = 0;
            this.stack.Size++;
        }

        public void Pop()
        {
            this.stack.Size--;
        }

        public void SetLevel( int value )
        {
            this.level = value;
        }

        /// <summary>
        /// Peek, SetTopIndex and IncrementTopIndex need at least one pushed entry, since they index
        /// Size-1.
        /// </summary>
        public string Peek( )
        {
            return this.stack.Names[this.stack.Size-1];
        }

        public void SetTopIndex( int value )
        {
            this.stack.Indices[this.stack.Size-1] = value;
        }

        public void IncrementTopIndex( )
        {
            this.stack.Indices[this.stack.Size-1]++;
        }

        public int GetDepth( )
        {
            return this.stack.Size;
        }

        public HeaderInfo()
        {
            this.stack.Names = new string[16];
            this.stack.Indices = new int[16];
            this.stack.Count = 16;
            this.stack.Size = 0;
            this.level = 0;
        }

        internal static System.Net.WebHeaderCollection GetHeaders<T0>( T0 response, short key1, char key2 ) where T0 : System.Net.WebResponse
        {
            return response.Headers;
        }

        /// <summary>
        /// The cast through object compiles for any reference type but throws InvalidCastException
        /// at run time unless name is a string.
        /// </summary>
        internal static void EncodeName<T0, T1>( T1 blob, T0 name, short key1, char key2 ) where T0 : class where T1 : nsoftware.Sys.Internal.Public.CAPIBlob
        {
            blob.EncodeName( (string)(object)name );
        }
    }
}
