/*
 * Compiles a profile rule string into one of four matching modes and tests StringPairMap users
 * against it. Resolve picks the mode from the rule's shape. An empty rule, or one passing dn with
 * "/", matches everything. A rule passing dE with "@" is a single key test. A rule passing dE with
 * "/" is split into ordered PathParser steps. Any other rule is a single path test. Evaluate
 * answers for one user in the chosen mode. In sequence mode, Process must first be fed user pairs
 * to move ResolveCursor marks through the steps before Evaluate can report a full match.
 */
namespace QuadeRix
{
    internal sealed class ProfileResolver
    {
        // Fields
        private const int ModeKey = 0;
        private const int ModePath = 1;
        private const int ModeSequence = 2;
        private const int ModeAll = 3;

        // Methods
        public ProfileResolver()
        {
            // loop carries the chosen mode in Position and, in Cursor, the single parser used by
            // the key and path modes.
            this.loop = new MelmeTro.BeldeVio.GetProfile.LoopState();
            this.path = new TextBuffer2();
            this.loop.Cursor = new PathParser();
            this.rules = new ElementList();
            this.cursors = new ElementList();
            this.Reset();
        }

        public void Reset()
        {
            // Position 0 equals ModeKey, so until Resolve picks a mode Evaluate follows the key
            // branch.
            this.loop.Position = 0;
            this.path.Reset();
            this.loop.Cursor.Reset();
            ListClearer.ClearList<System.Collections.ArrayList>(this.rules, 'ċ', 'Ř');
            this.cursors.Clear();
        }

        public string GetPath()
        {
            string text = this.path.GetText();
            return text;
        }

        public int Resolve(string rule)
        {
            this.Reset();

            var ruleBuffer = new TextBuffer2();
            ruleBuffer.Set(rule);
            ruleBuffer.X();

            // path keeps the rule text exactly as passed, not the X-processed copy that the tests
            // below use.
            this.path.Set(rule);

            int num = 0;
            if (ruleBuffer.GetLength() == 0 || ruleBuffer.dn("/"))
            {
                this.loop.Position = ModeAll;
            }
            else if (ruleBuffer.dE("@"))
            {
                // On rejection the nonzero code is returned and Position keeps its Reset value.
                num = this.loop.Cursor.ParsePath(rule);
                if (num == 0)
                {
                    this.loop.Position = ModeKey;
                }
            }
            else if (ruleBuffer.dE("/"))
            {
                var part = new TextBuffer2();
                var tokenizer = new QueryTokenizer();
                tokenizer.lK(rule, "/");

                // Each non-empty part becomes its own PathParser. The first rejected part ends
                // Resolve at once with its code, so no mode is set, and steps already kept stay in
                // rules until the next Reset.
                while (tokenizer.v())
                {
                    part.Set(tokenizer.r());
                    part.X();

                    if (part.GetLength() > 0)
                    {
                        var step = new PathParser();
                        num = step.ParsePath(part.GetText());
                        if (num != 0)
                        {
                            return num;
                        }
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(this.rules, step, 375, 274);
                    }
                }
                if (num == 0)
                {
                    this.loop.Position = ModeSequence;
                }
            }
            else
            {
                num = this.loop.Cursor.ParsePath(rule);
                // A single bare rule may carry only a path; a bracketed key or index makes it a
                // rejection even when ParsePath accepted it.
                if (this.loop.Cursor.HasKey() || this.loop.Cursor.IsActive())
                {
                    num = 1;
                }
                if (num == 0)
                {
                    this.loop.Position = ModePath;
                }
            }

            return num;
        }

        public bool Evaluate(StringPairMap user)
        {
            if (this.loop.Position == ModeAll)
            {
                return true;
            }
            if (this.loop.Position == ModeKey)
            {
                return this.loop.Cursor.Matches(user);
            }
            if (this.loop.Position == ModePath)
            {
                return this.loop.Cursor.MatchesPath(user);
            }
            if (this.loop.Position == ModeSequence)
            {
                // With no cursor yet, Process has not seen a starting user, so nothing can match.
                if (this.cursors.GetCount() == 0)
                {
                    return false;
                }

                // Only the newest cursor is tested.
                var last = (ResolveCursor)this.cursors.GetLast();
                // A cursor that was never advanced matches only if its index is already past the
                // last step. For example, Process sets index 1 for a one-step rule whose path
                // matched, and 1 >= 1 gives true.
                if (last.GetLast() == null)
                {
                    if (last.GetIndex() >= this.rules.GetCount())
                    {
                        return true;
                    }
                }
                else
                {
                    var step = (PathParser)this.rules.GetItem(last.GetIndex());
                    // A match at the last step completes the sequence. Otherwise a new cursor
                    // starts from this user at the next step, and false is returned until that
                    // later step matches.
                    if (last.Matches(user, step))
                    {
                        if (last.GetIndex() == this.rules.GetCount() - 1)
                        {
                            return true;
                        }

                        ResolveCursor nextRuleMark = new ResolveCursor();
                        nextRuleMark.SetCurrent(user);
                        nextRuleMark.SetIndex(last.GetIndex() + 1);

                        SessionHandler.CollectState<System.Collections.ArrayList, object>(this.cursors, nextRuleMark, 106, 15);
                    }
                }
                return false;
            }

            return false;
        }

        public void Process(StringPairMap requestUser, StringPairMap nextUser)
        {
            if (this.loop.Position != ModeSequence)
            {
                return;
            }
            var user = requestUser;
            // A null requestUser restarts the sequence from nextUser.
            if (user == null)
            {
                ListClearer.ClearList<System.Collections.ArrayList>(this.cursors, 'f', '5');

                ResolveCursor cursor = new ResolveCursor();
                cursor.SetCurrent(nextUser);

                var first = (PathParser)this.rules.GetItem(0);
                // A first step with a key or an index must be checked against a later user, so the
                // cursor waits at step 0. A plain-path first step is tested on nextUser now and,
                // if it matches, the cursor starts at step 1. If neither holds, no cursor is
                // added.
                if (first.HasKey() || first.IsActive())
                {
                    cursor.SetIndex(0);
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.cursors, cursor, 83, 54);
                }
                else if (first.MatchesPath(nextUser))
                {
                    cursor.SetIndex(1);
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.cursors, cursor, 368, 277);
                }
            }
            else
            {
                int index;
                for (index = 0; index < this.cursors.GetCount(); ++index)
                {
                    var cursor = (ResolveCursor)this.cursors.GetItem(index);

                    // Cursors are matched by reference, not by content, so only the exact map
                    // object that was set as current is advanced.
                    if ((object)cursor.GetCurrent() == (object)user)
                    {
                        cursor.Advance(nextUser);
                        // Every cursor after the advanced one is removed, working back from the
                        // end. GetCount is reread on each loop pass, so the outer loop does not
                        // run past the shortened list.
                        var last = this.cursors.GetCount() - 1;
                        while (last > index)
                        {
                            this.cursors.RemoveAtIndex(last);
                            last--;
                        }
                    }
                }
            }
        }

        private MelmeTro.BeldeVio.GetProfile.LoopState loop;
        /// <summary>
        /// rules holds the PathParser steps of a sequence rule in order; cursors holds
        /// ResolveCursor marks with the newest last, and that is the one Evaluate reads.
        /// </summary>
        private ElementList rules;
        private ElementList cursors;
        private TextBuffer2 path;
    }
}
