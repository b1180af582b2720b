/*
 * Holds the settings of one profile as text: name, description, charset, comment and profile name.
 * It also holds an input and an output ElementList, an active flag, a status and a profile value.
 * The constructor builds every buffer and list before calling Reset, which sets charset to "CHAR",
 * empties everything else and sets the numbers and flag to zero and false. The list getters return
 * the live lists, so callers fill them in place.
 */
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.src;
namespace QuadeRix
{
	internal sealed class ProfileEditor : EdiNodeBase
	{
		public const int ModeNone = 0;

		public const int ModeRead = 1;

		public const int ModeWrite = 2;

		public const int ModeReadWrite = 3;

		private TextBuffer2 nameText;

		private TextBuffer2 descriptionText;

		private TextBuffer2 charsetText;

		private TextBuffer2 commentText;

		private ElementList inputList;

		private ElementList outputList;

		private bool isActive;

		private int status;

		/// <summary>
		/// Supplies two of the settings: its q buffer holds the profile name and its e field the
		/// profile value.
		/// </summary>
		private FileReadStream.NameRegistry profileState;

		public ProfileEditor()
		{
			nameText = new TextBuffer2();
			descriptionText = new TextBuffer2();
			charsetText = new TextBuffer2();
			commentText = new TextBuffer2();
			profileState.q = new TextBuffer2();
			inputList = new ElementList();
			outputList = new ElementList();
			Reset();
		}

		private void Reset()
		{
			nameText.Reset();
			descriptionText.Reset();
			// This is the only default that is not empty.
			charsetText.Set("CHAR");
			commentText.Reset();
			profileState.q.Reset();
			ListClearer.ClearList(inputList, 'ď', 'Ŝ');
			ListClearer.ClearList(outputList, 'ȗ', 'Ʉ');
			isActive = false;
			profileState.e = 0;
			status = 0;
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

		/// <summary>
		/// Returns the description text.
		/// </summary>
		public string GetFrameworkLabel()
		{
			string result = descriptionText.GetText();
			return result;
		}

		public void SetDescription(string value)
		{
			descriptionText.Set(value);
		}

		public string GetCharset()
		{
			string result = charsetText.GetText();
			return result;
		}

		public void SetCharset(string value)
		{
			charsetText.Set(value);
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

		public string GetProfileName()
		{
			string result = profileState.q.GetText();
			return result;
		}

		public void SetProfileName(string value)
		{
			profileState.q.Set(value);
		}

		/// <summary>
		/// Returns the input list itself, so changes made by the caller are seen by this editor.
		/// </summary>
		public ElementList GetDotNetLabelText()
		{
			ElementList result = inputList;
			return result;
		}

		public ElementList GetOutputList()
		{
			ElementList result = outputList;
			return result;
		}

		public bool IsActiveFlag()
		{
			bool result = isActive;
			return result;
		}

		public void SetActive(bool value)
		{
			isActive = value;
		}

		public int GetProfileValue()
		{
			int result = profileState.e;
			return result;
		}

		public void SetProfileValue(int value)
		{
			profileState.e = value;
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
		/// The as-cast gives null for anything that is not a System.Web.HttpCookie, and reading
		/// Name on that null throws NullReferenceException.
		/// </summary>
		internal static string U<T0>(T0 cookie, int key1, int key2) where T0 : class
		{
			return (cookie as System.Web.HttpCookie).Name;
		}
	}
}
