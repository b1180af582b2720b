/*
 * Holds a set of options: delimiter and quote characters, a text value, a mode, a position, a
 * count and a limit. Each has a getter and a setter, and no setter checks its value.
 */
using System;
namespace QuadeRix
{
internal sealed class TranslationSettings : EdiNodeBase
{
	private char delimiter;
	private char quote;
	private TextBuffer2 text;
	private int mode;
	private int position;
	private ScanContext scan;
	/// <summary>
	/// The characters start as '\0', the mode at 1, the count at 0, and the position and limit at
	/// -1.
	/// </summary>
	public TranslationSettings()
	{
		this.scan = new ScanContext();
		this.text = new TextBuffer2();
		int z = 0;
		this.scan.ItemIndex = z;
		this.mode = 1;
		this.position = -1;
		int aa = -1;
		this.scan.ItemCount = aa;
		this.delimiter = '\0';
		this.quote = '\0';
	}
	public char GetDelimiter()
	{
		char z = this.delimiter;
		return z;
	}
	public void SetDelimiter(char z)
	{
		this.delimiter = z;
	}
	public char GetQuote()
	{
		char z = this.quote;
		return z;
	}
	public void SetQuote(char z)
	{
		this.quote = z;
	}
	public string GetText()
	{
		System.IEquatable<string> z = this.text.GetText();
		return (object)z as string;
	}
	public void SetText(string z)
	{
		this.text.Set(z);
	}
	/// <summary>
	/// The count and the limit are kept in a ScanContext as ItemIndex and ItemCount.
	/// </summary>
	public int GetCount()
	{
		int z = this.scan.ItemIndex;
		return z;
	}
	public void SetCount(int z)
	{
		TranslationSettings ac = this;
		int aa = z;
		ac.scan.ItemIndex = aa;
	}
	/// <summary>
	/// Returns the value set by SetPosition.
	/// </summary>
	public int GetOsMajorVersion()
	{
		int z = this.position;
		return z;
	}
	public void SetPosition(int z)
	{
		this.position = z;
	}
	public int GetLimit()
	{
		int z = this.scan.ItemCount;
		return z;
	}
	public void SetLimit(int z)
	{
		TranslationSettings ac = this;
		int aa = z;
		ac.scan.ItemCount = aa;
	}
	public int GetMode()
	{
		int z = this.mode;
		return z;
	}
	public void SetMode(int z)
	{
		this.mode = z;
	}
}
}
