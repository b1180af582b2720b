/*
 * Turns a stream of single characters into handled segments. ProcessCharacter first lets
 * TryAcceptCharacter collect an interchange header until a boundary that depends on the syntax
 * version held in state.settings. Once accepted, characters go to the SegmentRegistry in
 * state.config, which is given this parser at construction; ApplySegment routes segments back into
 * HandleSegment. HandleSegment sorts each segment by tag with the syntax object's Match methods,
 * keeps three counters and three control numbers, and checks them when a trailer arrives. Every
 * segment-writer call is forwarded to the writer passed to the constructor, and only when that
 * writer is non-null.
 */
using System;

namespace AS2Connector34y  
{
  /// <summary>Character-driven EDI segment parser.</summary>
  internal sealed class EdiParser : ISegmentWriter 
  {
    #region Public Methods

    /// <summary>Constructs a new <see cref="EdiParser" /> that forwards segments to the given writer.</summary>
    /// <param name="writer">Writer receiving the parsed segments.</param>
    public EdiParser(ISegmentWriter writer)
    { 
      // primaryCert holds the interchange header while it is being detected, secondaryCert holds
      // every character received since the last handled segment, and extraCert holds the value
      // written from the segment matched by MatchesSender.
      state.primaryCert = new HeaderEntry();
      state.secondaryCert = new HeaderEntry();
      // Slot 0 counts the segments of the current MatchesRecipient block, slot 1 counts
      // MatchesRecipient headers since the last MatchesSender header, and slot 2 counts
      // MatchesSender headers since the last MatchesTag header.
      totals = new int[3];
      interchangeControl = new HeaderEntry();
      state.extraCert = new HeaderEntry();
      transactionControl = new HeaderEntry();
      state.config = new SegmentRegistry();
      state.table = null;
      queueAdder = new QueueAdder();
      // This writer receives every forwarded segment call; the parser is handed to the registry
      // only after the writer is stored.
      state.table = writer;
      state.config.M(this);
      // settings stays null until SetSegmentDefinition is called. It must be set before any
      // character passes the leading-character filter in TryAcceptCharacter, because both that
      // method and ProcessCharacter read its syntax version.
      state.settings = null;
      errorHandler = null;
      documentInfo = null;
      state.retryCount = 0;
      segmentCount = 0;
      state.hasValue = false;
      state.isEnabled = false;
      state.isEncrypted = false;
      loop = null;
      ResetTotal(0);
      ResetTotal(1);
      ResetTotal(2);
    }

    public bool IsCollectingSegment() 
    {
      // hasValue is also used by syntax version 1 to mark that the 9-character header check has
      // run. For other versions TryAcceptCharacter sets it from GetRecipient.
      bool value = state.hasValue;
      return value;
    }

    public void SetCollectingSegment(bool value) 
    {
      state.hasValue = value;
    }

    public void SetSegmentDefinition(EdifactSyntaxBase syntax) 
    {
      state.settings = syntax;
    }

    public void SetOutputSink(EdiDocumentInfo info) 
    {
      documentInfo = info;
    }

    /// <summary>Sets the handler receiving validation errors.</summary>
    /// <param name="handler">Handler to use, or null if none.</param>
    public void SetErrorHandler(IFormatWriter handler) 
    {
      errorHandler = handler;
    }

    public bool IsEscaping() 
    {
      // When this flag is true, HandleSegment calls WriteElements after validating each segment.
      bool value = state.isEnabled;
      return value;
    }

    public void SetEscaping(bool value) 
    {
      state.isEnabled = value;
    }

    public bool IsElementOpen() 
    {
      // For syntax version 0, this flag lets a CR or LF end the header early.
      bool value = state.isEncrypted;
      return value;
    }

    public void SetElementOpen(bool value) 
    {
      state.isEncrypted = value;
    }

    /// <summary>Gets the characters received since the last handled segment.</summary>
    /// <returns>The buffered characters, or an empty string.</returns>
    public string GetCurrentValue() 
    {
      string value;
      // secondaryCert is cleared only at the end of a HandleSegment call that completes. A segment
      // that throws leaves its text here.
      if (state.secondaryCert.n() > 0) {
        value = state.secondaryCert.b();
      } else {
        value = "";
      }
      return value;
    }

    /// <summary>Clears all of the parser's state and resets it to default values.</summary>
    public void ResetState() 
    {
      // settings, errorHandler and the writer are kept, so the parser can be reused with the same
      // setup.
      documentInfo = null;
      state.retryCount = 0;
      segmentCount = 0;
      state.hasValue = false;
      state.isEnabled = false;
      state.isEncrypted = false;
      loop = null;
      state.primaryCert.A();
      state.config.O();
      state.secondaryCert.A();
      ResetTotal(0);
      ResetTotal(1);
      ResetTotal(2);
      interchangeControl.A();
      state.extraCert.A();
      transactionControl.A();
    }

    public void EndTransaction() 
    {
      state.config.L();
    }

    /// <summary>Appends a single character to the parser.</summary>
    /// <param name="c">Character to append.</param>
    public void ProcessCharacter(char c) 
    {
      // The character is buffered before the phase check, so leading characters that
      // TryAcceptCharacter skips still show up in GetCurrentValue.
      state.secondaryCert.V(c);
      // Phase 0 detects the interchange header. Phase 1 sends characters to the registry.
      // HandleSegment sets the phase back to 0 at an interchange trailer, so the next interchange
      // is detected again.
      switch (state.retryCount) {
      case 0:
        if (TryAcceptCharacter(c)) {
          state.retryCount = 1;
        }
        break;
      case 1:
        if (state.settings.GetSyntaxVersion() == 2) {
          state.config.y(c, (EdiInterchangeParser) (object) state.settings);
        } else {
          state.config.D(c);
        }
        break;
      }
    }

    public bool TryAcceptCharacter(char c) 
    {
      bool accepted;
      // Until the first character is buffered, any character matched by CharClassifier.d, and a
      // byte-order mark, are skipped without changing state. Once the buffer is non-empty, every
      // character is taken.
      bool proceed = state.primaryCert.n() != 0 || !CharClassifier.d(c, 432, 451)
        && c != '\uFEFF';
      if (!proceed) {
        accepted = false;
      } else {
        state.primaryCert.V(c);
        if (state.settings.GetSyntaxVersion() == 0) {
          // A fixed-length header: the 106th buffered character triggers the flush, whatever that
          // character is.
          if (state.primaryCert.n() >= 106) {
            FlushSegmentBuffer();
            state.primaryCert.A();
            return true;
          }
          if (IsElementOpen() && (c == '\r' || c == '\n')) {
            // The trailing CR or LF is cut off before parsing, so the header text holds no line
            // break.
            state.primaryCert.cL(state.primaryCert.n() - 1);
            FlushSegmentBuffer();
            state.primaryCert.A();
            return true;
          }
        } else if (state.settings.GetSyntaxVersion() == 1) {
          // Version 1 works in two stages. First, a single check runs at 9 characters. After that,
          // the header ends at the release character reported by the current syntax.
          if (state.hasValue) {
            SyntaxCharacters syntax = new SyntaxCharacters();
            state.settings.CopySyntaxTo(syntax);
            if (c == syntax.GetReleaseCharacter()) {
              HeaderEntry buffer = new HeaderEntry();
              buffer.cc(state.primaryCert);
              object segment = state.settings.ParseInterchange(buffer);
              HandleSegment(segment as EdiSegment);
              state.settings.CopySyntaxTo(syntax);
              state.config.k(syntax);
              state.primaryCert.A();
              return true;
            }
          } else {
            // The check runs once, because hasValue is set either way. A copy is tested against
            // "UNA"; only when that test passes is it parsed and the buffer cleared. Returning
            // false keeps the parser in phase 0.
            if (state.primaryCert.n() == 9) {
              HeaderEntry buffer = new HeaderEntry();
              buffer.cc(state.primaryCert);
              if (buffer.G("UNA")) {
                state.settings.ParseInterchange(buffer);
                state.primaryCert.A();
              }
              state.hasValue = true;
            }
            return false;
          }
        } else {
          if (state.settings.GetSyntaxVersion() == 3) {
            char last = state.primaryCert.n() == 0 ? '\0' : state.primaryCert.cE(state.primaryCert.n() - 1);
            SyntaxCharacters syntax = new SyntaxCharacters();
            state.settings.CopySyntaxTo(syntax);
            // The character must be a release character, and the previous buffered character must
            // exist and must not be a segment terminator. For example, a release character right
            // after a terminator does not end the header.
            if (syntax.IsReleaseCharacter(c) && last != 0 && !syntax.IsSegmentTerminator(last)) {
              HeaderEntry buffer = new HeaderEntry();
              buffer.cc(state.primaryCert);
              object segment = state.settings.ParseInterchange(buffer);
              HandleSegment((EdiSegment) segment);
              state.settings.CopySyntaxTo(syntax);
              state.config.k(syntax);
              state.primaryCert.A();
              return true;
            }
            return false;
          }
          // Any other version ends the header at '>', but only if parsing yields an EdiSegment;
          // otherwise collecting continues.
          if (c == '>') {
            HeaderEntry buffer = new HeaderEntry();
            buffer.cc(state.primaryCert);
            object segment = state.settings.ParseInterchange(buffer);
            if (segment as EdiSegment != null) {
              EdiInterchangeParser interchange = (EdiInterchangeParser) (object) state.settings;
              SetCollectingSegment(interchange.GetRecipient());
              HandleSegment((EdiSegment) segment);
              state.primaryCert.A();
              return true;
            }
          }
        }
        // No boundary was reached yet, so the caller stays in phase 0.
        accepted = false;
      }
      return accepted;
    }

    #endregion

    #region Private Methods

    /// <summary>Parses the buffered characters as a segment and handles it.</summary>
    private void FlushSegmentBuffer() 
    {
      HeaderEntry buffer = new HeaderEntry();
      SyntaxCharacters syntax = new SyntaxCharacters();
      // The header is copied so the caller can clear primaryCert afterwards.
      buffer.cc(state.primaryCert);
      object segment = state.settings.ParseInterchange(buffer);
      HandleSegment(segment as EdiSegment);
      // The syntax characters are read after parsing, so the registry gets the values as they
      // stand after the header has been parsed.
      state.settings.CopySyntaxTo(syntax);
      state.config.k(syntax);
    }

    /// <summary>Starts a new transaction for the given header segment.</summary>
    /// <param name="segment">Transaction header segment.</param>
    private void BeginTransaction(EdiSegment segment) 
    {
      // documentInfo is cleared first. A loop is then built only if SetOutputSink assigns it again
      // during the LinkSegment call.
      documentInfo = null;
      HeaderEntry name = new HeaderEntry();
      state.settings.ReadElement(segment, name);
      LinkSegment(state.settings, name.b());
      loop = null;
      if (documentInfo != null) {
        loop = queueAdder.c(null, documentInfo, 0);
      }
    }

    /// <summary>Advances the current loop until it matches the given segment.</summary>
    /// <param name="segment">Segment to match.</param>
    private void TrackLoop(EdiSegment segment) 
    {
      // Nothing is tracked unless BeginTransaction built a loop.
      if (loop == null) {
        return;
      }
      // The loop moves through the chain returned by U until H accepts the segment. If the chain
      // runs out, the method returns and the segment gets no loop elements.
      while (!loop.H(segment)) {
        loop.i(errorHandler, segmentCount + 1, segment);
        if (!loop.n()) {
          if (loop.W()) {
            ClearSegments();
          }
          loop = loop.U();
          if (loop == null) {
            return;
          }
        }
      }
      if (loop.L()) {
        NameSegment(loop.M());
        loop.r();
        loop.O(errorHandler, segmentCount + 1, loop.j());
        loop = loop.k();
      }
      // At this point loop is non-null, either the one that matched or the one returned by k.
      segment.SetLoopElements(loop.C());
      loop.r();
    }

    /// <summary>Dispatches the given segment according to its tag and validates it.</summary>
    /// <param name="segment">Segment to handle.</param>
    private void HandleSegment(EdiSegment segment) 
    {
      if (segment == null) {
        return;
      }
      try 
      {
        // Codes 1101, 1103 and 1104 are reported when a handler exists, and processing goes on.
        // Every other code is rethrown, including those codes when no handler is set.
        state.settings.ParseMessageHeader(segment);
      } 
      catch (ConnectorException2 error) 
      {
        if (error.GetCode() == 1101 && errorHandler != null) {
          errorHandler.WriteFormatted(10, ConnectorException2.GetMessage(error), segment.GetLevel(), segment.GetContent(),
            "024", "8", "1", segment.GetElementCount() + 1);
        } else if (error.GetCode() == 1103 && errorHandler != null) {
          errorHandler.WriteFormatted(12, ConnectorException2.GetMessage(error), segment.GetLevel(), segment.GetContent(),
            "014", "8", "8", segment.GetElementCount() + 1);
        } else if (error.GetCode() == 1104 && errorHandler != null) {
          errorHandler.WriteFormatted(12, ConnectorException2.GetMessage(error), segment.GetLevel(), segment.GetContent(),
            "015", "8", "9", segment.GetElementCount() + 1);
        } else {
          // For 1102, the segment is still reported and forwarded before the rethrow. Errors from
          // that forwarding are swallowed so that the original error is the one thrown.
          if (error.GetCode() == 1102) {
            try 
            {
              if (errorHandler != null) {
                errorHandler.WriteFormatted(10, ConnectorException2.GetMessage(error), segment.GetLevel(), segment.GetContent(),
                  "022", "8", "1", segment.GetElementCount() + 1);
              }
              AddSegment(segment);
            } 
            catch (Exception) {
            }
          }
          throw error;
        }
      }
      // Segments are numbered from 1 in arrival order. TrackLoop and the loop error calls use
      // segmentCount + 1 as the number of the segment about to be numbered.
      segment.SetLevel(segmentCount = segmentCount + 1);
      string tag = segment.GetContent();
      if (state.settings.MatchesTag(tag)) {
        AddSegment(segment);
        ResetTotal(2);
        interchangeControl.A();
        // This value is compared later by CheckControlNumber at level 4, when the matching
        // MatchesReference trailer arrives.
        state.settings.WriteDataElement(segment, interchangeControl);
      } else if (state.settings.MatchesReference(tag)) {
        RemoveSegment(segment);
        // Slot 2 is compared with the trailer's first element. Then all control numbers are
        // cleared and the phase goes back to 0.
        CheckTotalCount(3, segment, 2);
        CheckControlNumber(4, segment, interchangeControl.b());
        interchangeControl.A();
        state.extraCert.A();
        transactionControl.A();
        state.retryCount = 0;
      } else if (state.settings.MatchesSender(tag)) {
        ReplaceSegment(segment);
        ResetTotal(1);
        // Each MatchesSender header resets the count of MatchesRecipient headers and adds one to
        // the slot-2 count.
        IncrementTotal(2);
        state.extraCert.A();
        try 
        {
          state.settings.WriteOptionalElement(segment, state.extraCert);
        } 
        catch (ConnectorException2 error) {
          // Code 1011, which EdiUtility uses for missing elements, is reported at level 10 when a
          // handler exists, and processing goes on.
          if (error.GetCode() == 1011 && errorHandler != null) {
            errorHandler.WriteFormatted(10, ConnectorException2.GetMessage(error), segment.GetLevel(), segment.GetContent(),
              "024", "8", "1", segment.GetElementCount() + 1);
          } else {
            throw error;
          }
        }
      } else if (state.settings.MatchesVersion(tag)) {
        MergeSegment(segment);
        CheckTotalCount(2, segment, 1);
        CheckControlNumber(5, segment, state.extraCert.b());
      } else if (state.settings.MatchesRecipient(tag)) {
        // The header is counted in slots 0 and 1. Slot 0 is reset first, so the header counts as
        // 1.
        BeginTransaction(segment);
        if (loop != null) {
          segment.SetLoopElements(loop.C());
          loop.Q();
        }
        SplitSegment(segment);
        ResetTotal(0);
        IncrementTotal(1);
        IncrementTotal(0);
        transactionControl.A();
        state.settings.WriteRawElement(segment, transactionControl);
        // Slot 2 is raised to at least 1 here. That way MatchesRecipient blocks without a
        // preceding MatchesSender header still match an interchange trailer count of 1.
        if (GetTotal(2) == 0) {
          IncrementTotal(2);
        }
      } else if (state.settings.MatchesDateTime(tag)) {
        InsertSegment(segment);
        // The trailer counts itself before the check. For example, a header, three body segments
        // and a trailer give 1+3+1 = 5, and the trailer's first element must be 5.
        IncrementTotal(0);
        CheckTotalCount(1, segment, 0);
        CheckControlNumber(6, segment, transactionControl.b());
      } else {
        IncrementTotal(0);
        // Unmatched segments count toward slot 0 and are passed to the writer's ApplySegment.
        ReportOrphanSegment(segment);
        if (loop != null) {
          loop.O(errorHandler, segment.GetLevel(), segment.GetContent());
        }
      }
      // Validation runs for every segment that reaches this point, whatever its tag.
      segment.ValidateElements(errorHandler);
      if (state.isEnabled) {
        segment.WriteElements(errorHandler);
      }
      state.secondaryCert.A();
    }

    /// <summary>Increments the total at the given index by one.</summary>
    /// <param name="index">Index of the total.</param>
    private void IncrementTotal(int index) 
    {
      totals[index] = totals[index] + 1;
    }

    /// <summary>Resets the total at the given index to zero.</summary>
    /// <param name="index">Index of the total.</param>
    private void ResetTotal(int index) 
    {
      totals[index] = 0;
    }

    /// <summary>Gets the total at the given index.</summary>
    /// <param name="index">Index of the total.</param>
    /// <returns>Current total.</returns>
    private int GetTotal(int index) 
    {
      int total = totals[index];
      return total;
    }

    /// <summary>Compares the count in the first element of a trailer segment with the counted total.</summary>
    /// <param name="level">Error level to report.</param>
    /// <param name="segment">Trailer segment.</param>
    /// <param name="index">Index of the total to compare against.</param>
    private void CheckTotalCount(int level, EdiSegment segment, int index) 
    {
      // The first element must be an ElementCursor holding the trailer's count.
      EdiEncodedPart element = segment.GetElementAt(0);
      ElementCursor cursor = (object) element as ElementCursor;
      int count = cursor.GetIntValue();
      if (count != GetTotal(index)) {
        HeaderEntry message = new HeaderEntry();
        message.F(cursor.GetText());
        message.F(" has an invalid total count number. Actual count was ");
        message.n(GetTotal(index));
        // Mismatches are reported only, never thrown, so parsing goes on.
        ReportError(level, segment, message.b(), "000", "8", "7");
      }
    }

    /// <summary>Compares the control number in the second element of a trailer segment with the expected value.</summary>
    /// <param name="level">Error level to report.</param>
    /// <param name="segment">Trailer segment.</param>
    /// <param name="controlNumber">Expected control number.</param>
    private void CheckControlNumber(int level, EdiSegment segment, string controlNumber) 
    {
      // The check is skipped for syntax version 3, and for version 2 when the current handler is a
      // version-3 syntax.
      if (state.settings.GetSyntaxVersion() == 3) {
        return;
      }
      if (state.settings.GetSyntaxVersion() == 2) {
        EdiInterchangeParser interchange = (EdiInterchangeParser) (object) state.settings;
        EdiNodeBase handler = interchange.GetCurrentHandler();
        EdifactSyntaxBase syntax = (object) handler as EdifactSyntaxBase;
        if (syntax != null && syntax.GetSyntaxVersion() == 3) {
          return;
        }
      }
      // The second element of the trailer carries the control number that is compared.
      EdiEncodedPart element = segment.GetElementAt(1);
      ElementCursor cursor = (object) element as ElementCursor;
      object actual = cursor.GetValue();
      bool same = ConnectorBase.AreEqual(controlNumber, (string) actual, 795, '\u0322');
      if (!same) {
        HeaderEntry message = new HeaderEntry();
        message.F(cursor.GetText());
        message.F(" has an invalid control number. Expected value was: ");
        message.F(controlNumber);
        // Interchange trailers (level 4) report code "001". Group and transaction trailers report
        // "000".
        ReportError(level, segment, message.b(), level == 4 ? "001" : "000", "8", "7");
      }
    }

    /// <summary>Notifies the error handler of a parsing error.</summary>
    /// <param name="level">Error level.</param>
    /// <param name="segment">Segment associated with the error.</param>
    /// <param name="message">Error message.</param>
    /// <param name="code">Error code.</param>
    /// <param name="category">Error category.</param>
    /// <param name="detail">Error detail code.</param>
    private void ReportError(int level, EdiSegment segment, string message, string code, string category, string detail) 
    {
      // Without a handler, errors reported here are dropped.
      if (errorHandler != null) {
        errorHandler.WriteFormatted(level, message, segment.GetLevel(), segment.GetContent(), code, category, detail, 0);
      }
    }

    #endregion

    #region Segment Writer

    public void AddSegment(EdiSegment segment) 
    {
      // This and the following forwarding methods do nothing when no writer was given.
      if (state.table != null) {
        state.table.AddSegment(segment);
      }
    }

    public void RemoveSegment(EdiSegment segment) 
    {
      if (state.table != null) {
        state.table.RemoveSegment(segment);
      }
    }

    public void ReplaceSegment(EdiSegment segment) 
    {
      if (state.table != null) {
        state.table.ReplaceSegment(segment);
      }
    }

    public void MergeSegment(EdiSegment segment) 
    {
      if (state.table != null) {
        state.table.MergeSegment(segment);
      }
    }

    public void SplitSegment(EdiSegment segment) 
    {
      if (state.table != null) {
        state.table.SplitSegment(segment);
      }
    }

    public void InsertSegment(EdiSegment segment) 
    {
      if (state.table != null) {
        state.table.InsertSegment(segment);
      }
    }

    public void NameSegment(string name) 
    {
      if (state.table != null) {
        state.table.NameSegment(name);
      }
    }

    public void ClearSegments() 
    {
      if (state.table != null) {
        state.table.ClearSegments();
      }
    }

    public void ReportOrphanSegment(EdiSegment segment) 
    {
      if (state.table != null) {
        // This forwards to the writer's ApplySegment, not to this parser's, so the segment is not
        // handled a second time here.
        state.table.ApplySegment(segment);
      }
    }

    public void ApplySegment(EdiSegment segment) 
    {
      // Segments given to the parser as a writer go through the full tag dispatch and checks.
      HandleSegment(segment);
    }

    public void LinkSegment(EdifactSyntaxBase syntax, string name) 
    {
      if (state.table != null) {
        state.table.LinkSegment(syntax, name);
      }
    }

    public void LabelSegment(string name) 
    {
      // A table that is not a CertRef is passed as null.
      EdiNode node = state.settings.GetSegmentTable(name);
      if ((object) node as CertRef != null) {
        state.config.O((object) node as CertRef);
      } else {
        state.config.O((CertRef) null);
      }
    }

    public void ResetSegment(EdiSegment segment) 
    {
      // Loop tracking runs only for segments whose GetCharsetName is null.
      if (segment.GetCharsetName() == null) {
        TrackLoop(segment);
      }
    }

    #endregion

    #region Private Members
    private int segmentCount;
    private int[] totals;
    private HeaderEntry interchangeControl;
    private HeaderEntry transactionControl;
    private EdiDocumentInfo documentInfo;
    private Nd loop;
    private IFormatWriter errorHandler;
    private QueueAdder queueAdder;
    #endregion

    private As2SelfProfileOperation.SettingsState state;

    internal sealed class ParserContext 
    {
      internal IByteWriter Schema;
      internal ContentInfo Source;
      internal int Position;
      internal byte[] Buffer;
      internal StreamAdapter Delimiters;
      internal bool IsComplete;

      internal ParserContext()
      {
      }
    }
  }
}
