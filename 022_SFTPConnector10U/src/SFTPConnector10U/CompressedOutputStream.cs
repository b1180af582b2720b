/*
 * Byte-oriented output stream that hands every write to a DeflatePipeline and lets subclasses add
 * framing through the OnStart and OnFinish hooks. The pipeline and innerStream fields are null
 * after construction, so they must be assigned before the first write, flush or close. The first
 * write runs OnStart once. Flush completes a sync flush, runs OnFinish, then flushes and closes
 * innerStream and sets closed, after which writes throw.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using MelmeTro;

namespace SFTPConnector10U 
{
    internal class CompressedOutputStream: ChainedStream 
    {
         protected internal DeflatePipeline pipeline = null;
         protected  internal IConnectionState innerStream = null;
        protected internal bool finished = false;

        internal bool closed = true;
        public CompressedOutputStream()
        {
            this.innerStream = null;
            pipeline = null;
            closed = false;
        }

        protected internal virtual void OnStart()
        {
            
        }

        protected internal virtual void OnFinish()
        {
            
        }

        public override void Write(int b)
        {
            var c = new byte[1];
            // The cast keeps only the low 8 bits of b, so 0x1FF is written as 0xFF.
            c[0] = (byte)b;
            WriteBlock((byte[])c, 0, 1);
        }

        public override void Write(byte[] b)
        {
            WriteBlock(b, 0, b.Length);
        }

        public override void WriteBlock(byte[] b, int c, int k)
        {
            if (closed)
                {
                throw new IOException("Output stream was already closed.");
                }
            
            // Only the start offset and the end of the range are checked; a range ending exactly
            // at b.Length is accepted.
            if ( !((c >= 0) && !(c + k > b.Length)))
                {
                throw new Exception("Array index out of bounds.");
                }
            if ( !finished)
                {
                OnStart();
                finished = true;
                }
            pipeline.WriteInput(b, c, k);
        }

        public override void Flush()
        {
            if (closed)
                {
                }
            else
                {
                
                if ( !finished)
                    {
                    OnStart();
                    }
                pipeline.SyncFlush();
                OnFinish();
                innerStream.Flush();
                innerStream.Close();
                closed = true;
                }
        }

        public override void Close()
        {
            if (closed)
                {
                throw new IOException("Output stream was already closed.");
                }
            
            // Drives the pipeline through FinishStream and flushes innerStream; unlike Flush, this
            // does not close innerStream or set closed.
            pipeline.FinishStream();
            innerStream.Flush();
        }
        
        
        /// <summary>
        /// This and the static helpers below do not read their salt arguments and forward straight
        /// to the library call; GetMethod returns null when no public method matches name and
        /// types.
        /// </summary>
        internal static System.Reflection.MethodInfo FindMethod<T0, T1>(T1 type, T0 name, Type[] types, int salt1, int salt2) where T0 : class where T1 : Type
        {
            return type.GetMethod((string)(object)name, types);
        }

        internal static void ClearList<T0>(T0 list, short salt1, int salt2) where T0 : System.Collections.ArrayList
        {
            list.Clear();
        }

        internal static void CopyFromHandle(nint source, char[] destination, int startIndex, int length, short salt1, int salt2)
        {
            Marshal.Copy(source, destination, startIndex, length);
        }

        internal static bool TryParseInt<T0>(T0 text, ref int result, short salt1, int salt2) where T0 : class
        {
            return int.TryParse((string)(object)text, out result);
        }
    }
    
    
}
