/*
 * Pulls a title and description out of JSON or XML content along caller-given paths, and exposes
 * an inner certificate-store reader through indexed and whole-record accessors. Build picks a
 * reader from the lower-cased extension and checks filter criteria in order. It then appends
 * bracketed title values and period-terminated, de-duplicated description values into one text. A
 * matching criterion is reported by throwing a FilterCriteria built from the collected title and
 * text; otherwise the text, or the given description when nothing was collected, is returned.
 * Every instance accessor casts inner to CertificateStoreReader and forwards one call, so inner
 * must hold such a reader first.
 */
using System;
using MelmeTro;
using System.Xml.Serialization;

namespace HttpOpsl {
	public class RecordWrapper {
		public static string PathSeparator = "/";
		
		protected internal object inner;
		private string[] keys = null;

		private DigestAuthenticator.Token definedXRef = new DigestAuthenticator.Token();
		
		public static string Build(string content, string ext, string title, string description, TypedList<string> descriptionPaths, TypedList<string> titlePaths, TypedList<FilterCriteria> criteria) {
			// The title argument is the fallback, and each title path with a value overwrites it,
			// so the last one wins. For example, paths yielding "X" then "Y" leave "Y" here and
			// "[X] [Y] " in the text.
			string mappedFacts = title;
			TextBuilder mappedFacts2 = new TextBuilder();
			FilterCriteria matched = null;
			// Only description values are recorded here, so a description repeating a title value
			// is still appended.
			TypedList<string> seen = new TypedList<string>();
			try {
				// Lower-casing makes "JSON" or "Xml" match. An extension containing both "json"
				// and "xml" takes the JSON branch.
				if (!OAuthValidator.p(content) && ext != null) {
					ext = ext.ToLower();
					if (ext.IndexOf("json") > -1) {
						ExtensionListReader d = new ExtensionListReader();
						d.LoadEntries(content);
						// Criteria are tried in list order and the first match ends the scan.
						// crit.GetValue() is the path read, and crit.GetField() is the text
						// compared: a "CONTAINS" operator tests for a substring, and any other
						// operator requires exact equality.
						if (criteria != null) for (int i = 0; i < criteria.GetCount(); i++) {
							FilterCriteria crit = criteria.GetItem(i);
							if (d.G(crit.GetValue())) {
								d.w(crit.GetValue());
								string val = (string)OAuthValidator.e(d.w(), true);
								if (OAuthValidator.A(crit.GetOperator(), "CONTAINS")) {
									if (val.IndexOf(crit.GetField()) >= 0) { matched = crit; break; }
								} else if (val == crit.GetField()) { matched = crit; break; }
							}
						}

						if (titlePaths != null) foreach (string fromFacts in titlePaths) if (d.G(fromFacts)) {
							d.w(fromFacts);
							string val = (string)OAuthValidator.e(d.w(), true);
							if (!OAuthValidator.p(val)) {
								mappedFacts2.Append("[" + val + "] ");
								mappedFacts = val;
							}
						}

						if (descriptionPaths != null) foreach (string fromFacts in descriptionPaths) if (d.G(fromFacts)) {
							d.w(fromFacts);
							string val = (string)OAuthValidator.e(d.w(), true);
							if (!OAuthValidator.p(val) && !seen.Contains(val)) {
								// Each value ends up followed by a period and a space: "Fast"
								// becomes "Fast. " and "Done." becomes "Done. ".
								mappedFacts2.Append(val + (val.EndsWith(".") ? " " : ". "));
								seen.Add(val);
							}
						}
					} else if (ext.IndexOf("xml") > -1) {
						CertificateStoreReader d = new CertificateStoreReader();
						d.RemoveExtension(content);
						// In the XML branch, criteria are only evaluated when titlePaths is
						// non-null.
						if (titlePaths != null) {
							if (criteria != null) for (int i = 0; i < criteria.GetCount(); i++) {
								FilterCriteria crit = criteria.GetItem(i);
								if (d.HasExtension(crit.GetValue())) {
									d.SetFilter(crit.GetValue());
									string val = (string)OAuthValidator.e(d.ReadUsage(), true);
									if (OAuthValidator.A(crit.GetOperator(), "CONTAINS")) {
										if (val.IndexOf(crit.GetField()) >= 0) { matched = crit; break; }
									} else if (val == crit.GetField()) { matched = crit; break; }
								}
							}

							foreach (string fromFacts in titlePaths) {
								string fromxpath = fromFacts;
								string alias = null;
								// The split uses the first '@' and applies only when it is not the
								// last character. For example, "item/name@lang" gives path
								// "item/name" and alias "lang", while "item@" stays a whole path
								// with no alias.
								if (fromFacts.IndexOf('@') > -1 && fromFacts.IndexOf('@') < (fromFacts.Length - 1)) {
									fromxpath = EncodingHelper.SubstringRange(fromFacts, 0, fromFacts.IndexOf('@'));
									alias = EncodingHelper.SubstringFrom(fromFacts, fromFacts.IndexOf('@') + 1);
								}

								if (d.HasExtension(fromxpath)) {
									d.SetFilter(fromxpath);
									string val = "";
									if (alias != null) {
										// SetFilter has already selected the path, so the alias is
										// resolved relative to it.
										val = (string)OAuthValidator.GL(d.FindExtension(alias));
									} else {
										val = (string)OAuthValidator.GL(d.ReadUsage());
									}
									if (!OAuthValidator.p(val)) {
										mappedFacts2.Append("[" + val + "] ");
										mappedFacts = val;
									}
								}
							}
						}

						// Each entry is split into path and alias, and only the path is checked
						// with HasExtension.
						if (descriptionPaths != null) foreach (string fromFacts in descriptionPaths) {
							string fromxpath = fromFacts;
							string alias = null;
							if (fromFacts.IndexOf('@') > -1 && fromFacts.IndexOf('@') < (fromFacts.Length - 1)) {
								fromxpath = EncodingHelper.SubstringRange(fromFacts, 0, fromFacts.IndexOf('@'));
								alias = EncodingHelper.SubstringFrom(fromFacts, fromFacts.IndexOf('@') + 1);
							}

							if (d.HasExtension(fromxpath)) {
								d.SetFilter(fromxpath);
								string val = "";
								if (alias != null) {
									val = (string)OAuthValidator.GL(d.FindExtension(alias));
								} else {
									val = (string)OAuthValidator.GL(d.ReadUsage());
								}
								if (!OAuthValidator.p(val) && !seen.Contains(val)) {
									mappedFacts2.Append(val + (val.EndsWith(".") ? " " : ". "));
									seen.Add(val);
								}
							}
						}
					}
				}
			} catch (Exception) {
			}
			
			// The description argument is used only when no path produced any text.
			string temps = description;
			if (mappedFacts2.GetLength() > 0) {
				temps = mappedFacts2.ToString();
			}
			if (matched != null) {
				FilterCriteria qoe = new FilterCriteria(mappedFacts, temps);
				qoe.CopyFrom(matched);
				// Callers must catch FilterCriteria to see a match. It carries the collected title
				// and text, plus whatever CopyFrom takes from the matched criterion.
				throw qoe;
			} else {
				return temps;
			}
		}
					
		/// <summary>
		/// The constructor does not set inner; it must be assigned before any accessor runs. A null
		/// inner makes each accessor throw NullReferenceException, and a reader of another type
		/// throws InvalidCastException.
		/// </summary>
		protected internal RecordWrapper() {
			keys = null;
				
			definedXRef.Enabled = false;
			definedXRef.Text = "http://www.w3.org/XML/melmetro/namespace/";
		}

		public virtual int GetItemCount() {
			int count = ((CertificateStoreReader)inner).GetSize();
			return count;
		}
		
		public virtual string GetValue(int Index) {
			string val = (string)((CertificateStoreReader)inner).GetEncoding(Index);
			return val;
		}
		
		public virtual string GetText(int Index) {
			string val = (string)((CertificateStoreReader)inner).GetDescription(Index);
			return val;
		}
		
		public virtual string GetKey(int Index) {
			string val = (string)((CertificateStoreReader)inner).GetOid(Index);
			return val;
		}
		
		public virtual string GetChildren(int Index) {
			string val = (string)((CertificateStoreReader)inner).GetValueText(Index);
			return val;
		}
		
		public virtual int GetFieldCount() {
			int count = ((CertificateStoreReader)inner).GetTotal();
			return count;
		}
		
		public virtual string GetAttribute(int Index) {
			return (string)((CertificateStoreReader)inner).GetPolicy(Index);
		}
		
		public virtual string GetDisplay(int Index) {
			return (string)((CertificateStoreReader)inner).GetUsage(Index);
		}
		
		public virtual string GetLabel(int Index) {
			return (string)((CertificateStoreReader)inner).GetPurpose(Index);
		}
		
		public virtual string GetPrefix(int Index) {
			return (string)((CertificateStoreReader)inner).GetNotesText(Index);
		}
		
		public virtual string GetTitle() {
			return (string)((CertificateStoreReader)inner).ReadTitle();
		}
		
		public virtual string GetDescription() {
			return (string)((CertificateStoreReader)inner).ReadLabel();
		}
		
		public virtual string GetBody() {
			return (string)((CertificateStoreReader)inner).ReadOid();
		}
		
		public virtual string GetHint() {
			return (string)((CertificateStoreReader)inner).ReadEncoding();
		}
		
		public virtual void SetLink(String ns) {
			((CertificateStoreReader)inner).SetFilter(ns);
		}
		
		public virtual bool HasXPath(String xpath) {
			// The query text is "HasXPath=" followed by the given xpath, and it is passed to
			// FindByOid. The result goes through OAuthValidator.h with false.
			return OAuthValidator.h(((CertificateStoreReader)inner).FindByOid("HasXPath=" + xpath), false);
		}
		
		public virtual string GetSource() {
			return (string)((CertificateStoreReader)inner).ReadFilter();
		}
		
		public virtual string GetPath() {
			return (string)((CertificateStoreReader)inner).ReadPolicy();
		}
		
		public virtual string GetContent() {
			return (string)((CertificateStoreReader)inner).ReadUsage();
		}
		
		public virtual string GetItems(int Index) {
			string retVal = (string)((CertificateStoreReader)inner).GetLabel(Index);
			return retVal;
		}
		
		public virtual int GetLength() {
			int retVal = ((CertificateStoreReader)inner).GetEntryCount();
			return retVal;
		}
		
		public virtual string GetNodes(int Index) {
			string val = (string)((CertificateStoreReader)inner).GetTitle(Index);
			return val;
		}
	}
}
