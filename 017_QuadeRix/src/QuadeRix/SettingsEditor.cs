/*
 * Holds a name, a description and a comment as text, plus an enabled flag, a status and a limit.
 * The flag and the limit are stored in an executeTemplate_rsb.TemplateState rather than in fields
 * of their own. The constructor creates that state and the buffers before Reset, which sets the
 * comment to "CHAR" and everything else to empty, false or 0.
 */
using System;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix
{
	internal sealed class SettingsEditor : EdiNodeBase
	{
		private TextBuffer2 nameText;

		private TextBuffer2 descriptionText;

		private TextBuffer2 commentText;

		private int status;

		private MelmeTro.src.executeTemplate_rsb.TemplateState templateState;

		public SettingsEditor()
		{
			templateState = new MelmeTro.src.executeTemplate_rsb.TemplateState();
			nameText = new TextBuffer2();
			descriptionText = new TextBuffer2();
			commentText = new TextBuffer2();
			Reset();
		}

		private void Reset()
		{
			nameText.Reset();
			descriptionText.Reset();
			// Here the comment, not a charset, gets "CHAR".
			commentText.Set("CHAR");
			templateState.IsActive = false;
			status = 0;
			templateState.RetryCount = 0;
		}

		public string GetName()
		{
			string result = nameText.GetText();
			return result;
		}

		public void SetName(string value)
		{
			nameText.Set(value);
		}

		public string GetDescription()
		{
			string result = descriptionText.GetText();
			return result;
		}

		public void SetDescription(string value)
		{
			descriptionText.Set(value);
		}

		public string GetComment()
		{
			string result = commentText.GetText();
			return result;
		}

		public void SetComment(string value)
		{
			commentText.Set(value);
		}

		/// <summary>
		/// Reads TemplateState.IsActive.
		/// </summary>
		public bool IsEnabled()
		{
			bool result = templateState.IsActive;
			return result;
		}

		public void SetEnabled(bool value)
		{
			templateState.IsActive = value;
		}

		public int GetStatus()
		{
			int result = status;
			return result;
		}

		public void SetStatus(int value)
		{
			status = value;
		}

		/// <summary>
		/// The limit is stored as TemplateState.RetryCount.
		/// </summary>
		public int GetLimit()
		{
			int result = templateState.RetryCount;
			return result;
		}

		public void SetLimit(int value)
		{
			templateState.RetryCount = value;
		}

		internal sealed class SettingsHolder
		{
			internal bool IsEnabledFlag;

			internal TextBuffer2 Buffer;

			internal int Limit;

			internal bool IsActive;

			internal StringList Profile;

			internal StreamWrapper State;

			internal SettingsHolder()
			{
			}
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime order the fields, so this struct cannot be marshalled
		/// to unmanaged code.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ContextHolder
		{
			internal UntypedList Result;

			internal MelmeTro.RSBContext Context;
		}
	}
}
