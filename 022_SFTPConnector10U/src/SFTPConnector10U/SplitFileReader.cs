/*
 * Reads a series of numbered part files as one continuous byte stream. The name given to the
 * constructor is kept as a template. When it holds a run of '?' characters after its first
 * character, Open puts the current part number in place of that run, zero-padded to the run's
 * length, and advances the counter in lG. ReadByte and GetSize open the next part when the current
 * one reports a size of 0, and reading ends with -1 once a later part cannot be opened. ReadBlock
 * is built on ReadByte, so every byte passes through that part-switching check.
 */
using System;
using System.IO;

namespace SFTPConnector10U{

    internal sealed class SplitFileReader: ChainedStream
    {
        /// <summary>
        /// IsSet is true while part numbering is active. Index is the number for the next part, so
        /// after parts 0 to n-1 have opened it equals n; without a '?' run it stays 0.
        /// </summary>
        private CodeLengthEncoder.CodeState lG = new CodeLengthEncoder.CodeState();
            /// <summary>
            /// The unfilled template name, which every later Open call reuses.
            /// </summary>
            private string s="";
        public SplitFileReader(string aFileName)
        {lG.IsSet=(false);
lG.Index=(0);
s="";
s=aFileName;
            Open(aFileName);
        }


        private void Open(string aFileName)
        {

		// The current part is flushed before switching; an IOException here becomes error 304.
		try
		{
            bool bb1 = (Parent!=null);
			if(bb1) Parent.Flush();
		}
		catch(IOException)
		{
			throw(new SftpException2(304, "Error closing file \"" + aFileName + "\"."));
		}


            // startIndex is 0 only for the first part, and it decides below whether a missing file
            // is an error or the normal end of the sequence.
            int startIndex = lG.Index;
            // A '?' at position 0 is not treated as a placeholder, because IndexOf must be greater
            // than 0.
            bool bb2 = (aFileName.IndexOf('?')>0);
            bool bb3 = bb2;
			if(bb3)
			{lG.IsSet = true;
                int pp1 = aFileName.IndexOf('?');
                int num2 = 0;
                int num3 = pp1;
                while(num3<aFileName.Length)
                {
                    bool bb4 = (aFileName[num3]=='?');
                    if(bb4)
                    {
                        num2++;
                        num3 ++;
                        continue;
                    }
                    else break;
                };
                // Example: template "data.???" with Index 7 gives "data.007". Padding never
                // truncates, so Index 1234 with "data.??" gives "data.1234".
                string s1 = "" + lG.Index;
                while(num2>s1.Length)
                {
                    s1="0"+s1;
                }
				// Only the first run of '?' is replaced; any later '?' stays in the name.
				aFileName = aFileName.Substring(0, pp1) + s1 + aFileName.Substring(pp1 + num2);
lG.Index++;
            }

			// The existence check applies only to the first part; later parts depend on the open
			// attempt below.
			bool bb5 = (!((new RemoteFile(aFileName)).Exists()));
			bool bb6 = bb5 && (startIndex==0);
			if(bb6)
			{
				throw(new SftpException2(4, "File \"" + aFileName + "\" does not exist."));
			}

			try
			{
				Parent = new WrappedStream(new FileBackedStream(aFileName));
			}
			catch(IOException)
			{
				// For a later part, a failed open ends the sequence. Parent becomes null so reads
				// return -1, numbering stops, and Index is rolled back so GetFileIndex reports the
				// parts actually opened.
				bool bb7 = (startIndex>0);
				if(bb7)
				{
					Parent = null;
                    lG.IsSet=false;
                    lG.Index--;
				}
				else
				{
					throw(new SftpException2(4, "Cannot open file \"" + aFileName + "\" for reading."));
				}
			}
        }

        public override int ReadByte()
        {
            int result;
			// GetSize may itself open the next part; if the size is still 0 afterwards, Open is
			// called once more here.
			bool bb12 = (!(lG.IsSet) || GetSize()!=0);
			if(!bb12)
			{
                Open(s);
			}
            result = (Parent == null ? -1 : Parent.ReadByte());
            return result;
        }

        public override int Read(byte[] aBytes)
        {
            int n = this.ReadBlock(aBytes, 0, aBytes.Length);
            return n;
        }

        public override int ReadBlock(byte[] b, int off, int len)
        {
            int i;
            int result, total;
            bool bb3 = (b==null);
            if(bb3)
            {
                throw new NullReferenceException();
            }
            // The (off + len) < 0 test catches integer overflow of the sum.
            bool bb4 = ((off < 0) || (off > b.Length) || (len < 0) || ((off + len) > b.Length) || ((off + len) < 0));
            bool bb5 = bb4;
            if(bb5)
            {
                throw new Exception();
            }
            bool bb6 = (len==0);
            bool bb7 = bb6;
            if(bb7)
            {
                result = 0;
            }
            else
            {

                // The first byte is read outside the try block, so an IOException on it
                // propagates. A -1 here means every part is exhausted.
                i = ReadByte();
                bool bb8 = (i==-1);
                bool bb9 = bb8;
                if(bb9)
                    result = -1;
                else
                {


                    b[off] = (byte)i;
                    total = 1;
                    // An IOException after at least one byte is swallowed, and the count read so
                    // far is returned.
                    try
                    {
                        while(total < len)
                        {

                            i = ReadByte();
                            bool bb10 = (i==-1);
                            bool bb11 = bb10;
                            if(bb11)
                                break;


                            if (b!=null)
                                b[off + total] = (byte)i;

                            total++;
                        }

                    }
                    catch(IOException)
                    {
                    }

                        result = total;
                }
            }
            return result;
        }

        public override long Seek(long offset)
        {
            // The offset applies only within the currently open part, and Parent must not be null.
            return Parent.Seek(offset);
        }


        public override int GetSize()
        {
            int result;
			// Parent.GetSize() is called directly here, so a part must be open whenever numbering
			// is active.
			bool bb12 = (!(lG.IsSet) || Parent.GetSize()!=0);
			if(!bb12)
			{
                Open(s);
			}
            result = (Parent == null ? 0 : Parent.GetSize());
            return result;
        }

        public override void Flush()
        {
            bool bb14 = (Parent!=null);
            if(bb14)
            {
                Parent.Flush();
            }
        }

        public override bool HasPendingData()
        {
            bool result = Parent != null && Parent.HasPendingData();
            return result;
		}
		public int GetFileIndex()
		{
            int value = lG.Index;
			return value;
		}
    }
}
