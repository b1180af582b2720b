using System;

namespace QuadeRix
{
	/// <summary>
	/// One form variable of an HTTP form post (UrlEncodedFormRequest, MultipartFormRequest): its
	/// name and value, and, as a MIME part of a multipart body, a form-data disposition naming it.
	/// The value is read and set under the names the form components call (GetDispositionType,
	/// SetBoundary), which hide MimeEntity's.
	/// </summary>
	internal sealed class FormField : MimeEntity
	{
		private string value = "";

		public FormField() : this("", "")
		{
		}

		public FormField(string name, string value)
		{
			SetName(name);
			this.value = EncodingHelper.NullToEmptyString(value);
		}

		public override void SetName(string name)
		{
			base.SetName(EncodingHelper.NullToEmptyString(name));
			SetContentDisposition("form-data; name=\"" + GetFrameworkLabel() + "\"");
		}

		public new string GetDispositionType()
		{
			return value;
		}

		public new void SetBoundary(string text)
		{
			value = EncodingHelper.NullToEmptyString(text);
		}

		/// <summary>True while the field has no content type of its own (it is sent as plain form data).</summary>
		public new bool GetBoundary()
		{
			return GetContentType().Length == 0;
		}
	}
}
