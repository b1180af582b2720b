/*
 * Holds one EDI segment: a content string and a raw value kept in two HeaderEntry objects, an
 * optional loop definition, a level number and an ordered list of ElementCursor children. Elements
 * are addressed by zero-based index. GetOrCreateElement creates them on demand, adds fillers for
 * the positions before a new one, and applies the definition to each new element.
 * WriteWithDelimiters serializes the content and every element repetition using a SyntaxCharacters
 * instance. The validation methods compare elements with a definition and report problems through
 * an IFormatWriter, and the static helpers check composite components, lengths and enumerations.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace AS2Connector34y
{
    internal sealed class EdiSegment : EdiEncodedPart
    {
        /// <summary>
        /// Optional definition. While it is null, new elements skip ApplyDefinition, GetSegmentName
        /// returns an empty string, and ValidateElements and WriteElements return at once.
        /// </summary>
        private CertRef definition = null;
        internal static int[] Lookup;
        /// <summary>
        /// Left backs GetContent and SetContent, Right backs GetRawValue and SetRawValue, and Step
        /// holds the level.
        /// </summary>
        private MelmeTro.As2connectorOps.LocalSettings.SettingsState state = new MelmeTro.As2connectorOps.LocalSettings.SettingsState();
        /// <summary>
        /// A new segment starts with an empty child list, two fresh entries, a null definition and
        /// level 0.
        /// </summary>
        public EdiSegment()
        {
            HeaderEntry left = new HeaderEntry();
            state.Left = left;
            base.children = new SegmentArrayList();
            HeaderEntry right = new HeaderEntry();
            state.Right = right;
            this.definition = null;
            int num = 0;
            state.Step = num;
        }
        /// <summary>
        /// Unlike SetLoopElements, this also resets the rest of the segment. The level goes back to
        /// 0 and the left entry is given definition.TJ(), or has A() called when there is no
        /// definition. The children go through XmlNode.ClearList, and A() is called on the right
        /// entry.
        /// </summary>
        public void SetLoop(CertRef loopDefinition)
        {
            this.definition = loopDefinition;
            int num = 0;
            state.Step = num;
            if (this.definition != null)
            {
                state.Left.L(this.definition.TJ());
            }
            else
            {
                state.Left.A();
            }
            XmlNode.ClearList<ArrayList>(base.children, 634, 558);
            state.Right.A();
        }
        public SegmentArrayList GetRecordStore()
        {
            return (SegmentArrayList)base.children;
        }
        public int GetLevel()
        {
            return state.Step;
        }
        public void SetLevel(int num)
        {
            this.state.Step = num;
        }
        public CertRef GetCharsetName()
        {
            return this.definition as CertRef;
        }
        /// <summary>
        /// Keeps the existing elements and only re-points their sources. The walk continues while
        /// the index is below both e() and the element count. Example: with 5 elements and e() of
        /// 3, elements 0 to 2 get new sources and elements 3 and 4 keep theirs.
        /// </summary>
        public void SetLoopElements(CertRef loopDefinition)
        {
            this.definition = loopDefinition;
            if (this.definition == null)
            {
                return;
            }
            if (GetElementCount() > 0)
            {
                int index = 0;
                while (true)
                {
                    if (index < this.definition.e())
                    {
                        ElementCursor element = GetElementAt(index);
                        element.SetSource(this.definition.n(index));
                        index++;
                        if (index < GetElementCount())
                        {
                            continue;
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// The result is non-empty only when the definition's s() is an EdiNode whose P() equals 2;
        /// every other case yields "".
        /// </summary>
        public string GetSegmentName()
        {
            if (this.definition == null)
            {
                return "";
            }
            EdiNode node = this.definition.s() as EdiNode;
            if (node == null)
            {
                return "";
            }
            if (node.P() == 2)
            {
                return node.V();
            }
            return "";
        }
        /// <summary>
        /// ToString and the missing-element and composite errors use this value to name the
        /// segment.
        /// </summary>
        public string GetIdentity()
        {
            if (this.definition != null)
            {
                return this.definition.V();
            }
            return this.GetContent();
        }
        public string GetContent()
        {
            return state.Left.b();
        }
        public void SetContent(string txString)
        {
            state.Left.L(txString);
        }
        public string GetRawValue()
        {
            return (state.Right.b());
        }
        public void SetRawValue(string txString)
        {
            state.Right.L(txString);
        }
        /// <summary>
        /// Searches in order using EdiUtility.IsSameText and returns the first match, or null when
        /// nothing matches.
        /// </summary>
        public ElementCursor FindElement(string value)
        {
            for (int num = 0; num < base.children.CountItems(); num++)
            {
                ElementCursor element = (ElementCursor)base.children.Get(num);
                if (EdiUtility.IsSameText(value, element.GetText()) == true)
                {
                    return element;
                }
            }
            return null;
        }
        public ElementCursor GetElementAt(int index)
        {
            return (ElementCursor)base.children.Get(index);
        }
        public int GetElementCount()
        {
            return base.children.CountItems();
        }
        public ElementCursor GetLastElement()
        {
            if (base.children.CountItems() > 0)
            {
                return (ElementCursor)base.children.Get(base.children.CountItems() - 1);
            }
            return null;
        }
        /// <summary>
        /// An out-of-range index answers false instead of throwing, unlike CopyValueTo.
        /// </summary>
        public bool HasValueAt(int index)
        {
            if (index < 0 || index >= GetElementCount())
            {
                return false;
            }
            return (EdiUtility.IsNullOrEmpty((GetElementAt(index).GetCharsAsString())) == false);
        }
        /// <summary>
        /// Only existing elements are read; this method never creates one.
        /// </summary>
        public void CopyValueTo(int index, HeaderEntry tsValue)
        {
            if (index < 0 || index >= GetElementCount())
            {
                throw EdiUtility.CreateMissingElement(GetIdentity(), index);
            }
            ElementCursor element = GetElementAt(index);
            tsValue.F(element.GetCharsAsString());
        }
        /// <summary>
        /// The integer is formatted through a HeaderEntry and then stored with SetValue, so the
        /// same creation and composite checks apply.
        /// </summary>
        public void SetNumericValue(int index, int value)
        {
            HeaderEntry buffer = new HeaderEntry();
            buffer.n(value);
            SetValue(index, buffer.b());
        }
        /// <summary>
        /// Creates the element and any fillers before it if needed. An element reporting
        /// repetitions is rejected with a composite-element error, so values for such elements go
        /// through SetComponentValue.
        /// </summary>
        public void SetValue(int index, string value)
        {
            ElementCursor element = this.GetOrCreateElement(index);
            if (element == null)
            {
                throw EdiUtility.CreateMissingElement(GetIdentity(), index);
            }
            if (element.HasRepetitions() == true)
            {
                throw EdiUtility.CreateCompositeElementError(GetIdentity(), index);
            }
            element.SetValue(value);
        }
        /// <summary>
        /// This is the reverse of SetValue's check. An element that has a source but reports no
        /// repetitions is rejected as simple. An element with no source accepts a component at any
        /// idx.
        /// </summary>
        public void SetComponentValue(int index, int idx, string value)
        {
            ElementCursor element = this.GetOrCreateElement(index);
            if (element == null)
            {
                throw EdiUtility.CreateMissingElement(GetIdentity(), index);
            }
            if (element.GetSource() != null && element.HasRepetitions() == false)
            {
                throw EdiUtility.CreateSimpleElementError(GetIdentity(), index);
            }
            element.SetRepetition(idx, value);
        }
        public SchemaNode3 GetComponent(int index)
        {
            if (this.definition == null)
            {
                return null;
            }
            return this.definition.n(index);
        }
        /// <summary>
        /// An element without text gets a name built by EdiUtility.AppendIntegerField from the
        /// segment content and its 1-based position, which is the current count plus one.
        /// </summary>
        public void AddElement(ElementCursor child)
        {
            if (EdiUtility.IsNullOrEmpty((child.GetText())) == true)
            {
                HeaderEntry name = new HeaderEntry();
                EdiUtility.AppendIntegerField(this.GetContent(), GetElementCount() + 1, name);
                child.SetText(name.b());
            }
            nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(base.children, child, 645, 758);
        }
        /// <summary>
        /// With no elements this does nothing; otherwise child is passed to the last element's
        /// Append.
        /// </summary>
        public void ValidateLastElement(EdiSegmentState child)
        {
            if (base.children.CountItems() <= 0)
            {
                return;
            }
            (base.children.Get(base.children.CountItems() - 1) as ElementCursor).Append(child);
        }
        /// <summary>
        /// With no elements this does nothing; otherwise the last element gets AddRepetition.
        /// </summary>
        public void ResetLastElement()
        {
            if (base.children.CountItems() <= 0)
            {
                return;
            }
            ((ElementCursor)base.children.Get(base.children.CountItems() - 1)).AddRepetition();
        }
        /// <summary>
        /// Writes the last element with the given separators into a scratch HeaderEntry, then
        /// stores that text back as the element's value.
        /// </summary>
        public void ApplyDelimiterToLast(SyntaxCharacters SegmentTerminators)
        {
            if (base.children.CountItems() <= 0)
            {
                return;
            }
            ElementCursor last = (ElementCursor)base.children.Get(base.children.CountItems() - 1);
            HeaderEntry buffer = new HeaderEntry();
            last.Write(SegmentTerminators, buffer);
            last.SetValue(buffer.b());
        }
        /// <summary>
        /// Elements stay in the list; each one only has its repeat index set to 0.
        /// </summary>
        public void ClearAllElements()
        {
            int num = 0;
            while (true)
            {
                if (num >= this.GetElementCount())
                {
                    return;
                }
                this.GetElementAt(num).SetRepeatIndex(0);
                num++;
            }
        }
        /// <summary>
        /// Like SetValue, this creates fillers up to index; it throws only if creation yields null.
        /// </summary>
        public void EnsureElementExists(int index)
        {
            if (this.GetOrCreateElement(index) == null)
            {
                throw EdiUtility.CreateMissingElement(GetIdentity(), index);
            }
        }
        /// <summary>
        /// The first element whose text matches decides the result: true only if its value is not
        /// empty. Later matches are never checked, and having no match gives false.
        /// </summary>
        public override bool IsSupported(string value)
        {
            for (int num = 0; num < base.children.CountItems(); num++)
            {
                ElementCursor element = (ElementCursor)base.children.Get(num);
                if (EdiUtility.IsSameText(value, element.GetText()) == true)
                {
                    return element.IsValueEmpty() == false;
                }
            }
            return false;
        }
        public override string ToString()
        {
            return this.GetIdentity();
        }
        /// <summary>
        /// The content is emitted first. Each element is preceded by a separator: the active
        /// separator before the first element when that separator is non-zero, and the data
        /// separator everywhere else. Repetitions are joined by the component separator, and the
        /// release character closes the segment. Example: with content ABC, active separator 0, and
        /// two elements having 1 and 2 repetitions, the output is ABC, data separator, e0, data
        /// separator, e1 rep 0, component separator, e1 rep 1, then the release character.
        /// </summary>
        public void WriteWithDelimiters(SyntaxCharacters SegmentTerminators, HeaderEntry strResult)
        {
            strResult.F(GetContent());
            for (int num3 = 0; num3 < GetElementCount(); num3++)
            {
                if (num3 != 0 || SegmentTerminators.GetActiveSeparator() == 0)
                {
                    strResult.V(SegmentTerminators.GetDataSeparator());
                }
                else
                {
                    strResult.V(SegmentTerminators.GetActiveSeparator());
                }
                ElementCursor element = GetElementAt(num3);
                // A null slot still gets its separator, which keeps the following elements at
                // their positions.
                if (element == null)
                {
                    continue;
                }
                for (int num2 = 0; num2 < element.GetRepeatCount(); num2++)
                {
                    // After this loop, each element's repeat index is left at its last repetition.
                    element.SetRepeatIndex(num2);
                    element.Write(SegmentTerminators, strResult);
                    if (num2 < element.GetRepeatCount() - 1)
                    {
                        strResult.V(SegmentTerminators.GetComponentSeparator());
                    }
                }
            }
            strResult.V(SegmentTerminators.GetReleaseCharacter());
        }
        /// <summary>
        /// Each element validates itself with its 1-based position. After that, only the first
        /// definition entry past the last present element is checked for being required. Example:
        /// with 2 elements and 4 entries, only entry n(2) can be reported, with position 3 and code
        /// 10, and n(3) is never looked at.
        /// </summary>
        public void ValidateElements(IFormatWriter ValidationErrors)
        {
            if (this.definition == null || ValidationErrors == null)
            {
                return;
            }
            int index = 0;
            while (true)
            {
                if (index >= GetElementCount())
                {
                    break;
                }
                ElementCursor element = GetElementAt(index);
                element.ValidateFields(this, index + 1, ValidationErrors);
                index++;
                if (index < GetElementCount())
                {
                    continue;
                }
            }
            if (this.definition.e() > GetElementCount())
            {
                SchemaNode3 elementDef = (SchemaNode3)this.definition.n(GetElementCount());
                if (elementDef.IsOptional() == false)
                {
                    HeaderEntry message = new HeaderEntry();
                    message.L("Data Element ");
                    message.F(elementDef.GetName());
                    message.F(" is required, but it's missing.");
                    ValidationErrors.WriteFormatted(10, message.b(), this.GetLevel(), GetContent(), "000", "8", "1", GetElementCount() + 1);
                }
            }
        }
        /// <summary>
        /// Does the same walk as ValidateElements, but against the supplied valDef instead of the
        /// stored definition. Each element checks its repetitions against valDef.n(index).
        /// </summary>
        public void ValidateAgainst(CertRef valDef, IFormatWriter ValidationErrors)
        {
            if (valDef == null || ValidationErrors == null)
            {
                return;
            }
            int index = 0;
            while (true)
            {
                if (index >= GetElementCount())
                {
                    break;
                }
                ElementCursor element = GetElementAt(index);
                element.ValidateRepetitions(valDef.n(index), index + 1, this, ValidationErrors);
                index++;
                if (index < GetElementCount())
                {
                    continue;
                }
            }
            if (valDef.e() > GetElementCount())
            {
                SchemaNode3 elementDef = (SchemaNode3)valDef.n(GetElementCount());
                if (elementDef.IsOptional() == false)
                {
                    HeaderEntry message = new HeaderEntry();
                    message.L("Data Element ");
                    message.F(elementDef.GetName());
                    message.F(" is required, but it's missing.");
                    ValidationErrors.WriteFormatted(10, message.b(), this.GetLevel(), GetContent(), "000", "8", "1", GetElementCount() + 1);
                }
            }
        }
        /// <summary>
        /// The whole segment is first passed to the definition's e overload with level and content.
        /// Then every element applies its fields with its 1-based position.
        /// </summary>
        public void WriteElements(IFormatWriter ValidationErrors)
        {
            if (this.definition == null || ValidationErrors == null)
            {
                return;
            }
            this.definition.e(this, this.GetLevel(), GetContent(), 0, ValidationErrors);
            int index = 0;
            while (true)
            {
                if (index >= GetElementCount())
                {
                    return;
                }
                GetElementAt(index).ApplyToFields(this.GetLevel(), GetContent(), (index + 1), ValidationErrors);
                index++;
            }
        }
        /// <summary>
        /// Returns early unless CompDef is complex. An optional composite is skipped when it has no
        /// components, or when its first component's GetDnName() is true. Each component is checked
        /// against the child definition at the same index. A component whose child is not an
        /// ElementNode is reported with code 0 and sub-code "13". Only the first missing child is
        /// tested for being required.
        /// </summary>
        public static void ValidateComponents(EdiSegment SegmentDef, IFormatWriter ValidationErrors, SequenceNode CompDef, int SegmentPosition, EdiSegmentList compItem)
        {
            if (CompDef == null || ValidationErrors == null || compItem == null || CompDef.IsComplex() == false)
            {
                return;
            }
            if (CompDef.IsOptional() == true)
            {
                if (compItem.GetCount() <= 0)
                {
                    return;
                }
                EdiSegmentState first = (EdiSegmentState)compItem.GetSegment(0);
                if (first.GetDnName())
                {
                    return;
                }
            }
            HeaderEntry message = new HeaderEntry();
            for (int index = 0; index < compItem.GetCount(); index++)
            {
                EdiSegmentState component = (EdiSegmentState)compItem.GetSegment(index);
                ElementNode componentDef = CompDef.GetChild(index) as ElementNode;
                if (componentDef != null)
                {
                    EdiSegment.ValidateComponentValue(SegmentDef, ValidationErrors, componentDef, component.GetName(), SegmentPosition, (index + 1));
                }
                else
                {
                    // The message buffer is shared by every report in this method, so each message
                    // is rebuilt starting with A().
                    message.A();
                    message.L("Component at ");
                    // The message shows the zero-based index, while ValidateComponentValue
                    // receives index + 1.
                    message.n(index);
                    message.F(" is not required, but is present.");
                    ValidationErrors.WriteFormatted(0, message.b(), SegmentDef.GetLevel(), SegmentDef.GetContent(), "000", "8", "13", SegmentPosition);
                }
            }
            if (CompDef.GetChildCount() > compItem.GetCount())
            {
                ElementNode missingDef = CompDef.GetChild(compItem.GetCount()) as ElementNode;
                if (missingDef.IsOptional() == false)
                {
                    message.A();
                    message.L("Component ");
                    message.F(missingDef.GetName());
                    message.F(" is required, but it's missing.");
                    ValidationErrors.WriteFormatted(13, message.b(), SegmentDef.GetLevel(), SegmentDef.GetContent(), "000", "8", "1", SegmentPosition);
                }
            }
        }
        /// <summary>
        /// Runs two independent checks, so one value can produce both a length report (code 11) and
        /// an enumeration report (code 12). The length report uses sub-code "4" when n() is below
        /// the minimum b(), and "5" otherwise.
        /// </summary>
        public static void ValidateComponentValue(EdiSegment SegmentDef, IFormatWriter ValidationErrors, ElementNode SubCompDef, string sSubCompValue, int nSegPos, int nCompNum)
        {
            if (ValidationErrors == null || SubCompDef == null)
            {
                return;
            }
            HeaderEntry cdiEsc = new HeaderEntry();
            HeaderEntry valueBuffer = new HeaderEntry();
            valueBuffer.L(sSubCompValue);
            if (EdiSegment.IsLengthValid(valueBuffer, SubCompDef.b(), SubCompDef.GetCharsetName(), SubCompDef.IsOptional()) == false)
            {
                cdiEsc.L((("Value for field ").ToString()));
                cdiEsc.F(SubCompDef.GetName());
                cdiEsc.F((" has length (").ToString());
                cdiEsc.n(valueBuffer.n());
                cdiEsc.F((") outside of range [").ToString());
                cdiEsc.n(SubCompDef.b());
                cdiEsc.F((",").ToString());
                cdiEsc.n(SubCompDef.GetCharsetName());
                cdiEsc.F(("].").ToString());
                ValidationErrors.WriteFormatted(11, cdiEsc.b(), SegmentDef.GetLevel(), SegmentDef.GetContent(), "000", "8", valueBuffer.n() < SubCompDef.b() ? "4" : "5", nSegPos);
            }
            if (SubCompDef.O(sSubCompValue) == false)
            {
                cdiEsc.A();
                cdiEsc.L((("Value for field ").ToString()));
                cdiEsc.F(SubCompDef.GetName());
                cdiEsc.F((" has value (").ToString());
                cdiEsc.F(sSubCompValue);
                cdiEsc.F((") not included in enumeration.").ToString());
                ValidationErrors.WriteFormatted(12, cdiEsc.b(), SegmentDef.GetLevel(), SegmentDef.GetContent(), "000", "8", "7", nSegPos);
            }
        }
        /// <summary>
        /// An empty optional value always passes. Otherwise n() must be at least Length, and at
        /// most MaximumLength when that is positive, since zero or less means no upper bound.
        /// Example: with Length 2 and Max 5, 1 fails, 3 passes and 6 fails; with Max 0, 60 passes.
        /// </summary>
        private static bool IsLengthValid(HeaderEntry tsValue, int Length, int MaximumLength, bool isOptional)
        {
            if ((tsValue.n() <= 0) && (isOptional == true))
            {
                return true;
            }
            if (tsValue.n() >= Length)
            {
                if (MaximumLength > 0)
                {
                    if (tsValue.n() > MaximumLength)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the existing element at index, or creates one. A null slot inside the list is
        /// replaced in place. For an index at or past the end, a filler is created for each
        /// position from the current count up to index - 1, in order, before the new element. The
        /// element is then read back with Get(index). Example: with 2 elements and index 4, fillers
        /// are made for positions 2 and 3 before the new element.
        /// </summary>
        private ElementCursor GetOrCreateElement(int index)
        {
            int num = base.children.CountItems();
            ElementCursor element = null;
            if (index < num)
            {
                element = (ElementCursor)(base.children.Get(index));
            }
            if (element == null)
            {
                ElementCursor created = new ElementCursor();
                this.ApplyDefinition(index, created);
                if (index < num)
                {
                    base.children.SetItemAt(created, index);
                }
                else
                {
                    for (int num2 = num; num2 < index; num2++)
                    {
                        ElementCursor filler = new ElementCursor();
                        this.ApplyDefinition(num2, filler);
                        nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(base.children, filler, 417, 466);
                    }
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(base.children, created, 948, 967);
                }
                element = (ElementCursor)(base.children.Get(index));
            }
            return element;
        }
        /// <summary>
        /// Without a definition, new elements stay exactly as constructed.
        /// </summary>
        private void ApplyDefinition(int index, ElementCursor target)
        {
            if (this.definition == null)
            {
                return;
            }
            SchemaNode3 elementDef = this.definition.n(index);
            target.Load(elementDef);
        }
    }
}
