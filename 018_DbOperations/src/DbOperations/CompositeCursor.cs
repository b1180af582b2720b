/*
 * Combines several record cursors into one and reads each child in turn. Field and text calls go
 * to the child at the shared position, Advance steps rows inside that child, and MoveNext moves
 * position to the next child. The child list is created lazily by AddChild and position starts at
 * zero, so children must be added before reading. Close closes every child, while IsClosed reports
 * only the first non-null child's state.
 */
namespace DbOperations
{
    internal sealed class CompositeCursor : RecordCursor
    {
        public CompositeCursor()
        {
            items = null;
            position = 0;
        }

        /// <summary>
        /// The list is created even when rs is null, so after AddChild(null) IsEmpty returns false
        /// although no child was stored.
        /// </summary>
        public void AddChild(RecordCursor rs)
        {
            if(this.items == null)
            {
                this.items = new StringifiableArrayList();
            }

            if(rs != null)
            {
                this.items.Add(rs);
            }
        }

        /// <summary>
        /// Returns false when position is outside the list, so running past the last child reads as
        /// end of data.
        /// </summary>
        public override bool Advance()
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.Advance();
            }

            return false;
        }

        /// <summary>
        /// Moves to the next child only while one remains. With three children, position goes from
        /// 0 to 1 to 2, and a third call returns false with position left at 2. Rows of the new
        /// child are read by calling Advance afterwards.
        /// </summary>
        public override bool MoveNext()
        {
            if((this.position + 1) < this.items.Size())
            {
                this.position ++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Later children are not checked. With no list, or no non-null children, the result is
        /// true.
        /// </summary>
        public override bool IsClosed()
        {
            if(this.items != null)
            {
                for(int i=0; i<this.items.Size(); i++)
                {
                    RecordCursor rs = (RecordCursor)this.items.GetItemAt(i);
                    if(rs != null)
                    {
                        return rs.IsClosed();
                    }
                }
            }
            return true;
        }

        public bool IsEmpty()
        {
            return this.items == null;
        }

        /// <summary>
        /// Returns null for a position outside 0 to Size-1, which the forwarding members below turn
        /// into 0, false or null.
        /// </summary>
        private RecordCursor GetCurrResultSet()
        {
            object resultset;

            if((this.position < 0) || (this.position >= this.items.Size()))
            {
                return null;
            }

            resultset = (RecordCursor)this.items.GetItemAt(this.position);

            return (RecordCursor)resultset;
        }

        public override int GetFieldCount()
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.GetFieldCount();
            }

            return 0;
        }

        public override string GetFieldName(int index)
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.GetFieldName(index);
            }

            return null;
        }

        public override object GetFieldValue(int index)
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.GetFieldValue(index);
            }

            return null;
        }

        public override string GetFieldTypeName(int index)
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.GetFieldTypeName(index);
            }

            return null;
        }

        public override string GetFieldString(int index)
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.GetFieldString(index);
            }

            return null;
        }

        public override string GetText()
        {
            RecordCursor rs = GetCurrResultSet();
            if(rs != null)
            {
                return rs.GetText();
            }

            return null;
        }

        /// <summary>
        /// Children are closed but stay in the list, and position is unchanged.
        /// </summary>
        public override void Close()
        {
            if(this.items != null)
            {
                for(int i=0; i<this.items.Size(); i++)
                {
                    RecordCursor rs = (RecordCursor)this.items.GetItemAt(i);
                    if(rs != null)
                    {
                        rs.Close();
                    }
                }
            }
        }
    }
}
