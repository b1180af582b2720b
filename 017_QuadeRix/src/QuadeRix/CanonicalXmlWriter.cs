/*
 * Turns parse events delivered through HandleNode into canonical-style text written with WriteRaw.
 * The text is rewritten along the way: line endings are normalized, character references are
 * decoded and re-escaped, namespace entries and attributes are sorted, and processing instructions
 * are cleaned. When pendingCount is 2 or 3 each document is handled in two passes. In the first
 * pass (FParserState.Count 0) nothing is written; TrackNamespaces only records, per element, the
 * prefixes it needs in elementStack. FinishDocument then sets Count to 1 and calls ReleaseOutput
 * and GetSignatureAlgorithm, and the second pass writes output using those records.
 * FPrivateNamespaces holds prefixes set through ParseInt, and each is removed once it has been
 * emitted.
 */
using System;
namespace QuadeRix {
internal sealed class CanonicalXmlWriter : XmlStackWriter {
  protected internal const int ModeNone = 0;
  protected internal const int ModeElement = 1;
  private bool FEndsWithNewLine;
  private StringList FPrivateNamespaces;
  private MacData.MacState FParserState;

  /// <summary>
  /// The collections must exist before InitializeInternalVariables runs, because it calls
  /// elementStack.Clear() and sets FParserState.Count.
  /// </summary>
  public CanonicalXmlWriter(object Caller, object Config) : base(Caller, Config) {
    FParserState = new MacData.MacState();
    FPrivateNamespaces = new StringList();
    elementStack = new ElementList();
    InitializeInternalVariables();
  }

  /// <summary>
  /// Returns pendingCount, the mode stored by SetMode2.
  /// </summary>
  public int GetSigningCertificate() {
    int value = pendingCount;
    return value;
  }

  /// <summary>
  /// ShouldWriteOutput is passed to SetBuffering right after the store, so it is true only for
  /// modes 2 and 3.
  /// </summary>
  public void SetMode2(int value) {
    pendingCount = value;
    SetBuffering(ShouldWriteOutput());
  }

  public string IsAppendMode() {
    string value = GetTimeoutValue();
    return value;
  }

  public void GetAttributeValueByName(string value) {
    ReadFile(value);
  }

  /// <summary>
  /// Joins FPrivateNamespaces with single spaces into the shared outputBuffer, so this overwrites
  /// whatever Trim, Escaper or xmlDetailsRemoved left there.
  /// </summary>
  public string GetCharCount() {
    JoinTokens(FPrivateNamespaces, " ", outputBuffer);
    string value = outputBuffer.GetText();
    return value;
  }

  /// <summary>
  /// FPrivateNamespaces is passed to w() on every call; it is filled from value only when value is
  /// non-null and AddSignedElementId(value) is nonzero.
  /// </summary>
  public void ParseInt(string value) {
    FPrivateNamespaces.w();
    if (value != null && ((SessionBase)this).AddSignedElementId(value) != 0) {
      CopyTokensUntilEnd(value, " ", FPrivateNamespaces);
    }
  }

  /// <summary>
  /// Backed by hasContent, which decides whether HandleNode writes region 4 data at all.
  /// </summary>
  public bool IsEscapeEnabled() {
    bool value = hasContent;
    return value;
  }

  public void SetEscapeEnabled(bool value) {
    hasContent = value;
  }

  /// <summary>
  /// Backed by isSaved, which decides how Trim and xmlDetailsRemoved treat carriage returns.
  /// </summary>
  public bool IsNormalizing() {
    bool value = isSaved;
    return value;
  }

  public void SetNormalizing(bool value) {
    isSaved = value;
  }

  private void InitializeInternalVariables() {
    pendingCount = 0;
    isRoot = false;
    FEndsWithNewLine = false;
    FParserState.Count = 0;
    nestingLevel = 0;
    elementStack.Clear();
    hasContent = false;
    // Normalization starts enabled, so CR handling in Trim is active unless SetNormalizing(false)
    // is called.
    isSaved = true;
  }

  /// <summary>
  /// Text goes through three steps in order: line-ending normalization, reference decoding, then
  /// leading-whitespace trimming and CR removal. The result is also left in outputBuffer.
  /// </summary>
  private string Trim(string lStr) {
    TextBuffer2 lSB = new TextBuffer2();
    int i;
    char c;
    // When normalizing, CRLF collapses to LF and a lone CR becomes LF; for example "a\r\nb\rc"
    // becomes "a\nb\nc".
    if (isSaved) {
      for (i = 0; i < ((SessionBase)this).AddSignedElementId(lStr); i += 1) {
        c = lStr[i];
        if (c == '\r') {
          if (((i + 1) < ((SessionBase)this).AddSignedElementId(lStr)) && (lStr[i + 1] == '\n')) {
            continue;
          }
          c = '\n';
        }
        lSB.Append(c);
      }
      lStr = lSB.GetText();
    }
    // Decoding runs after normalization, so a CR produced from a character reference is not turned
    // into LF here.
    TextBuffer2 lUnescaped = new TextBuffer2();
    UnEscapeAmpersandCodes(lStr, lUnescaped);
    lStr = lUnescaped.GetText();
    // When GetFirstBuffer() is 0, leading whitespace is cut, and text made only of whitespace
    // returns "" so nothing visible is written.
    if (GetFirstBuffer() == 0) {
      for (i = 0; i < ((SessionBase)this).AddSignedElementId(lStr); i += 1) {
        if (!IsWhitespace(lStr[i])) {
          break;
        }
      }
      if (i >= ((SessionBase)this).AddSignedElementId(lStr)) {
        return "";
      }
      lStr = EncodingHelper.SubstringFrom(lStr, i);
    }
    TextBuffer2 lSB2 = new TextBuffer2();
    // Any CR still present is dropped; this covers one decoded from a reference or one kept
    // because isSaved was false.
    for (i = 0; i < ((SessionBase)this).AddSignedElementId(lStr); i += 1) {
      c = lStr[i];
      if (c == '\r') {
        lSB2.Append("");
      } else {
        lSB2.Append(c);
      }
    }
    outputBuffer.Set(lSB2.GetText());
    return outputBuffer.GetText();
  }

  /// <summary>
  /// A state machine that copies one processing instruction. State 0 waits for '&lt;', state 1 for
  /// '?', and state 2 skips whitespace after "&lt;?". State 3 copies content, state 5 holds a
  /// pending whitespace run, and state 4 copies verbatim after the first line break. State 6
  /// follows a '?', and state 7 ignores the rest. For example "&lt;?pi   a  b ?&gt;" yields
  /// "&lt;?pi a b?&gt;".
  /// </summary>
  private string xmlDetailsRemoved(string lValue) {
    TextBuffer2 sb = new TextBuffer2();
    int state = 0;
    int i;
    for (i = 0; i < ((SessionBase)this).AddSignedElementId(lValue); i += 1) {
      char c = lValue[i];
      switch (state) {
      case 0:
        if (c == '<') {
          sb.Append(c);
          state = 1;
        }
        break;
      case 1:
        if (c == '?') {
          sb.Append(c);
          state = 2;
        }
        break;
      case 2:
        if (!IsWhitespace(c)) {
          sb.Append(c);
          if (c == '?') {
            state = 6;
          } else {
            state = 3;
          }
        }
        break;
      case 3:
        // CRLF is emitted as a single break, either '\n' or SessionBase.NewLine depending on
        // isSaved, and i skips the LF.
        if (c == '\r') {
          if (((i + 1) < ((SessionBase)this).AddSignedElementId(lValue)) && (lValue[i + 1] == '\n')) {
            if (isSaved) {
              sb.Append('\n');
            } else {
              sb.Append(SessionBase.NewLine);
            }
            i += 1;
          } else {
            sb.Append(isSaved ? '\n' : c);
          }
          state = 4;
        } else if (c == '\n') {
          sb.Append(c);
          state = 4;
        } else if (IsWhitespace(c)) {
          // A whitespace run is not copied here; state 5 writes one space only if a character
          // other than '?' follows, so trailing whitespace before "?>" disappears.
          state = 5;
        } else {
          sb.Append(c);
        }
        break;
      case 4:
        sb.Append(c);
        if (c == '?') {
          state = 6;
        }
        break;
      // A '?' not followed by '>' returns to content copying instead of ending the instruction.
      case 6:
        sb.Append(c);
        if (c == '>') {
          state = 7;
        } else {
          state = 3;
        }
        break;
      case 7:
        break;
      case 5:
        if (!IsWhitespace(c)) {
          if (c == '?') {
            sb.Append(c);
            state = 6;
          } else {
            sb.Append(' ');
            sb.Append(c);
            state = 3;
          }
        }
        break;
      }
    }
    outputBuffer.Set(sb.GetText());
    return outputBuffer.GetText();
  }

  /// <summary>
  /// HandleNode passes NodeKind, ElementName and Data. When the kind contains "CDATA", the
  /// ElementName text is run through NX with the &amp;, &lt;, &gt; pairs, &amp; first. Otherwise
  /// Data is returned unchanged.
  /// </summary>
  private string Escaper(string pKind, string pValue, string pElement) {
    TextBuffer2 plReturnStr = new TextBuffer2();
    plReturnStr.Set(pValue);
    if (ContainsAnyText(pKind, "CDATA")) {
      plReturnStr.NX("&", "&amp;");
      plReturnStr.NX("<", "&lt;");
      plReturnStr.NX(">", "&gt;");
    } else {
      plReturnStr.Set(pElement);
    }
    outputBuffer.Set(plReturnStr.GetText());
    return outputBuffer.GetText();
  }

  /// <summary>
  /// Fills four index-aligned lists from the top element: pValue holds the keys and pRemainder
  /// their escaped values, while pNames holds the entries and pValueRemainder their escaped values.
  /// WriteOpenElement pairs them by index.
  /// </summary>
  private void GetElementNameAndRemainingElement(StringList pValue, StringList pNames, StringList pRemainder, StringList pValueRemainder) {
    TextBuffer2 remainderSb = new TextBuffer2();
    StringPairMap element = PeekElement() as StringPairMap;
    element.CopyKeysTo(pValue);
    element.CopyValues(pNames);
    // The namespace filtering and both sorts must happen before the value loops below, so that
    // values are built in the final sorted order.
    GetOpenElementNamespaces(pValue);
    SortNamespaces(pValue);
    SortAttributes(pNames);
    int i;
    for (i = 0; i < pValue.S(); i += 1) {
      // An empty placeholder keeps pRemainder aligned with pValue, so index i still pairs each
      // name with its value.
      if (ContainsAnyText(pValue.G(i), "")) {
        pRemainder.q("");
      } else {
        escapeAttributeValue(GetAttributeValueNs(pValue.G(i), true), remainderSb);
        pRemainder.q(remainderSb.GetText());
      }
    }
    for (i = 0; i < pNames.S(); i += 1) {
      escapeAttributeValue(AddSignedElementId(pNames.G(i)), remainderSb);
      pValueRemainder.q(remainderSb.GetText());
    }
  }

  private void WriteCloseElement(string pElementName, TextBuffer2 pFormatedString) {
    pFormatedString.Append("</");
    pFormatedString.Append(pElementName);
    pFormatedString.Append(">");
  }

  /// <summary>
  /// Bubble sort by ordinal comparison. Pairs that compare equal are also swapped, which has no
  /// visible effect on equal strings.
  /// </summary>
  private void SortNamespaces(StringList pList) {
    TextBuffer2 first = new TextBuffer2();
    TextBuffer2 second = new TextBuffer2();
    for (int pass = 0; pass < pList.S() - 1; pass += 1) {
      for (int j = 0; j < pList.S() - pass - 1; j += 1) {
        first.Set(pList.G(j));
        second.Set(pList.G(j + 1));
        if (CompareOrdinal(first.GetText(), second.GetText()) >= 0) {
          pList.H(j, second.GetText());
          pList.H(j + 1, first.GetText());
        }
      }
    }
  }

  /// <summary>
  /// Bubble sort in two stages per pair. The first test uses dn("") on both prefixes and, where
  /// both tests hold, compares local names. When neither prefix passes dn(""), the pair is compared
  /// again by the values GetAttributeValueNs returns for "xmlns:" plus each prefix, with ties
  /// broken by local name.
  /// </summary>
  private void SortAttributes(StringList pList) {
    TextBuffer2 firstPrefix = new TextBuffer2();
    TextBuffer2 firstLocal = new TextBuffer2();
    TextBuffer2 secondPrefix = new TextBuffer2();
    TextBuffer2 secondLocal = new TextBuffer2();
    TextBuffer2 first = new TextBuffer2();
    TextBuffer2 second = new TextBuffer2();
    for (int pass = 0; pass < pList.S() - 1; pass += 1) {
      for (int j = 0; j < pList.S() - pass - 1; j += 1) {
        first.Set(pList.G(j));
        second.Set(pList.G(j + 1));
        SplitPrefixedName(first.GetText(), firstPrefix, firstLocal);
        SplitPrefixedName(second.GetText(), secondPrefix, secondLocal);
        bool inOrder = (firstPrefix.dn("") || !secondPrefix.dn("")) && (!firstPrefix.dn("") || !secondPrefix.dn("") || CompareOrdinal(firstLocal.GetText(), secondLocal.GetText()) < 0);
        if (!inOrder) {
          pList.H(j, second.GetText());
          pList.H(j + 1, first.GetText());
        }
        if (!(firstPrefix.dn("") || secondPrefix.dn(""))) {
          firstPrefix.Set(GetAttributeValueNs(FormatWithDelimiter("xmlns:", firstPrefix.GetText()), true));
          secondPrefix.Set(GetAttributeValueNs(FormatWithDelimiter("xmlns:", secondPrefix.GetText()), true));
          inOrder = CompareOrdinal(firstPrefix.GetText(), secondPrefix.GetText()) <= 0 && (CompareOrdinal(firstPrefix.GetText(), secondPrefix.GetText()) != 0 || !(CompareOrdinal(firstLocal.GetText(), secondLocal.GetText()) > 0));
          if (!inOrder) {
            pList.H(j, second.GetText());
            pList.H(j + 1, first.GetText());
          }
        }
      }
    }
  }

  /// <summary>
  /// References are decoded first and the result re-escaped, so "&amp;quot;" comes back as
  /// "&amp;quot;" and "&amp;#9;" becomes "&amp;#x9;". Only '"' and characters 0–31 or 127 are
  /// rewritten.
  /// </summary>
  private void escapeAttributeValue(string pValue, TextBuffer2 plvReturnStr) {
    TextBuffer2 source = new TextBuffer2();
    TextBuffer2 unescaped = new TextBuffer2();
    plvReturnStr.Reset();
    source.Set(pValue);
    UnEscapeAmpersandCodes(source.GetText(), unescaped);
    pValue = unescaped.GetText();
    int i;
    for (i = 0; i < ((SessionBase)this).AddSignedElementId(pValue); i += 1) {
      char lTemp = pValue[i];
      if (lTemp == '"') {
        plvReturnStr.Append("&quot;");
      } else if (NeedToEscapeAmpersandCode(lTemp)) {
        EAC(plvReturnStr, lTemp);
      } else {
        plvReturnStr.Append(lTemp);
      }
    }
  }

  /// <summary>
  /// When ShouldWriteOutput holds, the caller's keys are replaced by the prefixes recorded in pass
  /// one for the current nestingLevel, plus any pending private prefixes that resolve to a
  /// non-empty value. Otherwise each key is kept, or blanked to "" in place so indices stay
  /// aligned.
  /// </summary>
  private void GetOpenElementNamespaces(StringList pValue) {
    StringPairMap element = PeekElement() as StringPairMap;
    int i;
    if (ShouldWriteOutput()) {
      ResourceList resources = FindResourcesAtLevel(nestingLevel);
      if (resources == null) {
        pValue.w();
      } else {
        resources.CopyTo(pValue);
      }
      if (FPrivateNamespaces.S() > 0) {
        TextBuffer2 value = new TextBuffer2();
        TextBuffer2 prefix = new TextBuffer2();
        StringList declared = new StringList();
        ApplyAttributes(declared);
        StringList matched = new StringList();
        for (i = 0; i < FPrivateNamespaces.S(); i += 1) {
          prefix.Set("");
          prefix.Append(FPrivateNamespaces.G(i));
          value.Reset();
          element.TryGetValue(prefix.GetText(), value);
          // A private prefix is taken from the element's own value first, and otherwise from the
          // ApplyAttributes list via GetAttributeValueNs. The pValue.b check keeps it from being
          // added twice.
          if (value.GetLength() > 0 && pValue.b(prefix.GetText()) < 0) {
            pValue.q(prefix.GetText());
            matched.y(i);
          } else {
            int index = declared.b(prefix.GetText());
            if (index != -1) {
              value.Set(GetAttributeValueNs(prefix.GetText(), false));
              if (value.GetLength() > 0 && pValue.b(prefix.GetText()) < 0) {
                pValue.q(prefix.GetText());
                matched.y(i);
              }
            }
          }
        }
        // Matched prefixes are removed from FPrivateNamespaces, so each private prefix is emitted
        // on only one element.
        if (matched.S() > 0) {
          StringList remaining = new StringList();
          for (i = 0; i < FPrivateNamespaces.S(); i += 1) {
            bool found = false;
            for (int k = 0; k < matched.S(); k += 1) {
              if (matched.k(k) == i) {
                found = true;
                break;
              }
            }
            if (!found) {
              remaining.q(FPrivateNamespaces.G(i));
            }
          }
          FPrivateNamespaces.w();
          for (i = 0; i < remaining.S(); i += 1) {
            FPrivateNamespaces.q(remaining.G(i));
          }
        }
      }
    } else {
      // When the element's flag is set, prefixes from ApplyAttributes that the element lacks are
      // copied into it and added to pValue, so they are written on this element.
      if (element.GetFlag()) {
        StringList declared = new StringList();
        ApplyAttributes(declared);
        for (i = 0; i < declared.S(); i += 1) {
          string prefix = declared.G(i);
          TextBuffer2 existing = new TextBuffer2();
          if (!element.TryGetValue(prefix, existing)) {
            element.AddEntry(prefix, GetAttributeValueNs(prefix, false));
            pValue.q(prefix);
          }
        }
      }
      TextBuffer2 value = new TextBuffer2();
      for (i = 0; i < pValue.S(); i += 1) {
        string prefix = pValue.G(i);
        // An entry survives only if the element has a value for it and IsNamespaceDeclaredInScope
        // returns false for that value.
        if (!(element.TryGetValue(prefix, value) && !IsNamespaceDeclaredInScope(prefix, value.GetText()))) {
          pValue.H(i, "");
        }
      }
    }
  }

  /// <summary>
  /// Decodes one reference starting at pStart. It returns the index just past the ';', or -1 when
  /// the text is not a supported reference. &amp;apos; and &amp;quot; need six characters
  /// available; any other named reference, such as &amp;amp;, returns -1.
  /// </summary>
  private int UnEscapeAmpersandCode(string pText, int pStart, TextBuffer2 pResult) {
    int length = ((SessionBase)this).AddSignedElementId(pText);
    int end, code, pos;
    char ch;
    if (pStart + 5 < length && ContainsText(SubstringRange(pText, pStart, pStart + 6), "&apos;")) {
      pResult.Set("'");
      return pStart + 6;
    }
    if (pStart + 5 < length && ContainsText(SubstringRange(pText, pStart, pStart + 6), "&quot;")) {
      pResult.Set("\"");
      return pStart + 6;
    }
    if (pStart + 3 >= length) {
      return -1;
    }
    // Hex is tested before decimal because "&#x" also starts with "&#". For example "&#x41;" gives
    // code 4*16+1 = 65, 'A', and returns pStart+6.
    if (ContainsText(SubstringRange(pText, pStart, pStart + 3), "&#x")) {
      end = IndexOfText(pText, ";", pStart + 3);
      if (end < 0) {
        return -1;
      }
      code = 0;
      for (pos = pStart + 3; pos < end; pos += 1) {
        ch = pText[pos];
        if (ch >= '0' && ch <= '9') {
          code = code * 16 + (ch - '0');
        } else if (ch >= 'a' && ch <= 'f') {
          code = code * 16 + (ch - 'a' + 10);
        } else if (ch >= 'A' && ch <= 'F') {
          code = code * 16 + (ch - 'A' + 10);
        } else {
          return -1;
        }
      }
      // Codes above 255 return -1, so the caller keeps the '&' literally; the same limit applies
      // to decimal codes.
      if (code > 255) {
        return -1;
      }
      pResult.Reset();
      pResult.Append((char)code);
      return end + 1;
    }
    if (ContainsText(SubstringRange(pText, pStart, pStart + 2), "&#")) {
      end = IndexOfText(pText, ";", pStart + 2);
      if (end < 0) {
        return -1;
      }
      code = 0;
      for (pos = pStart + 2; pos < end; pos += 1) {
        ch = pText[pos];
        if (ch >= '0' && ch <= '9') {
          code = code * 10 + (ch - '0');
        } else {
          return -1;
        }
      }
      if (code > 255) {
        return -1;
      }
      pResult.Reset();
      pResult.Append((char)code);
      return end + 1;
    }
    return -1;
  }

  /// <summary>
  /// Appends to pResult without clearing it, so callers pass a fresh buffer. Each loop iteration
  /// consumes at least the '&amp;', so the loop ends. For example "a&amp;#65;b&amp;x" becomes
  /// "aAb&amp;x".
  /// </summary>
  private void UnEscapeAmpersandCodes(string pText, TextBuffer2 pResult) {
    TextBuffer2 decoded = new TextBuffer2();
    while (true) {
      int index = IndexOfText(pText, "&", 0);
      if (index < 0) {
        pResult.Append(pText);
        return;
      }
      pResult.Append(SubstringRange(pText, 0, index));
      int next = UnEscapeAmpersandCode(pText, index, decoded);
      if (next < 0) {
        pResult.Append("&");
        pText = SubstringFrom(pText, index + 1);
      } else {
        pResult.Append(decoded.GetText());
        pText = SubstringFrom(pText, next);
      }
    }
  }

  /// <summary>
  /// Writes uppercase hex with no leading zeros for the low byte of ch; for example 31 gives 31%16
  /// = 15 "F" then 1 "1", reversed into "&amp;#x1F;".
  /// </summary>
  private void EAC(TextBuffer2 pStr, char ch) {
    pStr.Append("&#x");
    StringList hexChars = new StringList();
    string[] digits = {"0",
                       "1",
                       "2",
                       "3",
                       "4",
                       "5",
                       "6",
                       "7",
                       "8",
                       "9",
                       "A",
                       "B",
                       "C",
                       "D",
                       "E",
                       "F"};
    int charCasted = ch & 0xff;
    int cur;
    for (; (charCasted > 0); ) {
      cur = charCasted % 16;
      charCasted /= 16;
      hexChars.q(digits[cur]);
    }
    for (int j = hexChars.S() - 1; (j >= 0); j -= 1) {
      pStr.Append(hexChars.G(j));
    }
    pStr.Append(";");
  }

  /// <summary>
  /// Writes the namespace entries first, skipping blanked ones, then the attributes, as
  /// name="value" pairs.
  /// </summary>
  private void WriteOpenElement(string pElementName, StringList pValue, StringList pRemainder, StringList pText, StringList pRemainderText, TextBuffer2 pFormatedString) {
    pFormatedString.Append("<");
    pFormatedString.Append(pElementName);
    int i;
    for (i = 0; i < pValue.S(); i += 1) {
      if (!ContainsText(pValue.G(i), "")) {
        pFormatedString.Append(" ");
        pFormatedString.Append(pValue.G(i));
        pFormatedString.Append("=\"");
        pFormatedString.Append(pText.G(i));
        pFormatedString.Append("\"");
      }
    }
    for (i = 0; i < pRemainder.S(); i += 1) {
      pFormatedString.Append(" ");
      pFormatedString.Append(pRemainder.G(i));
      pFormatedString.Append("=\"");
      pFormatedString.Append(pRemainderText.G(i));
      pFormatedString.Append("\"");
    }
    pFormatedString.Append(">");
  }

  private bool NeedToEscapeAmpersandCode(char ch) {
    int code = ch;
    bool result = code == 127 || code >= 0 && code <= 31;
    return result;
  }

  /// <summary>
  /// When the current element's flag is set, the result is false. Otherwise ancestors are walked
  /// upward from GetFirstBuffer()-2, and the walk stops after the first flagged ancestor. The
  /// nearest ancestor holding the prefix decides through dn(pUri); with none, the result is true
  /// only when AddSignedElementId(pUri) is 0.
  /// </summary>
  private bool IsNamespaceDeclaredInScope(string pPrefix, string pUri) {
    StringPairMap element = PeekElement() as StringPairMap;
    if (element.GetFlag()) {
      return false;
    }
    TextBuffer2 value = new TextBuffer2();
    bool reachedTop = false;
    for (int level = GetFirstBuffer() - 2; level >= 0; level -= 1) {
      if (reachedTop) {
        break;
      }
      StringPairMap ancestor = NotifyLevel(level) as StringPairMap;
      if (ancestor.GetFlag()) {
        reachedTop = true;
      }
      if (ancestor.TryGetValue(pPrefix, value)) {
        return value.dn(pUri);
      }
    }
    return ((SessionBase)this).AddSignedElementId(pUri) == 0;
  }

  private bool ShouldWriteOutput() {
    bool value = pendingCount == 3 || pendingCount == 2;
    return value;
  }

  /// <summary>
  /// Searches newest to oldest and matches by reference, so the most recently pushed record for the
  /// element wins.
  /// </summary>
  private ResourceList FindResourcesForElement(StringPairMap pElement) {
    for (int index = elementStack.GetCount() - 1; index >= 0; index -= 1) {
      ResourceList resources = (ResourceList)elementStack.GetItem(index);
      if ((object)resources.GetProfile() == (object)pElement) {
        return resources;
      }
    }
    return null;
  }

  /// <summary>
  /// Matches the level stored at push time; the newest record at that level is returned.
  /// </summary>
  private ResourceList FindResourcesAtLevel(int pLevel) {
    for (int index = elementStack.GetCount() - 1; index >= 0; index -= 1) {
      ResourceList resources = (ResourceList)elementStack.GetItem(index);
      if (resources.GetIndex() == pLevel) {
        return resources;
      }
    }
    return null;
  }

  private void RemoveResources(ResourceList pResources) {
    for (int index = elementStack.GetCount() - 1; index >= 0; index -= 1) {
      ResourceList resources = (ResourceList)elementStack.GetItem(index);
      if ((object)resources == (object)pResources) {
        elementStack.RemoveAtIndex(index);
        return;
      }
    }
  }

  /// <summary>
  /// Used only in the first pass. Region 1 pushes a record at the already-incremented nestingLevel,
  /// holding the prefixes the element needs that no ancestor has rendered with the same value.
  /// Region 2 drops the element's record when it holds nothing.
  /// </summary>
  private void TrackNamespaces(int ApiRegion) {
    int i;
    if (ApiRegion == 1) {
      StringList prefixes = new StringList();
      elementStack.Add(new ResourceList());
      ResourceList resources = (ResourceList)elementStack.GetLast();
      StringPairMap element = PeekElement() as StringPairMap;
      resources.SetProfile(element);
      resources.SetIndex(nestingLevel);
      CollectPrefixes(element, prefixes);
      for (i = 0; i < prefixes.S(); i += 1) {
        if (!IsNamespaceRendered(prefixes.G(i))) {
          resources.AddIfMissing(prefixes.G(i));
        }
      }
      // Element keys that match a pending private prefix are also recorded, after leading
      // characters are cut by the dE checks, so pass two emits them on this element.
      if (FPrivateNamespaces.S() > 0) {
        StringList keys = new StringList();
        element.CopyKeysTo(keys);
        for (i = 0; i < keys.S(); i += 1) {
          TextBuffer2 prefix = new TextBuffer2();
          prefix.Set(keys.G(i));
          if (prefix.dE("")) {
            prefix.Set(SubstringFrom(prefix.GetText(), 5));
            if (prefix.dE(":")) {
              prefix.Set(SubstringFrom(prefix.GetText(), 1));
            }
          }
          if (FPrivateNamespaces.b(prefix.GetText()) != -1) {
            resources.AddIfMissing(keys.G(i));
          }
        }
      }
    } else if (ApiRegion == 2) {
      StringPairMap element = PeekElement() as StringPairMap;
      ResourceList resources = FindResourcesForElement(element);
      if (resources.Count() == 0) {
        RemoveResources(resources);
      }
    }
  }

  /// <summary>
  /// For each element value with a colon after its first character, a key made of ':' and the name
  /// after H(0, colon) is added once. The element's own text gets the same treatment, and its key
  /// is added even when it has no colon.
  /// </summary>
  private void CollectPrefixes(StringPairMap pElement, StringList pPrefixes) {
    TextBuffer2 name = new TextBuffer2();
    TextBuffer2 prefix = new TextBuffer2();
    StringList values = new StringList();
    pPrefixes.w();
    int colon = -1;
    pElement.CopyValues(values);
    for (int i = 0; i < values.S(); i += 1) {
      prefix.Set("");
      name.Set(values.G(i));
      colon = name.IndexOf(":");
      if (colon > 0) {
        name.H(0, colon);
        prefix.Append(":");
        prefix.Append(name.GetText());
        if (pPrefixes.b(prefix.GetText()) < 0) {
          pPrefixes.q(prefix.GetText());
        }
      }
    }
    prefix.Set("");
    name.Set(pElement.GetText());
    colon = name.IndexOf(":");
    if (colon > 0) {
      name.H(0, colon);
      prefix.Append(":");
      prefix.Append(name.GetText());
    }
    if (pPrefixes.b(prefix.GetText()) < 0) {
      pPrefixes.q(prefix.GetText());
    }
  }

  /// <summary>
  /// The nearest ancestor whose record lists the prefix decides, by comparing FindPrefixAt at that
  /// level with the current GetAttributeValueNs value.
  /// </summary>
  private bool IsNamespaceRendered(string pPrefix) {
    for (int level = GetFirstBuffer() - 2; level >= 0; level -= 1) {
      StringPairMap ancestor = NotifyLevel(level) as StringPairMap;
      ResourceList resources = FindResourcesForElement(ancestor);
      if (resources != null && resources.Contains(pPrefix)) {
        TextBuffer2 value = new TextBuffer2();
        value.Set(FindPrefixAt(pPrefix, level));
        return value.dn(GetAttributeValueNs(pPrefix, true));
      }
    }
    return ContainsAnyText("", GetAttributeValueNs(pPrefix, true));
  }

  protected internal override void HandleNode(int ApiRegion, string Data, string NodeKind, string ElementName, string CloseElementName) {
    // The level is raised before any other step, so TrackNamespaces and FindResourcesAtLevel see
    // the new element's depth.
    if (ApiRegion == 1) {
      nestingLevel += 1;
    }
    // In the first pass only regions 1 and 2 are tracked, and no region writes any output.
    if (ShouldWriteOutput() && FParserState.Count == 0) {
      TrackNamespaces(ApiRegion);
    } else if (ApiRegion == 1) {
      StringList ValueElement = new StringList();
      StringList NamesElement = new StringList();
      StringList RemainderElement = new StringList();
      StringList ValueRemainderElement = new StringList();
      TextBuffer2 tString = new TextBuffer2();
      GetElementNameAndRemainingElement(ValueElement,
                                        NamesElement,
                                        RemainderElement,
                                        ValueRemainderElement);
      WriteOpenElement(ElementName,
                       ValueElement,
                       NamesElement,
                       RemainderElement,
                       ValueRemainderElement,
                       tString);
      WriteNodeText(ApiRegion, tString.GetText());
    } else if (ApiRegion == 2) {
      TextBuffer2 lResult = new TextBuffer2();
      WriteCloseElement(CloseElementName, lResult);
      WriteNodeText(ApiRegion, lResult.GetText());
    } else if (ApiRegion == 5) {
      TextBuffer2 instruction = new TextBuffer2();
      instruction.Set(xmlDetailsRemoved(Data));
      if (instruction.bd("xml version")) {
        return;
      }
      if (instruction.GetLength() == 0) {
        return;
      }
      WriteNodeText(ApiRegion, instruction.GetText());
    } else if (ApiRegion == 3) {
      // Region 3 data is written only in modes 1, 3 and 5.
      if (pendingCount == 1 || pendingCount == 3 || pendingCount == 5) {
        WriteNodeText(ApiRegion, Data);
      }
    } else if (ApiRegion == 0) {
      WriteNodeText(ApiRegion, Trim(Data));
    } else if (ApiRegion == 6) {
      WriteNodeText(ApiRegion, Escaper(NodeKind, ElementName, Data));
    } else if (ApiRegion == 4) {
      if (hasContent) {
        WriteNodeText(ApiRegion, Trim(Data));
      }
    }
  }

  /// <summary>
  /// In modes 2 and 3, the first call resets the level and starts the second pass without
  /// finishing. The second call clears the pass-one records and then finishes through the base
  /// class.
  /// </summary>
  protected internal override void FinishDocument() {
    if (ShouldWriteOutput()) {
      if (FParserState.Count == 0) {
        FParserState.Count = 1;
        nestingLevel = 0;
        ReleaseOutput();
        GetSignatureAlgorithm();
      } else {
        FParserState.Count = 0;
        nestingLevel = 0;
        elementStack.Clear();
        base.FinishDocument();
      }
    } else {
      base.FinishDocument();
    }
  }

  /// <summary>
  /// A region 5 or 3 string written while GetFirstBuffer() is 0 is set apart by newlines. It is
  /// preceded by "\n" once anything non-empty has been written, and isRoot makes the next non-empty
  /// string of another region start with "\n". For example, after "&lt;?pi?&gt;" the string
  /// "&lt;root&gt;" is written as "\n&lt;root&gt;".
  /// </summary>
  protected internal override void WriteNodeText(int pApiRegion, string pOString) {
    if ((pApiRegion == 5 || pApiRegion == 3) && GetFirstBuffer() == 0) {
      if (FEndsWithNewLine) {
        WriteRaw("\n");
      }
      WriteRaw(pOString);
      isRoot = true;
    } else {
      if (isRoot && ((SessionBase)this).AddSignedElementId(pOString) > 0) {
        WriteRaw("\n");
        isRoot = false;
      }
      WriteRaw(pOString);
    }
    // The flag becomes true after the first non-empty write of any region and is never cleared
    // here.
    if (!FEndsWithNewLine && ((SessionBase)this).AddSignedElementId(pOString) > 0) {
      FEndsWithNewLine = true;
    }
  }
}
}
