namespace QuadeRix
{
	using System;
	using MelmeTro;
	using System.Linq;
	using System.Xml.Schema;
	using static MelmeTro.src.executeTemplate_rsb;
	
	/// <summary>
	/// Preamble part of a message.
	/// </summary>
	///
    internal sealed class PreambleDocument 
		: RnifHeaderBase
	{
		/// <summary>
		/// These are the values kept for the usage code.
		/// </summary>
		private const int UsageCodeTest = 0;
		private const int UsageCodeProduction = 1;
		/// <summary>
		/// These values are compared with GetVersion() to pick the element layout and the DOCTYPE.
		/// </summary>
		private const int SchemaVersion10 = 0;
		private const int SchemaVersion20 = 1;

		private TextBuffer2 versionIdentifier;
		private TemplateState usageState;

		/// <summary>
		/// Creates the preamble and assigns the field defaults.
		/// </summary>
		///
		public PreambleDocument(object aa) : base (aa, "Preamble")
		{
			// The declaration flag and usage code live in usageState, so it is created before the
			// defaults are assigned.
			usageState = new TemplateState();
			dateStore= new TextBuffer2();
			versionIdentifier= new TextBuffer2();
			usageState.RetryCount = 0;
			affirmationStore= new TextBuffer2();
			usageState.IsActive = true;
	      
			// Fields_Initialize
			GetSigningCertificate();
		}
		/// <summary>
		/// Assigns defaults to all serialization fields of instance.
		/// </summary>
		///
		protected internal void GetSigningCertificate()
		{
			// The inner catch drops a ConnectionException from any default, and the remaining
			// defaults are then skipped; FinalizeParser runs in every case.
			try
			{
				try
				{
					#region message_initialization
					#region singles
					AddSignedElementId("");
					SetVersionIdentifier("");
					// New messages start as Test; Production has to be set explicitly.
					SetUsageMode(UsageCodeTest);
					SetDateTimeStamp("");
					#endregion
					#endregion
				}
				catch (ConnectionException)
				{
				}
			}
			finally
			{
				base.FinalizeParser();
			}
		}
		/// <summary>
		/// Serializes an instance of this message class into an XML element.
		/// </summary>
		///
		protected internal override string BuildContent()
		{
			#region message_serialization
			#region singles
			TextBuffer2 sb = new TextBuffer2();
			if (usageState.IsActive)
			{
				sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
	
				// The DOCTYPE follows the schema version; a version other than 1.0 or 2.0 gets the
				// declaration with no DOCTYPE.
				if (GetVersion()== SchemaVersion20)
				{
					sb.Append("<!DOCTYPE Preamble SYSTEM \"Preamble_MS_V02_00.dtd\">\r\n");
				}
				else if (GetVersion()== SchemaVersion10)
				{
					sb.Append("<!DOCTYPE Preamble SYSTEM \"PreamblePartMessageGuideline.dtd\">\r\n");
				}
			}
			WriteStartElement(sb,"Preamble",0,true);
			// Version 2.0 nests the authority code and version under wrapper elements and writes
			// no timestamp or usage code; only version 1.0 writes those.
			if (GetVersion()== SchemaVersion20)
			{
		
				WriteNestedElement(sb,"standardName","GlobalAdministeringAuthorityCode",dateStore,1);
				WriteNestedElement(sb,"standardVersion","VersionIdentifier",versionIdentifier,1);
			}
			else if (GetVersion()== SchemaVersion10)
			{
				WriteElement(sb,"DateTimeStamp",affirmationStore,1);
				WriteElement(sb,"GlobalAdministeringAuthorityCode",dateStore,1);
				// The usage code goes in RetryCount; values other than 0 or 1 write no
				// GlobalUsageCode element at all, while reading accepts only test or production.
				switch (usageState.RetryCount) 
				{
					case UsageCodeTest:
						WriteElementValue(sb,"GlobalUsageCode","Test",1);
						break;
					case UsageCodeProduction:
						WriteElementValue(sb,"GlobalUsageCode","Production",1);
						break;
				}
				WriteElement(sb,"VersionIdentifier",versionIdentifier,1);
			}
			WriteEndTagIndented(sb,"Preamble",0);
			// The elements are indented one level inside the Preamble start and end tags.
			string stringToReturn = sb.GetText();
			#endregion
			//Return the string;
			return stringToReturn;
			#endregion
		}
		/// <summary>
		/// deserialize, a.k.a. load, from an XML element into this message instance.
		/// </summary>
		///
		protected internal override void ValidateContent()
		{
			TextBuffer2 currentParticle;
			if (GetVersion()== SchemaVersion20)
			{
				// Under version 2.0 only the authority code and version are read, so the timestamp
				// and usage mode keep whatever values they already held.
				SetFieldValue(dateStore,"/Preamble/standardName/GlobalAdministeringAuthorityCode",true);
				SetFieldValue(versionIdentifier,"/Preamble/standardVersion/VersionIdentifier",true);
			}
			else if (GetVersion()== SchemaVersion10)
			{
				SetFieldValue(versionIdentifier,"/Preamble/VersionIdentifier",true);
				SetFieldValue(affirmationStore,"/Preamble/DateTimeStamp",true);
				SetFieldValue(dateStore,"/Preamble/GlobalAdministeringAuthorityCode",true);
				currentParticle = new TextBuffer2();
				SetFieldValue(currentParticle,"/Preamble/GlobalUsageCode",true);
				// A GlobalUsageCode other than test or production fails the whole load with error
				// 3008 instead of keeping the previous mode.
				if (currentParticle.dv("test")) 
				{
					usageState.RetryCount = UsageCodeTest;
				}
				else if (currentParticle.dv("production")) 
				{
					usageState.RetryCount = UsageCodeProduction;
				}
				else
				{
					throw new ConnectionException( 3008,"Unknown value for GlobalUsageCode.");
				}
			}
		}
		#region multipleC#
		internal sealed class BufferState
		{
			internal int j;
			internal int w;
			internal string u;
			internal long K;
			internal long g;
			internal long h;
			internal StreamWrapper v;
			internal byte[] D;
			internal bool a;

			internal BufferState()
			{
			}
		}
		#endregion
		#region setterC#
		/// <summary>
		/// Whether the XML declaration and the DOCTYPE are written.
		/// </summary>		
		public bool GetContent()
		{
			bool stringToReturn =  usageState.IsActive;
			return stringToReturn;
		}
			/// <summary>
		/// GlobalAdministeringAuthorityCode
		/// 	meaning:	Abbreviation indicating which standards body is responsible for standards.
		/// </summary>
		///
		public string GetAuthorityCode()
		{
			string stringToReturn = dateStore.GetText();
			return stringToReturn;
		}
			/// <summary>
		/// VersionIdentifier
		/// 	meaning:	Version Identifier for the standard.
		/// </summary>
		///
		public string GetVersionIdentifier()
		{
			string stringToReturn = versionIdentifier.GetText();
			return stringToReturn;
		}
			/// <summary>
		/// GlobalUsageCode
		/// 	meaning:	Indicates Production or Test.
		/// </summary>
		///
		public int GetUsageMode()
		{
			int stringToReturn =  usageState.RetryCount;
			return stringToReturn;
		}
			/// <summary>
		/// DateTimeStamp
		/// 	meaning:	The Time at which this message was created.
		/// </summary>
		///
		public string GetTimeoutValue()
		{
			string stringToReturn = affirmationStore.GetText();
			return stringToReturn;
		}
			/// <summary>
		/// Sets whether the XML declaration and the DOCTYPE are written.
		/// </summary>
		///
		public void SetDeclarationIncluded(bool aa)
		{
			usageState.IsActive = aa;		}
			
		/// <summary>
		/// GlobalAdministeringAuthorityCode
		/// 	meaning:	Abbreviation indicating which standards body is responsible for standards.
		/// </summary>
		///
		public void AddSignedElementId(string aa)
		{
			WriteString(dateStore,aa);		}
			
		/// <summary>
		/// VersionIdentifier
		/// 	meaning:	Version Identifier for the standard.
		/// </summary>
		///
		public void SetVersionIdentifier(string aa)
		{
			WriteString(versionIdentifier,aa);		}
			
		/// <summary>
		/// GlobalUsageCode
		/// 	meaning:	Indicates Production or Test.
		/// </summary>
		///
		public void SetUsageMode(int aa)
		{
			// Any integer is stored unchecked; only 0 (Test) and 1 (Production) give a
			// GlobalUsageCode element when writing version 1.0.
			usageState.RetryCount = aa;
			this.isDirty =   true;
		}
			
		/// <summary>
		/// DateTimeStamp
		/// 	meaning:	The Time at which this message was created.
		/// </summary>
		///
		public void SetDateTimeStamp(string aa)
		{
			WriteString(affirmationStore,aa);		}
			#endregion
	}
}
