/*
 * Tracks one user chain through the steps of a sequence rule, reusing the fields of a
 * TransferState. Length holds the step index, SourceStream the map the cursor is waiting on, and
 * TargetStream the map it last advanced to. RetryCount counts calls to Advance, and Offset counts
 * advanced maps that matched the Handler name. ProfileResolver sets the current map and index,
 * calls Advance when that map's successor arrives, and then asks Matches whether the successor
 * satisfies the step.
 */
namespace QuadeRix
{
    internal sealed class ResolveCursor
    {
        private MelmeTro.S3portOps.DownloadFile.TransferState state;

        // Methods
        public ResolveCursor()
        {
            this.state = new MelmeTro.S3portOps.DownloadFile.TransferState();
            this.state.Handler = new TextBuffer2();
            this.Reset();
        }

        public void Reset()
        {
            this.state.Handler.Reset();
            this.state.RetryCount = 0;
            this.state.Offset = 0;
            // -1 marks that no step is chosen; ProfileResolver sets 0 or higher.
            this.state.Length = -1;
            this.state.SourceStream = null;
            this.state.TargetStream = null;
        }

        public int GetIndex()
        {
            int value = this.state.Length;
            return value;
        }

        public StringPairMap GetCurrent()
        {
            var value = this.state.SourceStream;
            return value;
        }

        public StringPairMap GetLast()
        {
            var value = this.state.TargetStream;
            return value;
        }

        public void SetIndex(int value)
        {
            this.state.Length = value;
        }

        public void SetCurrent(StringPairMap value)
        {
            this.state.SourceStream = value;
        }

        public void Advance(StringPairMap value)
        {
            this.state.TargetStream = value;
            this.state.RetryCount++;
            // Offset counts only when Handler holds a name; after Reset Handler is empty, so only
            // RetryCount grows until Handler is given text.
            if (this.state.Handler.GetLength() > 0 && this.MatchesName(value, this.state.Handler.GetText()))
            {
                this.state.Offset++;
            }
        }

        public bool Matches(StringPairMap user, PathParser rule)
        {
            // The rule is checked only against the exact map object this cursor last advanced to.
            if ((object)this.state.TargetStream != (object)user)
            {
                return false;
            }

            if (rule.HasPath())
            {
                if (!this.MatchesName(user, rule.GetPath()))
                {
                    return false;
                }
            }

            // For step "[2]" with no path, RetryCount must be 2, meaning Advance has run twice;
            // with a path, the name-match count in Offset is compared instead.
            if (rule.IsActive())
            {
                if (rule.HasPath())
                {
                    if (this.state.Offset != rule.GetStatus())
                    {
                        return false;
                    }
                }
                else
                {
                    if (this.state.RetryCount != rule.GetStatus())
                    {
                        return false;
                    }
                }
            }

            if (rule.HasKey())
            {
                if (!rule.Matches(user))
                {
                    return false;
                }
            }

            return true;
        }

        private bool MatchesName(StringPairMap user, string name)
        {
            var nameBuffer = new TextBuffer2();
            nameBuffer.Set(name);

            // This is the same test as PathParser.MatchesPath: an exact dn match, or, for name
            // "x", the suffix ":x", tried with dy only when the map text is longer than that
            // suffix.
            if (nameBuffer.dn(user.GetText()))
            {
                return true;
            }

            var text = new TextBuffer2();
            text.Append(user.GetText());

            var suffix = new TextBuffer2();
            suffix.Append(":");
            suffix.Append(nameBuffer.GetText());

            if (suffix.GetLength() < text.GetLength() && text.dy(suffix.GetText()))
            {
                return true;
            }
            return false;
        }
    }
}
