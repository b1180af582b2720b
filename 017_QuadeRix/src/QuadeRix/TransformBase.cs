/*
 * Base for transform components. It keeps the whitespace, line-ending, progress-event, logging and
 * progress fields, with getters and setters. ApplyConfigProperty reads and writes these settings
 * by name. Writing "Transform" runs one canonicalization through a temporary TransformPipe, using
 * the type, URI and options taken from the stored "TransformOptions" text. ResetParser sets the
 * defaults and is run by the constructor.
 */
using System;

namespace QuadeRix
{
	internal class TransformBase : XmlStackWriter, IStreamPosition
	{
		protected internal bool PreserveWhitespace;
		protected internal bool NormalizeLineEndings;
		protected internal bool ReadFromProgressEvent;
		protected internal bool IsResolved;
		protected internal bool WriteToProgressEvent;
		protected internal bool IsInitialized;
		protected internal int LogLevel;
		protected internal long Position;
		protected internal int Progress;
		protected internal int RangeStart;
		protected internal int RangeEnd;
		internal SignatureBuilder Context;
		internal StringList Entries;
		internal int Count;
		internal CertificateRecord Options;
		internal bool Verbose;
		internal IStreamFlusher OutputWriter;

		/// <summary>
		/// Empty hooks. The logging and progress methods below route through them, so nothing is
		/// logged or reported unless a subclass overrides them.
		/// </summary>
		public virtual void WriteLogMessage(String pMessage) { }
		public virtual void ReportProgress(long pPos, int pProgress, int pStep, bool[] pCancel) { }

		public bool GetPreserveWhitespace2()
		{
			bool mode = PreserveWhitespace;
			return (mode);
		}

		public void SetPreserveWhitespace2(bool pMode)
		{
			PreserveWhitespace = pMode;
		}

		public bool GetNormalizeLineEndings()
		{
			bool mode = NormalizeLineEndings;
			return (mode);
		}

		public void SetNormalizeLineEndings(bool pMode)
		{
			NormalizeLineEndings = pMode;
		}

		public bool GetReadFromProgressEvent()
		{
			bool mode = ReadFromProgressEvent;
			return (mode);
		}

		public void SetFlagBitOne(bool pMode)
		{
			ReadFromProgressEvent = pMode;
		}

		public bool GetWriteToProgressEvent()
		{
			bool mode = this.WriteToProgressEvent;
			return (mode);
		}

		public void SetFlagBitTwo(bool pMode)
		{
			this.WriteToProgressEvent = pMode;
		}

		public bool GetIsResolved()
		{
			bool mode = IsResolved;
			return (mode);
		}

		public void SetIsResolved(bool pMode)
		{
			IsResolved = pMode;
		}

		public bool GetIsInitialized()
		{
			bool mode = IsInitialized;
			return (mode);
		}

		public void SetIsInitialized(bool pMode)
		{
			IsInitialized = pMode;
		}

		public int GetLogLevel()
		{
			int level = LogLevel;
			return (level);
		}

		public void SetLogLevel(int pLevel)
		{
			LogLevel = pLevel;
		}

		public long GetPosition2()
		{
			long pos = Position;
			return (pos);
		}

		public void SetPosition(long pPos)
		{
			Position = pPos;
		}

		public int GetProgress()
		{
			int percent = Progress;
			return (percent);
		}

		public void SetProgress(int pProgressPercent)
		{
			Progress = pProgressPercent;
		}

		public int GetRangeStart()
		{
			int min = RangeStart;
			return (min);
		}

		public void SetRangeStart(int pMin)
		{
			RangeStart = pMin;
		}

		public int GetRangeEnd()
		{
			int max = RangeEnd;
			return (max);
		}

		public void SetRangeEnd(int pMax)
		{
			RangeEnd = pMax;
		}

		/// <summary>
		/// A message passes when its level is at or below LogLevel. With the default of 1, levels 0
		/// and 1 are written and level 2 is not.
		/// </summary>
		public void LogIfAboveLevel(String pData, int pLevel)
		{
			if (pLevel <= LogLevel)
				WriteLogMessage(pData);
		}

		/// <summary>
		/// Maps a percentage into the range with integer arithmetic. For example, min 20, max 60
		/// and 50 percent give 20 + 40 * 50 / 100 = 40.
		/// </summary>
		public void UpdateProgress(long pPos, int pMin, int pMax, int pPercent, int pStep, bool[] pCancel)
		{
			Position = pPos;
			RangeStart = pMin;
			RangeEnd = pMax;
			Progress = RangeStart + (RangeEnd - RangeStart) * pPercent / 100;
			ReportProgress(Position, Progress, pStep, pCancel);
		}

		/// <summary>
		/// The percentage is stored as given, without mapping it into RangeStart..RangeEnd.
		/// </summary>
		public void ReportPercent(int pPercent, int pStep, bool[] pCancel)
		{
			Progress = pPercent;
			ReportProgress(Position, Progress, pStep, pCancel);
		}

		/// <summary>
		/// Reports pPos without storing it in Position.
		/// </summary>
		public void ReportBytes(long pPos, int pStep, bool[] pCancel)
		{
			ReportProgress(pPos, Progress, pStep, pCancel);
		}

		public void WriteText(String pValue)
		{
			SetContentText(pValue);
		}

		public String GetText()
		{
			Object text = GetSigningCertificate();
			return (text) as String;
		}

		public void AppendText(String pValue)
		{
			SetTertiaryBuffer(pValue);
		}

		protected internal void LoadInput()
		{
			try
			{
				// A stream with bytes available takes priority. Any exception while checking it is
				// ignored, and the file and text checks run instead.
				if (inputTarget != null && inputTarget.GetAvailable() > 0)
				{
					SetDefaultNamespace("Input source is a stream. There are "
					                    + inputTarget.GetAvailable() + " available bytes.");
					return;
				}
			}
			catch (Exception)
			{
			}

			if (((SessionBase)this).AddSignedElementId(((XmlOutputWriter)this).GetFirstBuffer()) > 0)
				SetDefaultNamespace(FormatWithDelimiter("Input file is: ", ((XmlOutputWriter)this).GetFirstBuffer()));
			else if (((SessionBase)this).AddSignedElementId(GetSigningCertificate()) > 0)
			{
				SetDefaultNamespace("Input XML is:");
				SetDefaultNamespace(GetSigningCertificate());
				SetDefaultNamespace("End of Input XML.");
			}
		}

		public void RunTransform(String pInput, String pTransformType, String pTransformUri,
		                         String pOptions, TextBuffer2 pOutput)
		{
			// Input under 256 by AddSignedElementId and containing no '<' goes through
			// GetAttributeValueByName. Any other input is written to the first processor as
			// complete data.
			bool lShortInput = ((SessionBase)this).AddSignedElementId(pInput) < 256 &&
			                   IndexOfText(pInput, "<", 0) < 0;
			TransformPipe lTransform = new TransformPipe();
			lTransform.AddTransform(pTransformType, pTransformUri,
			                        PreserveWhitespace, NormalizeLineEndings, pOptions);

			if (lShortInput)
				lTransform.GetAttributeValueByName(pInput);
			else
				lTransform.SetFirstInput(pInput, true);
			pOutput.Set(lTransform.GetOutput());
		}

		/// <summary>
		/// Defaults: line endings normalized, whitespace not preserved, log level 1, everything
		/// else off or zero, and the object is its own target.
		/// </summary>
		public override void ResetParser()
		{
			base.ResetParser();
			PreserveWhitespace = false;
			NormalizeLineEndings = true;
			ReadFromProgressEvent = false;
			this.WriteToProgressEvent = false;
			IsInitialized = false;
			IsResolved = false;
			LogLevel = 1;
			Position = 0;
			Progress = 0;
			RangeStart = 0;
			RangeEnd = 0;
			SetTarget(this);
		}

		public virtual void IsBuffering()
		{
		}

		/// <summary>
		/// Splits the stored TransformOptions text on commas. For example, "A,B,C" gives type A,
		/// URI B and options C. pOptions is left unchanged when there is no third part.
		/// </summary>
		private void ParseTransformOptions(TextBuffer2 pType, TextBuffer2 pUri, TextBuffer2 pOptions)
		{
			StringList lParts = new StringList();
			pType.Clear();
			pUri.Clear();
			CopyTokensUntilEnd(inputBuffer.GetValue(), ",", lParts);
			if (lParts.GetCount() == 0)
				throw new ConnectionException(XmlCryptoAlgorithms.StatusCode602, "Transform type must not be empty");
			pType.Set(lParts.GetItem(0));
			if (lParts.GetCount() > 1)
				pUri.Set(lParts.GetItem(1));
			if (lParts.GetCount() > 2)
				pOptions.Set(lParts.GetItem(2));
		}

		/// <summary>
		/// A ConnectionException raised by ResetParser is ignored, so construction still completes.
		/// </summary>
		public TransformBase(object pOwner, object pLock) : base(pOwner, pLock)
		{
			try
			{
				ResetParser();
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Reading "Transform" is not handled here and falls through to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet pSetting)
		{
			if (pSetting.IsNamed("Transform") && !pSetting.IsRead())
			{
				TextBuffer2 lType = new TextBuffer2();
				TextBuffer2 lUri = new TextBuffer2();
				TextBuffer2 lOptions = new TextBuffer2();
				ParseTransformOptions(lType, lUri, lOptions);
				if (lType.GetLength() == 0)
					throw new ConnectionException(XmlCryptoAlgorithms.StatusCode602, "Transform type must not be empty");
				// The type text is passed through AppendCanonicalMethod into the same buffer
				// before the transform runs.
				AppendCanonicalMethod(lType.GetValue(), lType);
				RunTransform(pSetting.GetValue(), lType.GetValue(), lUri.GetValue(), lOptions.GetValue(), outputBuffer);
				return outputBuffer.GetValue();
			}

			if (pSetting.IsNamed("TransformOptions"))
			{
				if (pSetting.IsRead())
					return inputBuffer.GetValue();
				inputBuffer.Set(pSetting.GetValue());
				return "";
			}

			if (pSetting.IsNamed("LogLevel"))
			{
				if (pSetting.IsRead())
					return "" + GetLogLevel();
				SetLogLevel(pSetting.GetInt());
				return "";
			}

			if (pSetting.IsNamed("PreserveWhitespace"))
			{
				if (pSetting.IsRead())
					return "" + GetPreserveWhitespace2();
				SetPreserveWhitespace2(pSetting.GetBool());
				return "";
			}

			if (pSetting.IsNamed("NormalizeLineEndings"))
			{
				if (pSetting.IsRead())
					return "" + GetNormalizeLineEndings();
				SetNormalizeLineEndings(pSetting.GetBool());
				return "";
			}

			if (pSetting.IsNamed("ReadFromProgressEvent"))
			{
				if (pSetting.IsRead())
					return "" + GetReadFromProgressEvent();
				SetFlagBitOne(pSetting.GetBool());
				return "";
			}

			if (pSetting.IsNamed("WriteToProgressEvent"))
			{
				if (pSetting.IsRead())
					return "" + GetWriteToProgressEvent();
				SetFlagBitTwo(pSetting.GetBool());
				return "";
			}

			return base.ApplyConfigProperty(pSetting);
		}
	}
}
