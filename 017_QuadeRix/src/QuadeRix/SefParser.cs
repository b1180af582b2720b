/*
 * Reads a SEF text file line by line into a SefDocument. A header line switches the current
 * section. Each later non-blank line goes to a CodeSetParser method chosen by that section, and
 * the result is added to the document; the INI line instead sets the document's name, status and
 * version. The section kind and the TEXT block index persist in fields between lines, and the
 * document under construction lives in state.gW until Parse returns it.
 */
using System;
using System.IO;
namespace QuadeRix
{
internal sealed class SefParser : EdiNodeBase
{
	/// <summary>
	/// Section kinds returned by GetSectionKind; 7 marks an unrecognised header, and the lines
	/// after it are skipped.
	/// </summary>
	internal const int KindIni = 0;
	internal const int KindSets = 1;
	internal const int KindSegs = 2;
	internal const int KindComs = 3;
	internal const int KindElms = 4;
	internal const int KindCodes = 5;
	internal const int KindText = 6;
	internal const int KindNone = 7;
	/// <summary>
	/// Holds -1 before any header, so lines ahead of the first header match no section and are
	/// ignored.
	/// </summary>
	private int currentSection;
	/// <summary>
	/// Carries the document being built (gW) and the TEXT block index, where 0 to 3 stand for SETS,
	/// SEGS, COMS and ELMS.
	/// </summary>
	private HmacKeyDerivation.DerivationState state = new HmacKeyDerivation.DerivationState();
	public SefParser()
	{
		this.currentSection = -1;
		SefParser aa = this;
		int z = -1;
		aa.state.blockIndex = z;
	}
	/// <summary>
	/// Opens the path itself and passes true, so Parse closes the reader when it is done.
	/// </summary>
	public SefDocument ParseFile(string z)
	{
		System.IDisposable aa = new StreamReader((Stream)(StreamWrapper)new FileReadStream(z));
		object ac = this.Parse((object)aa as TextReader, true);
		return (SefDocument)ac;
	}
	/// <summary>
	/// Passes false, so the caller's stream stays open and the caller must close it.
	/// </summary>
	public SefDocument ParseStream(StreamWrapper z)
	{
		object aa = new StreamReader((Stream)z);
		EdiNodeBase ac = this.Parse((TextReader)aa, false);
		return (object)ac as SefDocument;
	}
	private SefDocument Parse(TextReader z, bool aa)
	{
		// Line counter, incremented before each line is handled, so the first line is reported as
		// 1 in error messages.
		int ac = 0;
		System.ICloneable ad;
		Exception ae;
		object af, ag;
		bool ah;
		try
		{
			System.Array ai;
			try
			{
				ad = null;
				// Reset on each call; each Parse starts a fresh document and replaces state.gW.
				this.currentSection = -1;
				SefParser al = this;
				EdiNodeBase aj = new SefDocument();
				al.state.gW = (object)aj as SefDocument;
				string an = As2Settings.ReadLineValue<TextReader>(z, 767, 'ʾ');
				ad = an;
				ah = !(an == null);
				while (ah)
				{
					ac++;
					// Lines that match "." are section headers; other lines are parsed only if
					// they still have text after trimming.
					ah = !TextHelper2.Matches<string, string>((object)ad as string, ".", 465, 489);
					if (!ah)
					{
						this.currentSection = this.GetSectionKind((object)ad as string);
					}
					else
					{
						ah = EncodeStream.GetStringLength<string>(EnumParser.TrimText<string>((string)(object)ad, 669, 663), 1022, 969) <= 0;
						if (!ah)
						{
							this.ParseLine((object)ad as string, ac);
						}
					}
					an = As2Settings.ReadLineValue<TextReader>(z, 767, 'ʾ');
					ad = an;
					ah = !(an == null);
				}
			}
			catch (ConnectionException ao)
			{
				// A ConnectionException passes through unchanged, so errors already in that form
				// are not wrapped twice.
				ae = ao;
				throw;
			}
			catch (Exception ap)
			{
				af = ap;
				// Any other failure, such as an INI line with too few fields, is rethrown as a
				// ConnectionException with code 1000, the line number and the original message.
				int aq = 1000;
				ai = new object[]
				{
					"Error while parsing SEF file at line ",
					ac,
					": ",
					ConnectionException.GetExceptionText(af as Exception)
				};
				throw new ConnectionException(aq, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString((object)ai as object[], 433, 'ǲ'));
			}
		}
		finally
		{
			// Closes only a reader that Parse owns, and runs on success and on failure alike.
			ah = z == null || !aa;
			if (!ah)
			{
				z.Close();
			}
		}
		ag = this.state.gW;
		return (SefDocument)ag;
	}
	/// <summary>
	/// Cuts the header word from position 1 to the first space, or to the end of the line, then
	/// tests it with dn against INI, SETS, SEGS, COMS, ELMS and CODES, giving 0 to 5. TEXT is
	/// tested with dE and gives 6 only if dy also matches SETS, SEGS, COMS or ELMS, which stores 0
	/// to 3 in blockIndex. Otherwise, and for any other word, the result is 7.
	/// </summary>
	private int GetSectionKind(string z)
	{
		int aa = SocketSupport.IndexOfChar<string>(z, ' ', 668, 730);
		object ac;
		int ad;
		bool ae = aa >= 0;
		if (!ae)
		{
			aa = EncodeStream.GetStringLength<string>(z, 534, 545);
		}
		ac = new TextBuffer2();
		(ac as TextBuffer2).Set(EncodingHelper.Substring(z, 1, aa));
		(ac as TextBuffer2).D();
		ae = !(ac as TextBuffer2).dn("INI");
		if (!ae)
		{
			ad = 0;
		}
		else
		{
			ae = !(ac as TextBuffer2).dn("SETS");
			if (!ae)
			{
				ad = 1;
			}
			else
			{
				ae = !(ac as TextBuffer2).dn("SEGS");
				if (!ae)
				{
					ad = 2;
				}
				else
				{
					ae = !(ac as TextBuffer2).dn("COMS");
					if (!ae)
					{
						ad = 3;
					}
					else
					{
						ae = !(ac as TextBuffer2).dn("ELMS");
						if (!ae)
						{
							ad = 4;
						}
						else
						{
							ae = !(ac as TextBuffer2).dn("CODES");
							if (!ae)
							{
								ad = 5;
							}
							else
							{
								ae = !(ac as TextBuffer2).dE("TEXT");
								if (!ae)
								{
									ad = 6;
									ae = !(ac as TextBuffer2).dy("SETS");
									if (!ae)
									{
										SefParser aj = this;
										int af = 0;
										aj.state.blockIndex = af;
									}
									else
									{
										ae = !(ac as TextBuffer2).dy("SEGS");
										if (!ae)
										{
											SefParser al = this;
											int ag = 1;
											al.state.blockIndex = ag;
										}
										else
										{
											ae = !(ac as TextBuffer2).dy("COMS");
											if (!ae)
											{
												SefParser an = this;
												int ah = 2;
												an.state.blockIndex = ah;
											}
											else
											{
												ae = !(ac as TextBuffer2).dy("ELMS");
												if (!ae)
												{
													SefParser ao = this;
													int ai = 3;
													ao.state.blockIndex = ai;
												}
												else
												{
													ad = 7;
												}
											}
										}
									}
								}
								else
								{
									ad = 7;
								}
							}
						}
					}
				}
			}
		}
		return ad;
	}
	/// <summary>
	/// Wraps the text and line number in a LineInfo for the CodeSetParser calls, while INI lines
	/// use the raw text. Kinds 7 and -1 match no branch, so those lines are dropped.
	/// </summary>
	private void ParseLine(string z, int aa)
	{
		object ac = new LineInfo(z, aa);
		bool ad = !(this.currentSection == 0);
		if (!ad)
		{
			this.ParseIni(z);
		}
		else
		{
			ad = !(this.currentSection == 1);
			if (!ad)
			{
				this.state.gW.AddSection(CodeSetParser.ParseSetDefinition(ac as LineInfo));
			}
			else
			{
				ad = !(this.currentSection == 2);
				if (!ad)
				{
					this.state.gW.AddField(CodeSetParser.ParseCompositeSet(ac as LineInfo));
				}
				else
				{
					ad = !(this.currentSection == 3);
					if (!ad)
					{
						this.state.gW.AddRecord(CodeSetParser.ParseCompositeNumber(ac as LineInfo));
					}
					else
					{
						ad = !(this.currentSection == 4);
						if (!ad)
						{
							this.state.gW.AddEntry(CodeSetParser.ParseElement((LineInfo)ac));
						}
						else
						{
							ad = !(this.currentSection == 5);
							if (!ad)
							{
								this.state.gW.AddGroup(CodeSetParser.ParseCodeSetList(ac as LineInfo));
							}
							else
							{
								ad = !(this.currentSection == 6);
								if (!ad)
								{
									// Passes the block index from the most recent TEXT header.
									this.state.gW.AddListItem(CodeSetParser.ParseTextFilter(ac as LineInfo, this.state.blockIndex));
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Splits the line on commas and needs at least four fields, or the indexing throws and Parse
	/// reports the line. Field 0 is the name, field 3 the status and field 2 the version cells;
	/// field 1 is not read. The status is set before the cells because ParseCells depends on the
	/// status code.
	/// </summary>
	private void ParseIni(string z)
	{
		object aa = EncodingHelper.SplitText(z, ",", true, true);
		this.state.gW.SetName(EnumParser.TrimText<string>((aa as string[])[0], 596, 606));
		this.state.gW.SetStatus(EnumParser.TrimText<string>((aa as string[])[3], 426, 416));
		this.state.gW.ParseCells((aa as string[])[2].Trim());
	}
}
}
