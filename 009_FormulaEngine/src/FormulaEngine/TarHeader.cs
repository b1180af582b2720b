/*
 * Holds the metadata and data source of one tar entry behind getters and setters over private
 * fields. Both constructors set the permission mode to "644", which SetModeFromString validates
 * and turns into an eight-byte field through BuildModeBytes and WriteModeField. SetEntryType also
 * updates the link flag. ResolveSource chooses which stream supplies the entry's bytes: an
 * in-memory stream when sourceBytes holds data, else the data source given to the constructor.
 * Clone makes a shallow copy.
 */
using System;

namespace FormulaEngine {
	// Describes a single tar entry: its name, owner, size, times, permissions and data source.
	internal class TarHeader : XmlNodeBase {
        /// <summary>
        /// Allocates the eight-byte mode field and fills it through WriteModeField; g must hold at
        /// least three bytes.
        /// </summary>
        public static byte[] BuildModeBytes(byte[] g)
        {
            byte[] result = new byte[8];
            TarHeader.WriteModeField(g, result);
            byte[] modeBytes = result;
            return modeBytes; 
        }

        /// <summary>
        /// Writes the ASCII digits "0100", then the three permission digits, then a terminating
        /// zero byte, so LJ must be at least eight bytes long. For "644" the result is
        /// 48,49,48,48,54,52,52,0.
        /// </summary>
        public static void WriteModeField(byte[] g, byte[] LJ)
        {
            // <remarks>
            // Convert the permission description to the file header. Input number must
            // be a triple digit octal ASCII number from 0 to 7.
            // </remarks>

            // Numeric, left zero pad
            LJ[0] = 48; // 0
            LJ[1] = 49; // 1
            LJ[2] = 48; // 0
            LJ[3] = 48; // 0
            LJ[4] = g[0]; // 6, Default Permissions (Read/Write, RW)
            LJ[5] = g[1]; // 4
            LJ[6] = g[2]; // 4
            LJ[7] = 0;
        }

		private bool        isLink         = false;
		private bool        isReadOnly     = false;
		private int         userId         = 0;
		private int         groupId        = -1;
		private int         entryType      = 0;
		private string      userName       = "";
		private string      fileName       = "";
		private string      linkName       = "";
		private string      groupName      = "";
		private long        fileSize       = 0;
		/// <summary>
		/// modifiedTicks stays -1 until SetModifiedTicks is called, and GetModifiedTime treats any
		/// other value as the cue to return modifiedCache instead of probing the file system.
		/// </summary>
		private long        modifiedTicks  = -1;
		private long        deviceId       = 0;
		private long        modifiedCache  = -1;
		private byte[]      modeBytes      = null;
		private byte[]      content        = null;
		private StreamWrapper2 dataSource  = null;
		/// <summary>
		/// ResolveSource uses sourceBytes in place of dataSource whenever it is non-null and
		/// non-empty; sourceStream caches the stream built from it.
		/// </summary>
		private byte[]      sourceBytes    = CommonConstants.EmptyBytes;
		private StreamWrapper2 sourceStream = null;


		// ***********************************************************************
		// CONSTRUCTORS
		// ***********************************************************************

        public TarHeader(string fileName, StreamWrapper2 dataSource) 
		{
         // <param name="fileName">Input or Target file or folder name.</param>
         // <param name="dataSource">Input or Target data source.</param>
         //

         this.fileName   = fileName;
         this.dataSource = dataSource;
         // Every header starts with a validated mode, so modeBytes is filled before any caller can
         // read it.
         this.SetModeFromString("644");
      }

		public TarHeader() 
		{
			this.SetModeFromString("644");
		}


		// ***********************************************************************
		// PROPERTIES
		// ***********************************************************************

        public bool GetIsLink() 
		{
			bool result = this.isLink;
			return result; 
		}

		public int GetUserId() 
		{
			int result = userId;
			return result;
		}

		public string GetUserName() 
		{
			string result = userName;
			return result;
		}

		public long GetFileSize() 
		{
			long result = fileSize;
			return result;
		}

		public string GetFileName() 
		{
			string result = fileName;
			return result;
		}

		public int GetGroupId() 
		{
			int result = groupId;
			return result;
		}

		public string GetLinkName() 
		{
			string result = linkName;
			return result;
		}

		public long GetModifiedTime() 
		{
			long result;

         if (modifiedTicks != -1) 
			{
				result = modifiedCache;
			} 
			else if (new FileHandle(linkName).Exists()) 
			{
				result = new FileHandle(linkName).Length();
			} 
			else 
			{
				result = -1;
			}
			return result;
		}

		public int GetEntryType() 
		{
			int result = entryType;
			return result;
		}

		public StreamWrapper2 GetDataSource()
		{
			StreamWrapper2 result = dataSource;
			return result;
		}

		public string GetGroupName()
		{
			string result = groupName;
			return result;
		}

		public byte[] GetContent()
		{
			byte[] result = content;
			return result;
		}


		// ***********************************************************************
		// SET PROPERTIES
		// ***********************************************************************
		public void SetIsLink(bool value){ this.isLink = value; }
		public void SetUserId(int value){ userId       = value; }
		public void SetUserName(string value){ userName     = value; }
		public void SetFileSize(long value){ fileSize     = value; }
		public void SetFileName(string value){ fileName     = value; }
		public void SetModifiedTicks(long value){ modifiedTicks = value; }
		public void SetGroupId(int value){ groupId      = value; }
		public void SetDeviceId(long value){ deviceId     = value; }
		public void SetLinkName(string value){ linkName     = value; }
		public void SetModifiedCache(long value){ modifiedCache = value; }
		/// <summary>
		/// Type 1 clears isLink, types 2 and 3 set it, and any other value leaves isLink as it was,
		/// so a later SetIsLink call can make the flag disagree with entryType.
		/// </summary>
		public void SetEntryType(int value)
      {
         entryType = value;
         if (value == 1)
         {
            this.isLink = false;
         }

         if (value == 2)
         {
            this.isLink = true;
         }

         if (value == 3)
         {
            this.isLink = true;
         }
      }

		public void SetGroupName(string value)
      {
         // Only null is replaced by RunnerConstants.DefaultGroupName; an empty string is stored as
         // given.
         if (value == null)
         { 
            groupName = RunnerConstants.DefaultGroupName;
         }
         else
         {
            groupName = value;
         }
      }


		public void SetIsReadOnly(bool value)
      {
         // <param name="value">A Boolean value.</param>
         //

         this.isReadOnly = value;
      }

		public void SetModeFromString(string value)
      {
         // Each character must encode to a byte from 48 to 55, the ASCII digits 0 to 7. An encoded
         // length other than three, or a digit such as 8, raises ProcessingException 129 and
         // leaves modeBytes as it was.
         byte[] t = EncodingHelpers.GetBytesDefault(value);
         int     index    = 0;

         if (t.Length != 3)
         {
            throw new ProcessingException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
         }

         while (index < 3)
         {
            if (t[index] < 48 || t[index] > 55)
            {
               throw new ProcessingException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
            } 
            index++;
         }
         modeBytes = BuildModeBytes(t);         
      }

		public void SetContent(byte[] t)
      {
         content = t;
      }


      // ***********************************************************************
      // PUBLIC METHODS
      // ***********************************************************************

      public override object Clone()
		{
		   // MemberwiseClone copies field references, so the clone shares modeBytes, content,
		   // sourceBytes and both stream objects with the original.
		   object result = MemberwiseClone() ;
			return result; 
		}


      // ***********************************************************************
      // INTERNAL METHODS
      // ***********************************************************************
		
		internal StreamWrapper2 ResolveSource()
		{
			StreamWrapper2 result;
			
		   if ( ( sourceBytes != null ) && (sourceBytes.Length > 0) )
			{
				// The ByteArrayStream is built on the first call and returned again on later calls
				// rather than rebuilt.
				if (sourceStream == null)
				{
					sourceStream = new ByteArrayStream(sourceBytes);
				}
				
				result = sourceStream;
			}
			else
			{
				// With no bytes set, the stream passed to the constructor is returned, which is
				// null for a header made with the parameterless constructor.
				result = this.GetDataSource();
			}

		   return result;
		}
	}
}
