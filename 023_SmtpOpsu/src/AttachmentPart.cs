/*
 * Builds a MIME part marked as an attachment. Its content comes either from a file path, passed in
 * as the body, or from a stream wrapper. The main constructor applies the encoding, then the body,
 * then the name, then the stream. That order puts the content name in place before SetStreamSource
 * copies it into the disposition file name. The disposition is then set to "attachment" in every
 * case, including the parameterless constructor that supplies no content.
 */
using System;

namespace SmtpOpsu
{
	/// <summary>
	/// Represents an attachment in a MIME message. Provides access to
	/// the attachment's name and contents.
	/// </summary>
	internal sealed class AttachmentPart : MimePart
	{
		/// <summary>
		/// These three helpers each lowercase their first argument. The parameters c and d are not
		/// read.
		/// </summary>
		internal static string NormalizeText<T0>(T0 a, int c, int d) where T0 : class { return ((string)(object)a).ToLower(); }
		internal static string NormalizeCase(string a, int c, int d) { return a.ToLower(); }

		internal static string V<T0>(T0 a, int c, int d) where T0 : class
		{
			return (a as string).ToLower();
		}

    #region Ctor

		public AttachmentPart() : this(String.Empty, String.Empty, null, String.Empty)
		{
		}

		public AttachmentPart( string strName, string strBody) : this(strBody, strName, null, String.Empty)
		{
    }

		public AttachmentPart(string strName, StreamWrapper2 sp ) : this(String.Empty, strName, sp, String.Empty)
		{
    }

    /// <summary>
    /// main constructor
    /// </summary>
    /// <param name="strBody"></param>
    /// <param name="strName"></param>
    /// <param name="streamy"></param>
    /// <param name="strEncoding"></param>
    public AttachmentPart(string strBody, string strName, StreamWrapper2 streamy, string strEncoding)
		{
			// Each step runs only for a non-empty or non-null argument, so the empty constructors
			// leave the base defaults untouched.
			if (!String.IsNullOrEmpty(strEncoding))
			{
				SetEncoding(strEncoding);
			}

			if (!String.IsNullOrEmpty(strBody))
			{
				SetFile(strBody);
			}

			if (!String.IsNullOrEmpty(strName))
			{
				SetContentName(strName);
			}

			if (streamy != null)
			{
				SetStreamSource(streamy);
			}
      SetContentDisposition("attachment");
    }
    #endregion

		public StreamWrapper2 GetStreamSource()
		{
			return this.GetStreamPipe();
		}

    /// <summary>
    /// Once a stream source is present, a new name also becomes the disposition file name. That can
    /// pick a content type from the extension when none is set yet.
    /// </summary>
    public override void SetContentName(string strName)
    {
      base.SetContentName(strName);
      if (GetStreamSource() != null)
      {
        SetFileName(strName);
      }
    }

		public void SetFile(string strBody)
		{
			this.SetBody(strBody);
		}

		public void SetStreamSource(StreamWrapper2 sp)
		{
			// The file name is taken from the current content name before the pipe is stored.
			// Passing null clears the pipe and leaves the file name alone.
			if (sp != null)
			{
				SetFileName(this.GetContentName());
			}
			this.SetStreamPipe(sp);
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
