/*
 * Writes one byte stream across a series of numbered part files, each no longer than the part
 * size. Open closes the current part, puts the running part counter into the template's '?' run
 * when the part size is positive, checks the overwrite flag and creates the new target. WriteBlock
 * splits data at part boundaries and opens the next part as soon as one fills, while Write(int)
 * opens it only before a byte that would overflow the current part. Two static helpers set a keyed
 * hash's key and read a socket's remote endpoint.
 */
using System;
using System.IO;


namespace SFTPConnector10U{

    internal sealed class SplitFileWriter:ChainedStream
    {
        internal ChainedStream Target;
              /// <summary>
              /// s is the template name, rs the part size (0 or less disables splitting), and ks
              /// the bytes written to the current part.
              /// </summary>
              private string s=""; private long rs=0; private long ks=0;
        public SplitFileWriter(string aFileName, long lPartSize, bool Overwrite)
        {
            s="";
            ks=0;
            // Pending is the number placed in the next part name, and it ends up equal to the
            // count of numbered parts created.
            Pending=0;
            rs=lPartSize;
            s+=aFileName;
            // Dirty holds the Overwrite flag that Open checks.
            Dirty=Overwrite;
            Open(aFileName);
        }

        private void Open(string aFileName)
        {
			try
			{
                bool bb1 = (Target!=null);
                if(bb1) { Target.Flush(); Target.Close(); }
			}
			catch(IOException)
			{
				throw(new SftpException2(304, "Error closing file \"" + aFileName + "\"."));
			}

            // The byte count restarts for each new part.
            ks=0;
			if((rs>0)&&(aFileName.IndexOf('?')>0))
			{
                int pp1 = aFileName.IndexOf('?');
                int q=0;
                int num2 = pp1;
				while(num2<aFileName.Length)
				{
                    bool bb2 = (aFileName[num2]=='?');
					if(bb2)
					{
                        q++;
                        num2 ++;
                        continue;
                    }
					else break;
                };
                // Example: template "out.??" with Pending 3 gives "out.03"; longer numbers are not
                // truncated.
                string obj2 = "" + Pending;
                while(q>obj2.Length)
                {
                    obj2="0"+obj2;
                }
				aFileName = aFileName.Substring(0, pp1) + obj2 + aFileName.Substring(pp1 + q);
                Pending++;
            }
            // An existing file is refused unless Overwrite was true.
            bool bb4 = (new RemoteFile(aFileName)).Exists()&&(!(Dirty));
            if(bb4)
            {
                throw new SftpException2(8, "File \"" + aFileName + "\" exists and Overwrite is set to false.");
            }

            try
            {
                Target = new DelegatingStream(new Credentials(aFileName));
            }
            catch(IOException)
            {
                throw(new SftpException2(3, "Cannot create file \"" + aFileName + "\"."));
            }
		}

        public override void Write(string text)
        {
            Write(PemCodec.DefaultEncoding().GetBytes(text));
        }

        public override void Write(long bt_long)
        {
            // The cast keeps only the low 32 bits before the single-byte path.
            Write((int)bt_long);
        }

        public override void Write(char bt_char)
        {
            Write((int)bt_char);
        }

        public override void Write(byte[] buf)
        {
            this.WriteBlock(buf, 0, buf.Length);
        }

        public override void WriteBlock(byte[] b, int off, int len)
        {
            int to_write;
            bool bb1 = (b==null);
            if(bb1)
		    {
			    throw new NullReferenceException();
            }
            bool bb2 = ((off < 0) || (off > b.Length) || (len < 0) ||
                 ((off + len) > b.Length) || ((off + len) < 0));
			if(bb2)
			{
				throw new Exception();
			}
			bool bb3 = (len==0);
			if(bb3) return;

			while(len>0)
			{
                to_write = len;
                bool bb4 = (rs > 0);
				// Example: rs 100, ks 90 and len 25 write 10 bytes, open the next part, then write
				// the remaining 15.
				if(bb4) to_write = (int)Math.Min(len, (rs-ks));
                Target.WriteBlock(b, off, to_write);
				off += to_write;
				len -= to_write;
                ks += to_write;
				// A part that fills exactly opens the next part at once, even if no more data
				// follows.
				bool bb5 = ((rs > 0) && (ks >= rs));
				if(bb5)
				{
                    Open(s);
				}
            };
        }

        public override void Flush()
        {
            Target.Flush();
        }
        public override void Close()
        {
            Target.Close();
        }

        public override void Write(int buf)
        {
			// This path opens the next part only when another byte actually arrives.
			bool bb1 = ((rs > 0) && (ks >= rs));
			if(bb1)
			{
                Open(s);
			}
            try
            {
                Target.Write(buf);
            }
            catch(IOException)
            {
                throw(new SftpException2(3, "Cannot create file \"" + s + "\"."));
            }
        	// Counted after the write, so a failed write does not advance the part's byte count.
        	ks++;
        }
        public int GetFileIndex()
        {
            int value = Pending;
            return value;
        }

        /// <summary>
        /// The short and char parameters are ignored.
        /// </summary>
        internal static void ApplyKey<T0>(T0 algorithm, byte[] key, short unusedA, char unusedB) where T0 : System.Security.Cryptography.KeyedHashAlgorithm
        {
            algorithm.Key = key;
        }

        internal static System.Net.EndPoint GetRemoteEndPoint<T0>(T0 socket, short unusedA, char unusedB) where T0 : System.Net.Sockets.Socket
        {
            object endPoint = socket.RemoteEndPoint;
            return endPoint as System.Net.EndPoint;
        }
    }
}
