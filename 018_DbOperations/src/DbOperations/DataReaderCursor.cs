/*
 * Adapts an ADO.NET IDataReader to the RecordCursor members, each forwarding to the reader. After
 * Close, or when a null reader was given, every member takes a fallback branch: no fields, no
 * rows, closed, and null values.
 */
namespace DbOperations
{
    using System.Data;
    using System.Text;

    internal sealed class DataReaderCursor : DbOperations.RecordCursor
    {
        private IDataReader dataReader;

        public DataReaderCursor(IDataReader ird)
        {
            this.dataReader = null;
            this.dataReader = ird;
        }

        public override int GetFieldCount()
        {
            if(this.dataReader == null)
                return 0;
            else
                return this.dataReader.FieldCount;
        }

        public override bool Advance()
        {
            if(this.dataReader == null)
                return false;
            else
                return this.dataReader.Read();
        }

        public override bool IsClosed()
        {
            if(this.dataReader == null)
                return true;
            else
                return this.dataReader.IsClosed;
        }

        /// <summary>
        /// Clearing the field after closing switches later calls to the null fallbacks, so a second
        /// Close does not touch the reader again.
        /// </summary>
        public override void Close()
        {
            if(this.dataReader != null)
            {
                this.dataReader.Close();
            }

            this.dataReader = null;
        }

        public override string GetFieldName(int index)
        {
            if(this.dataReader == null)
                return null;
            else
                return this.dataReader.GetName(index);
        }

        public override string GetFieldTypeName(int index)
        {
            if(this.dataReader == null)
                return null;
            else
                return this.dataReader.GetDataTypeName(index);
        }

        public override string GetFieldString(int index)
        {
            string sValue = null;

            if(this.dataReader == null)
            {
                return null;
            }
            
            // A database null yields an empty string, while null is kept for the no-reader case.
            if(this.dataReader.IsDBNull(index))
            {
                return "";
            }

            sValue = this.dataReader.GetString(index);

            return sValue;
        }

        public override object GetFieldValue(int index)
        {
            if(this.dataReader == null)
            {
                return null;
            }

            // The type name is compared exactly and case-sensitively to "CLOB", and such columns
            // are returned encoded. A CLOB value that is not a string, including DBNull, gives
            // null. Other columns come back as the provider's own object, with DBNull.Value for
            // nulls.
            if("CLOB" == this.dataReader.GetDataTypeName(index))
            {
                string blobvalue = this.dataReader.GetValue(index) as string;
                if (blobvalue != null)
                    return TextBuffer.EncodeText(LoadMemoryQuery.GetEncoding('\u0089', '\u00b4'), blobvalue, 394, 485);
                else
                    return null;
            }
            else
            {
                return this.dataReader.GetValue(index);
            }
        }
    }
}
