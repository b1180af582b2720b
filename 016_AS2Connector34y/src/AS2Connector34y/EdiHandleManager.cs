namespace AS2Connector34y
{
#region Using directives



using MelmeTro;
using StreamWrapper = QuadeRix.StreamWrapper;

#endregion


/// <summary> This utility class providex some helper static methods to get edistreamreader and edistreamwrite handles</summary>
public class EdiHandleManager
{
	/// <summary> The current resource id</summary>
	private static int handleCounter = 0;
	
	/// <summary> The table stored the edistreamreader and edistreamwriter objects</summary>
	private static ObjectHashtable handles = new ObjectHashtable();
	/// <summary>
	/// Guards handle creation; lookups and CloseHandle read and remove entries without taking this
	/// lock.
	/// </summary>
	private static System.Object syncRoot = new System.Object();
	
	/// <summary> Gets the EDIStreamReader by the handle
	/// 
	/// </summary>
	/// <param name="handle">The handle
	/// </param>
	/// <returns> The EDIStreamReader
	/// </returns>
	/// <throws>  RSBException </throws>
	protected internal static VdaReader GetEdiReader(System.String handle)
	{
		System.Object ret = GetObject(handle);

		if (ret is VdaReader)
		{
			return (VdaReader) ret;
		}
		else
		{
			// Reached when the handle exists but refers to a writer; an unknown handle fails
			// earlier in GetObject.
			throw (new TaskException("The mode is not matched. The handle is not a valid EDIReader handle."));
		}
	} //getReader

	
	/// <summary> Gets the reader object from the RSBContext, the operation will be automatically closed after RSBContext closed.
	/// 
	/// </summary>
	/// <param name="ctx">The current RSBContext
	/// </param>
	/// <returns> The reader object
	/// </returns>
	/// <throws>  RSBException </throws>
	protected internal static VdaReader GetReaderFromContext(RSBContext ctx)
	{
		return GetEdiReader(ctx.GetInput("handle")) ;
	}
	
	/// <summary> Gets the EDIStreamWriter by the handle
	/// 
	/// </summary>
	/// <param name="handle">The handle
	/// </param>
	/// <returns> The EDIStreamWriter
	/// </returns>
	/// <throws>  RSBException </throws>
	protected internal static VdaWriter GetEdiWriter(System.String handle)
	{
		System.Object ret = GetObject(handle);
		
		if (ret is VdaWriter)
		{
			return (VdaWriter) ret;
		}
		else
		{
			throw (new TaskException("The mode is not matched. The handle is not a valid EEDIWriter handle."));
		}
	} //getWriter
	
	/// <summary> Gets the writer object from the RSBContext, the operation will be automatically closed after RSBContext closed.
	/// 
	/// </summary>
	/// <param name="ctx">The current RSBContext
	/// </param>
	/// <returns> The writer object
	/// </returns>
	/// <throws>  RSBException </throws>
	protected internal static VdaWriter GetWriterFromContext(RSBContext ctx)
	{
		return GetEdiWriter(ctx.GetInput("handle")) ;
	}
	
	/// <summary> Register the instance of EDIStreamReader or EDIStreamWriter to a table
	/// 
	/// </summary>
	/// <param name="ctx">The consumer's context
	/// </param>
	/// <throws>  Exception </throws>
	protected internal static System.String CreateHandleByMode(RSBContext ctx)
	{
		// Any mode other than WRITE, including a missing one, opens a reader.
		if (EqualsIgnoringCase((System.String) ctx.GetInput("mode"), "WRITE"))
		{
			return RegisterWriter(ctx);
		}
		else
		{
			return RegisterReader(ctx);
		}
	} //RegisterObject
	
	/// <summary> Closes the reader named by the specified handle.
	/// 
	/// </summary>
	/// <param name="ctx">The consumer's context which contains the handle of stream reader or writer.
	/// </param>
	/// <throws>  RSBException </throws>
	protected internal static void  CloseHandle(RSBContext ctx)
	{
		System.Object handle = ctx.GetInput("handle");
		
		// A handle can be closed only once, since it is removed from the table afterwards; a
		// second close throws.
		if (handle is System.String && handles.ContainsKey((System.String) handle))
		{
			System.Object instance = handles.GetValue((System.String) handle);
			
			if (instance is VdaReader)
			{
				((VdaReader) instance).Close();
			}
			else if (instance is VdaWriter)
			{
				VdaWriter writer = (VdaWriter) instance;
				
				try
				{
					((VdaWriter) writer).Reset();
					((VdaWriter) writer).Close();
				}
				finally
				{
					((VdaWriter) writer).GetRetryCount();
				}
			}
			
			
			// The entry is removed only after Close succeeds; if Close throws, the handle stays
			// registered.
			handles.RemoveValue((System.String) handle);
		}
		else
		{
			throw (new TaskException("The handle '" + ((System.String) handle) + "' is invalid."));
		}
	} //CloseReader
	
	
	/// <summary> Gets the reference to the EDIFile object which is created by connector and is associated with the stream.</summary>
	private static StreamWrapper GetEdiFile(RSBContext ctx)
	{
		System.Object loadfromdir = ctx.GetInput("edifile");
		
		if (loadfromdir is System.String && (((System.String) loadfromdir).Length > 0))
		{
			// A non-string or empty edifile input yields no file, and the reader is registered
			// unloaded.
			return (StreamWrapper) FileHelper.OpenRead(ctx, (System.String) loadfromdir) ;
		}
		else
		{
			return null;
		}
	} //getEDIFile
	
	/// <summary> Gets the reference to the EDIFile object which is created by user and is associated with the stream.</summary>
	private static StreamWrapper GetEdiFileByRefCheckMap(RSBContext ctx)
	{
		System.Object edifile = ctx.GetInput("edifile");
		
		if (edifile != null && (((System.String) edifile).Length > 0))
		{
			return (StreamWrapper) FileHelper.CreateWriteStream(ctx, (System.String) edifile) ;
		}
		else
		{
			return null;
		}
	} //getEDIFileByRefCheckMap
	
	/// <summary> Generate the operation object's handle</summary>
	private static System.String NextHandle()
	{
		// Handles are successive counter values, so each is unique for the life of the process
		// unless the counter overflows.
		System.Object handle = "" + (++handleCounter);
		
		return ((System.String) handle);
	} //getHandle
	
	
	/// <summary> Returns true if standard equals to str(Ignoring case), false other.
	/// 
	/// </summary>
	/// <param name="standard">The standard name
	/// </param>
	/// <param name="str">The string to compare
	/// </param>
	/// <returns> True if standard equals to str, false otherwise
	/// </returns>
	private static bool EqualsIgnoringCase(System.String standard, System.String str)
	{
		// A null standard takes a separate comparison path, so str.ToUpper is never reached with a
		// null left side.
		if (standard == null)
		{
			return standard == str;
		}
		else
		{
			return standard.ToUpper().Equals(str.ToUpper()) ;
		}
	} //equalsIgnoringCase
	
	
	/// <summary> Register an edireader</summary>
	private static System.String RegisterReader(RSBContext ctx)
	{
		VdaReader reader = new VdaReader();
		System.Object standard = ctx.GetInput("standard");
		
		if (EqualsIgnoringCase((System.String) standard, "X12"))
		{
			reader.SetState(0);
		}
		else if (EqualsIgnoringCase((System.String) standard, "EDIFACT"))
		{
			reader.SetState(1);
		}
		else if (EqualsIgnoringCase((System.String) standard, "VDA"))
		{
			reader.SetState(20);
		}
		else
		{
			// An unrecognized or missing standard falls back to the same state as X12.
			reader.SetState(0);
		}
		
		if (reader.IsIdle())
		{
			reader.SetTimeout(0);
			System.Object schemaFiles = ctx.GetInput("schemafile");
			if (!FileHelper.IsNullOrEmpty((System.String) schemaFiles))
			{
				// A directory adds each file it holds; otherwise the value is taken as a single
				// path.
				if (FileHelper.IsDirectory((System.String) schemaFiles))
				{
					System.String[] fileList;
					try
					{
						fileList = FileHelper.SplitString((System.String) schemaFiles, "*");
						for (int i = 0; i < fileList.Length; i++)
						{
							reader.SetKeyPath(fileList[i]);
						}
					}
					catch (System.IO.IOException ex)
					{
						throw (new TaskException(ex));
					}
				}
				else
				{
					reader.SetKeyPath((System.String) schemaFiles);
				}
			}
		} //if
		
		
		StreamWrapper edifile = GetEdiFile(ctx);
		if (edifile != null)
		{
			try
			{
				reader.Load((StreamWrapper) edifile);
			}
			finally
			{
				try
				{
					((StreamWrapper) edifile).Close();
				}
				catch (System.IO.IOException ex)
				{
					throw (new TaskException(ex));
				}
			}
		}
		
		
		lock (syncRoot)
		{
			System.Object handle = NextHandle();
			// The handle is returned even if already present, in which case the reader is not
			// stored.
			if (!handles.ContainsKey((System.String) handle))
			{
				handles.SetValue((System.String) handle, reader);
			}
			return (System.String) handle;
		}
	}
	
	/// <summary> Register an edi stream writer</summary>
	private static System.String RegisterWriter(RSBContext ctx)
	{
		VdaWriter writer = new VdaWriter();
		System.Object standard = ctx.GetInput("standard");
		
		if (EqualsIgnoringCase((System.String) standard, "X12"))
		{
			writer.SetState(0);
		}
		else if (EqualsIgnoringCase((System.String) standard, "EDIFACT"))
		{
			writer.SetState(1);
		}
		else if (EqualsIgnoringCase((System.String) standard, "VDA"))
		{
			writer.SetState(20);
		}
		else
		{
			writer.SetState(0);
		}
		
		if (writer.IsIdle())
		{
			// Set before any file is attached, so the writer closes its stream at the end of each
			// interchange.
			writer.Lookup("CloseStreamAfterInterchange=true");
			System.Object schemaFiles = ctx.GetInput("schemafile");
			if (!FileHelper.IsNullOrEmpty((System.String) schemaFiles))
			{
				if (FileHelper.IsDirectory((System.String) schemaFiles))
				{
					System.String[] fileList;
					try
					{
						fileList = FileHelper.SplitString((System.String) schemaFiles, "*");
						for (int i = 0; i < fileList.Length; i++)
						{
							writer.SetCertificatePath(fileList[i]);
						}
					}
					catch (System.IO.IOException ex)
					{
						throw (new TaskException(ex));
					}
				}
				else
				{
					writer.SetCertificatePath((System.String) schemaFiles);
				}
			}
		} //if
		
		StreamWrapper edifile = GetEdiFileByRefCheckMap(ctx);
		if (edifile != null)
		{
			// Unlike the reader, the attached file is not closed here; it stays with the writer
			// until CloseHandle.
			writer.Attach((StreamWrapper) edifile) ;
		}
		
		lock (syncRoot)
		{
			System.Object handle = NextHandle();
			if (!handles.ContainsKey((System.String) handle))
			{
				handles.SetValue((System.String) handle, writer);
			}
			return (System.String) handle;
		}
	} //registerWriter
	
	

	/// <summary> Gets the EDIStreamReader or EDIStreamWriter object by the handle
	/// 
	/// </summary>
	/// <param name="handle">The handle
	/// </param>
	/// <returns> The EDIStreamReader Or EDIStreamWriter
	/// </returns>
	/// <throws>  RSBException </throws>
	private static System.Object GetObject(System.String handle)
	{
		// A null or unknown handle throws instead of returning null, so callers never get a null
		// object.
		if (handle != null && (handles.ContainsKey((System.String) handle)))
		{
			return handles.GetValue((System.String) handle);
		}
		else
		{
			throw (new TaskException("The handle '" + handle + "' is invalid."));
		}
	} //getObject
	
} // EdiHandleManager


}
