/*
 * Presents the body of an ASP.NET request as a forward-only, read-only Stream on top of the
 * request's HttpWorkerRequest. Bytes the server already preloaded, from GetPreloadedEntityBody,
 * are handed out first, and further bytes are then pulled with ReadEntityBody. The read position
 * within the preloaded bytes lives in a CachedSession.RequestContext, where index -1 means none
 * are left. Apart from Read and the Can* properties, every member throws NotSupportedException.
 */
using System;
using System.IO;
using System.Web;

namespace SFTPConnector10U{

public class WorkerRequestStream : Stream
{
    /// <summary>
    /// Holds the preloaded body while part of it is unread, and is set to null once all of it has
    /// been handed out.
    /// </summary>
    byte[] datacopy;
    private CachedSession.RequestContext __ENCODIinputStreamPosition;
    public WorkerRequestStream(HttpRequest request)
            
        {
            __ENCODIinputStreamPosition = new CachedSession.RequestContext();
            datacopy = null;
            __ENCODIinputStreamPosition.index = -1;
		HttpWorkerRequest _wr;
		 // Takes the worker request from HttpRequest's non-public instance field _wr through
		 // reflection, and keeps it in the context for all later reads.
		 _wr= (HttpWorkerRequest)typeof(HttpRequest).GetField("_wr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(request);
		__ENCODIinputStreamPosition.worker = _wr;
		// Without a preloaded body, index stays -1 and every Read goes straight to ReadEntityBody.
		datacopy = ((HttpWorkerRequest)(__ENCODIinputStreamPosition.worker)).GetPreloadedEntityBody();
        if (datacopy != null) 
        {
            __ENCODIinputStreamPosition.index = 0;
        }
    }
    /// <summary>
    /// offset and count are passed by reference, so on return they point past the copied bytes and
    /// Read asks the worker only for the rest. When count is smaller than what remains, exactly
    /// count bytes are copied. Otherwise everything left is copied and the preloaded part is
    /// finished. For example, with 100 preloaded bytes, Read(buf, 0, 40) leaves index at 40, and a
    /// later Read(buf, 0, 80) copies the last 60, leaving offset 60 and count 20.
    /// </summary>
    private int PreValueRead(byte[] buffer, ref int offset, ref int count)
    {
        if (datacopy == null) 
        {
            return 0;
        }
        try
        {
            datacopy = ((HttpWorkerRequest)(__ENCODIinputStreamPosition.worker)).GetPreloadedEntityBody();
        }
        catch (System.Exception)
        {
            datacopy = null;
        }
        int remaining = datacopy.Length - (int)(__ENCODIinputStreamPosition.index);
        if (count < (int)(remaining))//only read data from your static copy
                {
                    int copied = count;
            		Array.Copy(datacopy, __ENCODIinputStreamPosition.index, buffer, offset, copied);
            		offset += copied;
            		count -= copied;
            		__ENCODIinputStreamPosition.index += copied;
            		return copied;
            }
        else
        {
           //read the last part of the data from your static copy,
            	Array.Copy(datacopy, __ENCODIinputStreamPosition.index, buffer, offset, remaining);
           			offset += remaining;
            		count -= remaining;
            		__ENCODIinputStreamPosition.index = -1;
            		datacopy = null;
            return remaining;
        }
    }
    //overriding Stream
    public override int Read(byte[] buffer, int offset, int count)
    {
        int __ENCODIpreValueCount = PreValueRead(buffer, ref offset, ref count);//use the preValueRead method to read the statically stored portion, if needed.
        int __ENCODIresult = 0;//Stream.Read would return 0 when at end of stream.

        // Once the preloaded bytes have covered the whole request, count is 0 and the worker is
        // not read. The worker fills a temporary array from its start, which is then copied into
        // buffer at the advanced offset.
        if (count > 0) //only read if there is something left in the original stream
        {
            byte[] temp = new byte[count];       
            __ENCODIresult = ((HttpWorkerRequest)(__ENCODIinputStreamPosition.worker)).ReadEntityBody(temp, count);//don't offset temp since we are using a temp buffer.
            if (__ENCODIresult > 0) 
            {
                Array.Copy(temp, 0, buffer, offset, __ENCODIresult);//copy it into the original buffer.
            }
        }
        return __ENCODIpreValueCount + __ENCODIresult;
    }
    public override System.Boolean CanRead
    {
        get
        {
            return true;
        }
    }
    public override System.Boolean CanSeek
    {
        get
        {
            return false;
        }

    }
    public override System.Boolean CanWrite
    {
        get
        {
            return false;
        }
    }
    /// <summary>
    /// Flush, Length, Position, Seek, SetLength and Write all throw, so callers must read until
    /// Read returns 0 rather than ask for Length.
    /// </summary>
    public override void Flush()
    {
        throw new System.NotSupportedException();
    }
    public override System.Int64 Length
    {
        get
        {
            throw new System.NotSupportedException();
        }
    }

    public override System.Int64 Position
    {
        get
        {
            throw new System.NotSupportedException();
        }

        set
        {
            throw new System.NotSupportedException();
        }
    }

    public override System.Int64 Seek(long offset, System.IO.SeekOrigin origin)
    {
        throw new System.NotSupportedException();
    }
    public override void SetLength(long value)
    {
        throw new System.NotSupportedException();
    }
    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new System.NotSupportedException();
    }

    internal sealed class StreamState
    {
        internal long timestamp;
        internal bool isLocked;
        internal bool isMarked;
        internal string text;
        internal string label;
        internal bool isPending;
        internal int index;
        internal string header;
        internal string source;
        internal bool isQueued;
        internal bool isNew;
        internal string reference;
        internal bool isUpdated;
        internal bool isFinal;
        internal DigestAuth owner;
        internal int generation;
        internal string jobName;
        internal long version;
        internal string comment;
        internal int width;
        internal Inflater buffer;
        internal byte[] keyBytes;
        internal bool isAborted;
        internal bool isEnabled;
        internal int offset;
        internal System.Reflection.PropertyInfo propertyInfo;

        internal StreamState()
        {
        }
    }
}
}
