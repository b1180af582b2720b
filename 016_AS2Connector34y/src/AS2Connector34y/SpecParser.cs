/*
 * Turns specification text into definition objects: elements, segments with their code sets,
 * composites, composite lists, element sets, segment formats and per-field text specs. Every Parse
 * method works on the Lexer it is given and keeps no state of its own, so callers must invoke them
 * in the order the specification text is laid out. Several methods share a TextBuffer that carries
 * the last token read, and the caller picks up from whatever the callee left in it. Ordinals,
 * positions and steps are passed as one-element int arrays so that recursive calls update one
 * running counter. ParseMessage is the only method that builds its own Lexer.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace AS2Connector34y
{
    /// <summary>
    /// Has no fields and only static methods, so all parse progress lives in the Lexer and buffers
    /// passed in; separate Lexer instances can be parsed independently.
    /// </summary>
    internal sealed class SpecParser
    {
        /// <summary>
        /// Reads an element laid out as number '=' data type ',' min ',' max. For example, a line
        /// shaped like 7=N,1,6 gives number 7, data type N, min length 1 and max length 6.
        /// </summary>
        public static ElementDefinition2 ParseElement(Lexer lexer)
        {
            TextBuffer number = new TextBuffer();
            TextBuffer dataType = new TextBuffer();

            // The number is the text taken from the lexer up to '='; the labelled V call that
            // follows passes it with "Element number" for the lexer to check.
            number.L(lexer.V('='));
            lexer.V(number.b(), "Element number");
            lexer.P(dataType);
            lexer.V(dataType.b(), "Element data type");

            // The token between the data type and the min length is compared against "," by the
            // two-argument A call; the same pattern separates min from max.
            lexer.A(lexer.A(), ",");
            string minText = lexer.A();
            // The length is converted with EdiUtility.ParseInt before the labelled check runs on
            // the raw text, so both the number and the original string are in hand at that point.
            int minLength = EdiUtility.ParseInt(minText);
            lexer.V(minText, "Element min length");
            lexer.A(lexer.A(), ",");
            string maxText = lexer.A();
            int maxLength = EdiUtility.ParseInt(maxText);
            lexer.V(maxText, "Element max length");
            // Both strings come from the buffers only here, after every piece has been read and
            // checked.
            ElementDefinition2 element = new ElementDefinition2(number.b(), dataType.b(), minLength, maxLength);
            return element;
        }


        /// <summary>
        /// Reads a segment laid out as number '=' member list, ended by '%' or by the end of the
        /// tokens, followed by zero or more bracketed code sets. Each code set is numbered by
        /// ParseCodeSet or, when it has no number, by the running counter kept here.
        /// </summary>
        public static SegmentDefinition ParseSegment(Lexer lexer)
        {
            TextBuffer number = new TextBuffer();
            TextBuffer token = new TextBuffer();


            lexer.P(number);
            lexer.V(number.b(), "Element number");
            // The token after the segment number must be "="; anything else goes to the lexer's A
            // check.
            lexer.A(lexer.A(), "=");

            string next = null;
            SegmentDefinition segment = new SegmentDefinition(number.b());
            // Each pass takes a member name and then the token after it, which decides what
            // happens next. For tokens A , B : 2 , C % the members become "A", "B:2" and "C": ","
            // adds the name and is dropped, ":" joins the following value to the name, and "%"
            // adds the name and stops.
            do
            {
                lexer.P(token);
                // An empty token (n() not positive) or a bare "%" ends the list before any name is
                // added, so a segment can have no members at all.
                if ((token.n() <= 0) || token.b("%"))
                {
                    break;
                }
                next = lexer.A();
                // A name followed by nothing or by "%" is the last member, so it is added before
                // the loop stops.
                if (EdiUtility.IsNullOrEmpty(next) || EdiUtility.IsSameValue(next, "%"))
                {
                    segment.M(token.b());
                    break;
                }
                else if (EdiUtility.IsSameValue(next, ":"))
                {

                    // For a qualified member, the token after ":" is joined on, so name B and
                    // value 2 are stored as "B:2".
                    next = lexer.A();
                    segment.M(token.b() + ":" + next);
                    // The token after the qualifier is only checked for the end markers; any other
                    // value, usually the separator, is dropped and the next pass reads a fresh
                    // name.
                    next = lexer.A();
                    if (EdiUtility.IsNullOrEmpty(next) || EdiUtility.IsSameValue(next, "%"))
                    {
                        break;
                    }
                }
                else
                {
                    // Any token other than ":" or an end marker is treated as a separator: the
                    // name is added and that token is dropped.
                    segment.M(token.b());
                }
            }
            while (true);

            // A separate buffer carries the token between code sets, because ParseCodeSet refills
            // it with the token that follows each set; that token drives the while loop below.
            TextBuffer codeSetToken = new TextBuffer();
            lexer.P(codeSetToken);
            // Counter for code sets that carry no explicit number; it starts at 1 and always moves
            // past the last explicit number seen.
            int loopNum = 1;

            while (codeSetToken.n() > 0)
            {
                CodeSet codeSet = ParseCodeSet(lexer, codeSetToken);
                // A D() of 0 means the set had no "(n)" prefix. If the first set reports 5,
                // loopNum becomes 6, and two unnumbered sets after it get 6 and 7.
                if (codeSet.D() == 0)
                {
                    codeSet.i(loopNum);
                    loopNum++;
                }
                else
                {
                    // An explicit number resets the counter, so later unnumbered sets carry on
                    // from it rather than from the earlier count.
                    loopNum = codeSet.D() + 1;
                }
                segment.b(codeSet);
            }
            return segment;
        }

        /// <summary>
        /// Parses one code set: "[" and an optional "(n)" number, then values up to "]", then any
        /// number of "+" usage clauses. The caller's buffer must already hold the "[" token, and on
        /// return it holds the first token after the set, which the caller uses to decide whether
        /// another set follows.
        /// </summary>
        public static CodeSet ParseCodeSet(Lexer lexer, TextBuffer token)
        {
            CodeSet codeSet = new CodeSet();

            // The caller has already read the opening token, so it is only checked here, not read.
            lexer.A(token.b(), "[");

            lexer.P(token);
            // An optional "(n)" gives the set its number: the token after "(" goes to i(), the
            // closing ")" is checked, and a new token is read so the value loop starts on the
            // first value.
            if (lexer.U(token.b(), "("))
            {
                lexer.P(token);
                codeSet.i(token.M());
                lexer.P(token);
                lexer.A(token.b(), ")");
                lexer.P(token);
            }


            // inBraces marks values written between "{" and "}" and is passed to V() with each
            // value. isExcluded switches every later value to O() once a "-" has been seen;
            // nothing in the loop clears it.
            bool inBraces = false;
            bool isExcluded = false;
            TextBuffer peeked = new TextBuffer();
            TextBuffer work = new TextBuffer();

            // An empty token ends the loop just like "]", so unterminated input stops instead of
            // looping.
            while (token.n() > 0)
            {
                if (lexer.U(token.b(), "]"))
                {
                    break;
                }

                // Braces only toggle the flag and add nothing themselves; nested braces are not
                // counted, so the first "}" clears the flag.
                if (lexer.U(token.b(), "{"))
                {
                    inBraces = true;
                }
                else
                {
                    if (lexer.U(token.b(), "}"))
                    {
                        inBraces = false;
                    }
                    else
                    {
                        // "*" sets x(true). The string from lexer.H() is then handed to ct() on a
                        // buffer holding "-[#", and a true result is reported as a parse failure.
                        if (lexer.U(token.b(), "*"))
                        {
                            codeSet.x(true);
                            work.L("-[#");
                            peeked.L(lexer.H());
                            if (work.ct(peeked.b()))
                            {
                                lexer.s("Failed to parse CodeSet.");
                            }
                        }
                        else
                        {
                            if (lexer.U(token.b(), "-"))
                            {
                                // A "-" before values starts the excluded part of the set. The
                                // token after it is checked with y() before it is read.
                                isExcluded = true;
                                peeked.L(lexer.H());
                                if (!lexer.y(peeked.b()))
                                {
                                    lexer.s("Failed to parse CodeSet.");
                                }
                                // A "-" must be followed by a valid token, checked with y(). The
                                // values after it are stored as excluded.
                                lexer.P(token);
                                continue;
                            }


                            // Commas are plain separators and add nothing; they fall through to
                            // the token read at the end of the pass.
                            if (!lexer.U(token.b(), ","))
                            {
                                // "#" takes the following token as an integer through M() and
                                // passes it to k(), and that number is not stored as a value.
                                if (lexer.U(token.b(), "#"))
                                {
                                    lexer.P(token);
                                    codeSet.k(token.M());
                                }
                                else
                                {
                                    // "|" is reported as unsupported, and nothing is added for it.
                                    if (lexer.U(token.b(), "|"))
                                    {
                                        lexer.s("Failed to parse CodeSet.'|' is not supported.");
                                    }
                                    else
                                    {
                                        peeked.L(lexer.H());
                                        // When the string from H() is "-" or ":", the value is the
                                        // start of a range: the separator and the end value are
                                        // read and the three pieces are joined into one token. For
                                        // example, A, "-" and Z become "A-Z", and 1, ":" and 9
                                        // become "1:9".
                                        if (lexer.U(peeked.b(), "-") || lexer.U(peeked.b(), ":"))
                                        {
                                            lexer.A();
                                            string rangeEnd = lexer.A();
                                            if (!lexer.y(rangeEnd))
                                            {
                                                lexer.s("Failed to parse CodeSet.");
                                            }
                                            // work is reused as scratch here, so its earlier "-[#"
                                            // content is replaced before the range is built.
                                            work.L(token.b());
                                            work.F(peeked.b());
                                            work.F(rangeEnd);
                                            token.L(work.b());
                                        }


                                        // The (possibly joined) value goes to O() once a "-" has
                                        // appeared and to V() otherwise, with the brace flag.
                                        if (isExcluded)
                                        {
                                            codeSet.O(token.b());
                                        }
                                        else
                                        {
                                            codeSet.V(token.b(), inBraces);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                // Every branch except the "-" one, which reads and continues on its own, reaches
                // this read, so each pass consumes exactly one token.
                lexer.P(token);
            }

            // This skips past the "]" that ended the value loop. Each "+" clause is then parsed
            // and added with Q(), and ParseCodeSetUsage leaves the next token in the buffer, so
            // the loop keeps checking until a token that is not "+".
            lexer.P(token);
            while (!(token.n() <= 0))
            {
                if (lexer.U(token.b(), "+"))
                {
                    codeSet.Q(ParseCodeSetUsage(lexer, token));
                    continue;
                }
                break;
            }

            return codeSet;
        }

        /// <summary>
        /// Parses one usage clause in one of two shapes. The first is + / / name / / number [-
        /// number] and sets m to 1, R, o and optionally afd. The second is + name / number / / /
        /// number [- number] and sets T, I, o and optionally afd. Both end with the next token in
        /// the buffer for the caller.
        /// </summary>
        public static CodeSetUsage ParseCodeSetUsage(Lexer lexer, TextBuffer token)
        {
            CodeSetUsage usage = new CodeSetUsage();
            lexer.A(token.b(), "+");
            lexer.P(token);
            // A "/" straight after "+" selects the first shape; m is set only on this path and
            // keeps its initial value otherwise.
            if (lexer.U(token.b(), "/"))
            {
                usage.m = 1;
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                if (!lexer.y(token.b()))
                {
                    lexer.s("Failed to parse CodeSetUsedPlace.");
                }
                // The name must pass y() first; it is then copied into the R buffer, and two "/"
                // tokens must follow it.
                usage.R.L(token.b());
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                // The number after the second pair of slashes goes to o through M().
                usage.o = token.M();
                lexer.P(token);
                // An optional "-" adds a second number to afd. Whether or not it is present, one
                // further token is read so the buffer holds whatever follows the clause.
                if (lexer.U(token.b(), "-"))
                {
                    lexer.P(token);
                    usage.afd = token.M();
                    lexer.P(token);
                }
            }
            else
            {
                // Second shape: the first token after "+" is the name and must pass y() before it
                // is copied into T.
                if (!lexer.y(token.b()))
                {
                    lexer.s("Failed to parse CodeSetUsedPlace.");
                }
                usage.T.L(token.b());
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                // The number between the first and second slash goes to I. Three "/" tokens must
                // then follow before the number for o.
                usage.I = token.M();
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                lexer.A(token.b(), "/");
                lexer.P(token);
                // As in the first shape, o is followed by an optional "-" and number for afd and
                // then a trailing read that hands the next token back to the caller.
                usage.o = token.M();
                lexer.P(token);
                if (lexer.U(token.b(), "-"))
                {
                    lexer.P(token);
                    usage.afd = token.M();
                    lexer.P(token);
                }
            }

            return usage;
        }

        /// <summary>
        /// Parses one bracketed entry of a composite: an optional leading "[", an optional
        /// one-character prefix, an ID, then options until "]". ordinal[0] is the counter shared by
        /// every entry of the composite. The method returns null when the input ends before an ID
        /// or before the closing "]".
        /// </summary>
        public static ArrayHelper ParseRepetition(Lexer lexer, int[] ordinal)
        {
            ArrayHelper item = new ArrayHelper();
            string token = lexer.A();

            // The "[" is optional here because ParseNestedGroup has already read it from its own
            // buffer.
            if (lexer.U(token, "["))
            {
                token = lexer.A();
            }
            // No ID left means the input ended, and null is returned with no counter change.
            if (EdiUtility.IsNullOrEmpty(token))
            {
                return null;
            }
                
            // When the one-argument U() accepts the token, its first character is kept through e()
            // and the following token is checked as the "ID".
            if (lexer.U(token))
            {
                item.e(token[0]);
                token = lexer.A();
                lexer.V(token, "ID");
            }

            item.i(token);
            token = lexer.A();
            bool hasFirst = false;
            bool hasOrdinal = false;

            // Options are read until "]" or an empty token. Each branch takes its value token
            // itself, and the read at the bottom of the loop moves on to the next option.
            while (!lexer.U(token, "]") && !EdiUtility.IsNullOrEmpty(token))
            {
                // "@n" fixes the ordinal. It overwrites the shared counter, so later entries
                // without "@" count on from n.
                if (lexer.U(token, "@"))
                {
                    token = lexer.A();
                    lexer.V(token, "Ordinal");
                    ordinal[0] = EdiUtility.ParseInt(token);
                    item.M(ordinal[0]);
                    hasOrdinal = true;
                }
                else 
                {
                    if (lexer.U(token, ";"))
                    {
                        token = lexer.A();
                        if (lexer.U(token))
                        {
                            // When the value token after ";" or ":" is itself accepted by U(), no
                            // number is stored, and continue skips the bottom read so that token
                            // is examined again as the next option.
                            continue;
                        }
                        item.U(EdiUtility.ParseInt(token));
                    }
                    else 
                    {
                        if (lexer.U(token, ":"))
                        {
                            token = lexer.A();
                            if (lexer.U(token))
                            {
                                continue;
                            }
                            item.y(EdiUtility.ParseInt(token));
                        }
                        else
                        {
                            // After ",", the first value supplies only its first character to F(),
                            // and any later "," value is parsed as an integer for G(). If the
                            // token after "," is accepted by U(), the first slot counts as filled
                            // but empty, and continue examines that token again.
                            if (lexer.U(token, ","))
                            {
                                token = lexer.A();
                                if (lexer.U(token))
                                {
                                    hasFirst = true;
                                    continue;
                                }
                                if (!hasFirst)
                                {
                                    item.F(token[0]);
                                    hasFirst = true;
                                }
                                else
                                {
                                    item.G(EdiUtility.ParseInt(token));
                                }
                            }                                    

                        }
                    }
                }

                   
                // Moves to the next option; skipped only by the continue paths above, which have
                // already fetched a token.
                token = lexer.A();
            }



            // An entry without "@" takes the next number: with ordinal[0] at 5, it gets 6 and
            // leaves the counter at 6 for the entry after it.
            if (lexer.U(token, "]"))
            {
                if (!hasOrdinal)
                {
                    int temp = ordinal[0];
                    ordinal[0] = temp + 1;
                    item.M(ordinal[0]);
                }
                return item;
            }
            // An empty token ended the loop instead of "]", so the entry is dropped without
            // changing the counter.
            return null;
        }

        /// <summary>
        /// Fills items with the entries of a composite, reading tokens into the shared buffer. "["
        /// adds one entry, and "{" count ... "}" adds a nested group's entries count times. Any
        /// other token ends the loop and is left in the buffer for the caller.
        /// </summary>
        public static void ParseNestedGroup(Lexer lexer, SegmentArrayList items, TextBuffer token, int[] ordinal)
        {
            while (true)
            {
                lexer.P(token);
                if (lexer.U(token.b(), "["))
                {
                    // A null from ParseRepetition, on input that ends early, is still added to
                    // items.
                    items.Add(ParseRepetition(lexer, ordinal));
                }
                else if (lexer.U(token.b(), "{"))
                {
                    // For "{3 [A] [B]}" the inner call collects A and B, and the loops add A, B,
                    // A, B, A, B to items. Each entry is parsed once, so repeated copies share one
                    // ordinal, and a count of 0 or less adds nothing.
                    SegmentArrayList group = new SegmentArrayList();
                    lexer.P(token);
                    int num = EdiUtility.ParseInt(token.b());
                    // The recursive call stops on the closing "}", which stays in the buffer; this
                    // loop's next read moves past it.
                    ParseNestedGroup(lexer, group, token, ordinal);
                    int i = 0;

                    while (i < num)
                    {
                        int num2 = 0;

                        while (num2 < group.CountItems())
                        {
                            items.Add(group.Get(num2));
                            num2++;
                        }
                        i++;
                    }
                }
                else
                {
                    break;
                }
            }
            return;
        }

        /// <summary>
        /// Reads a composite: number, "=", its entries, then an optional "+" block of components
        /// and an optional "," list of strings. The buffer given to ParseNestedGroup holds the
        /// token that ended the entries, and the two optional blocks are chosen by that token.
        /// </summary>
        public static CompositeDefinition ParseComposite(Lexer lexer)
        {
            string number = lexer.A();
            lexer.V(number, "Composite Number");
            CompositeDefinition composite = new CompositeDefinition(number);
            lexer.A(lexer.A(), "=");
            // Entries are added straight into the list returned by C(), so the composite owns them
            // from the start.
            SegmentArrayList items = composite.C() as SegmentArrayList;
            TextBuffer token = new TextBuffer();

            // The ordinal counter starts at 0, so the first entry without "@" gets 1.
            int[] value = { 0 };
            ParseNestedGroup(lexer, items, token, value);
            // Components are added until ParseComponent returns null; one token is then read so
            // the "," check below sees what follows the block.
            if (lexer.U(token.b(), "+"))
            {
                do
                {
                    ComponentDefinition component = ParseComponent(lexer);
                    if ((component == null))
                    {
                        break;
                    }
                    composite.M(component);
                }
                while (true);
                lexer.P(token);
            }

            // Strings are read up to each ",". The loop ends only when a string is empty and Q()
            // is also true, so an empty string followed by more input is still added.
            if (lexer.U(token.b(), ","))
            {
                do
                {
                    String s = lexer.V(',');
                    if (EdiUtility.IsNullOrEmpty(s) && lexer.Q())
                    {
                        break;
                    }
                    composite.W(s);
                }
                while (true);
            }
            return composite;
        }

        /// <summary>
        /// Reads one component whose kind is the character from lexer.j(). 'D' takes a name token
        /// and a value up to ')'. Any other character that W() rejects is named by itself and takes
        /// the value from t(1). A character that W() accepts gives null, which ends the caller's
        /// component loop.
        /// </summary>
        public static ComponentDefinition ParseComponent(Lexer lexer)
        {
            ComponentDefinition component = new ComponentDefinition();
            TextBuffer token = new TextBuffer();

            char kind = lexer.j();
            if (kind == 'D')
            {
                lexer.P(token);
                string value = lexer.V(')');
                component.G(token.b(), value);
            }
            else if (!lexer.W(kind))
            {
                string value2 = lexer.t(1);
                // Concatenating with "" turns the kind character into a one-character name string.
                component.G("" + kind, value2);
            }
            else
            {
                component = null;
            }
            return component;
        }


        /// <summary>
        /// Has the same layout and steps as ParseComposite but builds a CompositeList, adding
        /// components with b() and strings with j().
        /// </summary>
        public static CompositeList ParseCompositeList(Lexer lexer)
        {
            string number = lexer.A();
            lexer.V(number, "Composite Number");
            CompositeList list = new CompositeList(number);
            lexer.A(lexer.A(), "=");
            SegmentArrayList items = list.C() as SegmentArrayList;
            TextBuffer token = new TextBuffer();

            int[] value = { 0 };
            ParseNestedGroup(lexer, items, token, value);
            if (lexer.U(token.b(), "+"))
            {
                do
                {
                    ComponentDefinition component = ParseComponent(lexer);
                    if ((component == null))
                    {
                        break;
                    }
                    list.b(component);
                }
                while (true);
                lexer.P(token);
            }
            if (lexer.U(token.b(), ","))
            {
                do
                {
                    string s = lexer.V(',');
                    if (EdiUtility.IsNullOrEmpty(s) && lexer.Q())
                    {
                        break;
                    }
                    list.j(s);
                }
                while (true);
            }
            return list;
        }

        /// <summary>
        /// Parses one bracketed field: optional "[", optional one-character prefix, name, then "*"
        /// mask, "@" ordinal and "," values until "]". Like ParseRepetition, it shares ordinal[0]
        /// with sibling fields and returns null when the input ends before the name or before "]".
        /// </summary>
        public static BuilderRemover ParseField(Lexer lexer, int[] ordinal)
        {
            BuilderRemover field = new BuilderRemover(); 
            string token = lexer.A();
            if (lexer.U(token, "["))
            {
                token = lexer.A();
            }
            if (EdiUtility.IsNullOrEmpty(token))
            {
                return null;
            }
            if (lexer.U(token))
            {
                field.M(token[0]);
                token = lexer.A();
                lexer.V(token, "ID");
            }
            field.SetName(token);
            token = lexer.A();
            bool hasFirst = false;
            bool hasOrdinal = false;
            // Tokens other than "*", "@" and "," are skipped by this loop without effect.
            while (!lexer.U(token, "]") && !EdiUtility.IsNullOrEmpty(token))
            {
                if (lexer.U(token, "*"))
                {
                    token = lexer.A();
                    // The token after "*" is checked as the "Mask" and its integer goes to
                    // SetIndex().
                    lexer.V(token, "Mask");
                    field.SetIndex(EdiUtility.ParseInt(token));
                }
                else if (lexer.U(token, "@"))
                {
                    token = lexer.A();
                    lexer.V(token, "Ordinal");
                    // An explicit "@n" resets the shared counter so that later fields without "@"
                    // follow from n.
                    ordinal[0] = EdiUtility.ParseInt(token);
                    field.b(ordinal[0]);
                    hasOrdinal = true;
                }
                else if (lexer.U(token, ","))
                {
                    token = lexer.A();
                    // ", ," marks the first slot as filled but empty; continue then treats the
                    // second "," as the separator of the next slot. So "[X , , 9 ]" passes 9 to
                    // U() and never calls V().
                    if (lexer.U(token, ","))
                    {
                        hasFirst = true;
                        continue;
                    }
                    else if (!hasFirst)
                    {
                        field.V(token[0]);
                        hasFirst = true;
                    }
                    else if (lexer.U(token, ">"))
                    {
                        lexer.A();
                        field.U(200000);
                    }
                    else
                    {
                        field.U(EdiUtility.ParseInt(token));
                    }
                }
                token = lexer.A();
            }
            // Numbering works as in ParseRepetition: without "@", a counter at 3 gives this field
            // 4.
            if (lexer.U(token, "]"))
            {
                if (!hasOrdinal)
                {
                    int current = ordinal[0];
                    ordinal[0] = current + 1;
                    field.b(ordinal[0]);
                }
                return field;
            }
            return null;
        }


        /// <summary>
        /// Fills items with the fields and groups of an element set, reading tokens into the shared
        /// buffer. position, step and ordinal are one-element arrays shared with every nested call,
        /// so numbering continues across group boundaries. The loop ends on "}" or when Q() is
        /// true.
        /// </summary>
        public static void ParseGroupItems(Lexer lexer, SegmentArrayList items, TextBuffer token, int[] position, int[] step, int[] ordinal)
        {
            while (true)
            {
                lexer.P(token);
                // "^" tokens are ignored.
                if (lexer.U(token.b(), "^"))
                {
                    continue;
                }
                // "+n" and "-n" change the step applied to every following field, including fields
                // inside later groups, because step is shared.
                if (lexer.U(token.b(), "+"))
                {
                    lexer.P(token);
                    step[0] = EdiUtility.ParseInt(token.b());
                }
                else if (lexer.U(token.b(), "-"))
                {
                    lexer.P(token);
                    step[0] = -1 * EdiUtility.ParseInt(token.b());
                }
                else if (lexer.U(token.b(), "{"))
                {
                    // "{" opens a group. If the string from H() fails the one-argument U() check,
                    // it is read as the group name. A ":" then sets the ticks from the next value,
                    // where ">" gives int.MaxValue.
                    TimedSession group = new TimedSession();
                    token.L(lexer.H());
                    if (!lexer.U(token.b()))
                    {
                        group.SetName(lexer.A());
                        token.L(lexer.H());
                    }
                    if (lexer.U(token.b(), ":"))
                    {
                        // The first read takes the ":" itself and the second takes the value after
                        // it; ">" needs one more read to move past it.
                        lexer.P(token);
                        lexer.P(token);
                        if (lexer.U(token.b(), ">"))
                        {
                            lexer.P(token);
                            group.SetTicks(2147483647);
                        }
                        else
                        {
                            group.SetTicks(EdiUtility.ParseInt(token.b()));
                        }
                        token.L(lexer.H());
                    }
                    // The group's own elements are filled by recursion until its "}". Validate()
                    // runs only after the group is complete and before it is added to the parent.
                    ParseGroupItems(lexer, group.GetElements(), token, position, step, ordinal);
                    group.Validate();
                    items.Add(group);
                }
                else 
                {
                    // "}" closes the current group, or the whole set at the top level.
                    if (lexer.U(token.b(), "}") || lexer.Q())
                    {
                        break;
                    }
                    BuilderRemover field = ParseField(lexer, ordinal);
                    // The position moves on even when ParseField returns null. With the defaults,
                    // 0 and step 10, fields get 10, 20 and 30; after "+5" the next ones get 35 and
                    // 40.
                    position[0] += step[0];
                    if ((field) != null)
                    {
                        field.SetPosition(position[0]);
                        items.Add(field);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Reads an element set as name "=" items. Its three counters start fresh for each set:
        /// position 0, step 10, ordinal 0.
        /// </summary>
        public static ElementSet ParseElementSet(Lexer lexer)
        {
            string name = lexer.A();
            lexer.V(name, "Set Name");
            ElementSet set = new ElementSet(name);
            lexer.A(lexer.A(), "=");
            // The counters are wrapped in one-element arrays because ParseGroupItems and
            // ParseField change them in place through nested calls.
            int[] position, step;
            int[] num5 = { 0 };
            position = num5;

            int[] num6 = { 10 };
            step = num6;

            int[] num7 = { 0 };
            int[] ordinal;
            ordinal = num7;

            SegmentArrayList items = set.P() as SegmentArrayList;
            TextBuffer token = new TextBuffer();
            ParseGroupItems(lexer, items, token, position, step, ordinal);
            return set;
        }

        /// <summary>
        /// Builds a lexer over the whole text and collects segment formats until ParseFormat
        /// returns null. A text that yields an empty first token gives an empty list.
        /// </summary>
        public static SegmentArrayList ParseMessage(string text)
        {
            SegmentArrayList formats = new SegmentArrayList();
            Lexer lexer = new Lexer(text);
            while (true)
            {
                SegmentFormat format = ParseFormat(lexer);
                if (!((format == null)))
                {
                    formats.Add(format);
                }
                else
                {
                    break;
                }
            }
            return formats;
        }

        /// <summary>
        /// Reads one format: a type character, an optional sub-type, then either "[a:b:c]" or "*"
        /// count. Any value that is not given stays -2.
        /// </summary>
        private static SegmentFormat ParseFormat(Lexer lexer)
        {
            string token = lexer.A();
            if (EdiUtility.IsNullOrEmpty(token))
            {
                return null;
            }
            // -2 marks a value as absent. Callers can tell it apart from 0 or any count that was
            // actually written.
            int count = -2;
            char subType = '\0';
            char type = '\0';
            int first = -2;
            int second = -2;
            int third = -2;
            // Only the first character of the token is the type; the rest of it is not used.
            type = token[0];

            token = lexer.H();
            // The string from H() becomes the sub-type only when it is non-empty and its first
            // character passes IsExtendedCharacter; in that case it is read, and H() is called
            // again for the next check.
            if (!(EdiUtility.IsNullOrEmpty(token) || (Strings.Len(token) <= 0) || !EdiUtility.IsExtendedCharacter(token[0])))
            {
                subType = token[0];
                lexer.A();
                token = lexer.H();
            }

            // The text up to "]" is split on ':' into at most three parts. Parts whose s() is not
            // positive leave their -2 default, so an empty middle part keeps second at -2.
            if (lexer.U(token, "["))
            {
                lexer.A();
                token = lexer.V(']');
                StringList list = new StringList();
                EdiUtility.SplitInto(token, ':', list);
                if ((list.P() > 0) && (list.s(0) > 0))
                {
                    first = list.Q(0);
                }
                if ((list.P() > 1) && (list.s(1) > 0))
                {
                    second = list.Q(1);
                }
                if ((list.P() > 2) && (list.s(2) > 0))
                {
                    third = list.Q(2);
                }
            }
            else
            {
                // "*" reads one more token and converts the token after it into the count; without
                // "*" the count stays -2.
                if (lexer.U(token, "*"))
                {
                    lexer.A();
                    count = EdiUtility.ParseInt(lexer.A());
                }
            }
            return new SegmentFormat(type, subType, first, second, third, count);
        }

        /// <summary>
        /// Reads a text spec laid out as WHERE ',' WHAT ',' text. WHAT must be an integer. In the
        /// text, the escapes \r and \n are turned into real carriage return and line feed. WHERE is
        /// split on "~", and its parts are assigned according to kind; a kind other than 0 to 3
        /// sets only A, SE and SS.
        /// </summary>
        public static FieldDefinition ParseElementSpec(Lexer lexer, int kind)
        {
            TextBuffer what = new TextBuffer();
            TextBuffer where = new TextBuffer();

            where.L(lexer.V(','));
            lexer.V(where.b(), "WHERE the text is");
            what.L(lexer.V(','));
            EdiUtility.TrimWhitespace(what);
            lexer.V(what.b(), "WHAT the text is");
            // IsInteger runs on the trimmed WHAT. On failure the message is built by appending to
            // that same buffer and passed to lexer.s.
            if (!IsInteger(what.b()))
            {
                what.F(" can not be parsed as integer");
                lexer.s(what.b());
            }
            TextBuffer text = new TextBuffer();
            // Everything left, up to '\0', is the text itself. The two L calls that follow pair
            // the escape sequences with the real line-break characters.
            text.L(lexer.V('\0'));
            text.L("\\r", "\r");
            text.L("\\n", "\n");
            FieldDefinition field = new FieldDefinition();
            field.A(kind);
            field.SE(text.b());
            field.SS(what.M());
            StringList parts = new StringList();
            SplitTokens(where.b(), "~", parts);
            int p = parts.P();
            // The leading WHERE parts differ by kind. Kind 0 sets y(), Q() and L() from parts 0 to
            // 2, and the shared tail starts at part 3.
            int q = kind;
            if (q == 0)
            {
                if (p > 0)
                {
                    field.y(parts.A(0));
                }
                if (p > 1)
                {
                    field.Q(parts.Q(1));
                }
                if (p > 2)
                {
                    field.L(parts.Q(2));
                }
                if (p > 3)
                {
                    // The tail has two layouts. If its first part is an integer it goes to M(),
                    // followed by O(), G() and j(); otherwise M() is skipped and O(), G() and j()
                    // move one part earlier.
                    if (IsInteger(parts.A(3)))
                    {
                        field.M(parts.Q(3));
                        if (p > 4)
                        {
                            field.O(parts.A(4));
                        }
                        if (p > 5)
                        {
                            field.G(parts.Q(5));
                        }
                        if (p > 6)
                        {
                            field.j(parts.Q(6));
                        }
                    }
                    else
                    {
                        field.O(parts.A(3));
                        if (p > 4)
                        {
                            field.G(parts.Q(4));
                        }
                        if (p > 5)
                        {
                            field.j(parts.Q(5));
                        }
                    }
                }
            }
            else if (q == 1)
            {
                // Kind 1 sets t() and L() from parts 0 and 1, and the tail starts at part 2.
                if (p > 0)
                {
                    field.t(parts.A(0));
                }
                if (p > 1)
                {
                    field.L(parts.Q(1));
                }
                if (p > 2)
                {
                    if (IsInteger(parts.A(2)))
                    {
                        field.M(parts.Q(2));
                        if (p > 3)
                        {
                            field.O(parts.A(3));
                        }
                        if (p > 4)
                        {
                            field.G(parts.Q(4));
                        }
                        if (p > 5)
                        {
                            field.j(parts.Q(5));
                        }
                    }
                    else
                    {
                        field.O(parts.A(2));
                        if (p > 3)
                        {
                            field.G(parts.Q(3));
                        }
                        if (p > 4)
                        {
                            field.j(parts.Q(4));
                        }
                    }
                }
            }
            else if (q == 2)
            {
                // Kind 2 sets only Z() before the tail. "Tag~4~abc~1~2" gives Z("Tag"), M(4),
                // O("abc"), G(1) and j(2), while "Tag~abc~1" gives Z("Tag"), O("abc") and G(1).
                if (p > 0)
                {
                    field.Z(parts.A(0));
                }
                if (p > 1)
                {
                    if (IsInteger(parts.A(1)))
                    {
                        field.M(parts.Q(1));
                        if (p > 2)
                        {
                            field.O(parts.A(2));
                        }
                        if (p > 3)
                        {
                            field.G(parts.Q(3));
                        }
                        if (p > 4)
                        {
                            field.j(parts.Q(4));
                        }
                    }
                    else
                    {
                        field.O(parts.A(1));
                        if (p > 2)
                        {
                            field.G(parts.Q(2));
                        }
                        if (p > 3)
                        {
                            field.j(parts.Q(3));
                        }
                    }
                }
            }
            else
            {
                // Kind 3 follows kind 2 but sets SA() from part 0. Any other kind matches no
                // branch and leaves all WHERE setters unset.
                if (q == 3)
                {
                    if (p > 0)
                    {
                        field.SA(parts.A(0));
                    }
                    if (p > 1)
                    {
                        if (IsInteger(parts.A(1)))
                        {
                            field.M(parts.Q(1));
                            if (p > 2)
                            {
                                field.O(parts.A(2));
                            }
                            if (p > 3)
                            {
                                field.G(parts.Q(3));
                            }
                            if (p > 4)
                            {
                                field.j(parts.Q(4));
                            }
                        }
                        else
                        {
                            field.O(parts.A(1));
                            if (p > 2)
                            {
                                field.G(parts.Q(2));
                            }
                            if (p > 3)
                            {
                                field.j(parts.Q(3));
                            }
                        }
                    }
                }
            }


            // Parts beyond the last one a kind reads are ignored.
            return field;
        }

        /// <summary>
        /// Appends every piece the StringTokenizer yields for the separator to list with H(),
        /// keeping the tokenizer's order.
        /// </summary>
        private static void SplitTokens(string text, string separator, StringList list)
        {
            StringTokenizer tokenizer = new StringTokenizer(text, separator, false);
            while (tokenizer.TryAdvance())
            {
                list.H(tokenizer.NextString());
            }
            return;
        }


        /// <summary>
        /// Uses the Visual Basic conversion as a test, so any text that Conversions.ToInteger
        /// accepts counts as an integer; this includes forms that int.Parse would reject, such as
        /// decimal text, which it rounds.
        /// </summary>
        private static bool IsInteger(string text)
        {
            try
            {

                // The value itself is not used. Text that cannot be converted, or that overflows
                // Int32, throws; the exception is caught and the method returns false.
                int value = Conversions.ToInteger(text);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
