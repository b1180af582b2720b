/*
 * Collects the full text of every EncryptedData and EncryptedKey element in the parser's input as
 * separate strings. FindEncryptedElements resets all state and runs the scan through
 * GetSignatureAlgorithm. While the scan runs, HandleNode builds the strings node by node.
 * Afterwards it copies the strings out and logs each one. Key text found inside an EncryptedData
 * is kept in that data string and also listed as a separate key. Data strings leave out the text
 * of CipherValue elements that do not sit inside a key.
 */
using System;

namespace QuadeRix
{
    internal sealed class EncryptedElementFinder : XmlStackWriter
    {
        private StringList encryptedKeys = new StringList();
        private TextBuffer2 currentData = new TextBuffer2();
        private bool insideData;
        private bool finished;
        /// <summary>
        /// scratch.Items holds the finished data strings. scratch.InEncryptedKey marks whether text
        /// is currently being added to nameBuffer for a key.
        /// </summary>
        private MelmeTro.SchedulerOps.Update.ScratchState scratch = new MelmeTro.SchedulerOps.Update.ScratchState();

        public EncryptedElementFinder() : base(null, new object())
        {
        }

        /// <summary>
        /// Both output lists are cleared first, so they hold only this scan's results. The scan
        /// runs between ResetRange(0, 0) and ResetRange(100, 0).
        /// </summary>
        public void FindEncryptedElements(StringList pDataItems, StringList pKeyItems)
        {
            SetDefaultNamespace("Finding all <EncryptedData> and <EncryptedKey> elements.");
            currentData.Clear();
            nameBuffer.Clear();
            scratch.Items.Clear();
            encryptedKeys.Clear();
            insideData = false;
            scratch.InEncryptedKey = false;
            finished = false;
            pDataItems.Clear();
            pKeyItems.Clear();

            ResetRange(0, 0);
            GetSignatureAlgorithm();
            ResetRange(100, 0);

            SetDefaultNamespace(FormatIntegerArg("Found {0} <EncryptedData> elements.", scratch.Items.GetCount()));
            for (int i = 0; i < scratch.Items.GetCount(); i++)
            {
                pDataItems.Add(scratch.Items.GetItem(i));
                SetDefaultNamespace(FormatIntegerArg("Encrypted Data {0}:", i));
                SetDefaultNamespace(scratch.Items.GetItem(i));
            }

            SetDefaultNamespace(FormatIntegerArg("Found {0} <EncryptedKey> elements.", encryptedKeys.GetCount()));
            for (int i = 0; i < encryptedKeys.GetCount(); i++)
            {
                pKeyItems.Add(encryptedKeys.GetItem(i));
                SetDefaultNamespace(FormatIntegerArg("Encrypted Key {0}:", i));
                SetDefaultNamespace(encryptedKeys.GetItem(i));
            }

            SetDefaultNamespace("Finished finding all <EncryptedData> and <EncryptedKey> elements.");
        }

        protected internal override void HandleNode(int pKind, string pText, string pPrefix, string pLocalName, string pNamespace)
        {
            // Progress advances by the length of the node text after it is encoded with
            // EncodeAsciiText.
            AdvanceAndReset(EncodingHelper.EncodeAsciiText(pText).Length, 0);

            // For a kind-2 node that closes a data or key element, its text is appended once and
            // the finished string is stored. The method then returns, so the shared code at the
            // end does not add the text a second time.
            if (pKind == 2)
            {
                if (CheckNamespace(pLocalName, "EncryptedData", XmlEncNamespace))
                {
                    insideData = false;
                    currentData.Append(pText);
                    scratch.Items.Add(currentData.GetValue());
                    currentData.Clear();
                    return;
                }

                if (CheckNamespace(pLocalName, "EncryptedKey", XmlEncNamespace))
                {
                    scratch.InEncryptedKey = false;
                    nameBuffer.Append(pText);
                    encryptedKeys.Add(nameBuffer.GetValue());
                    nameBuffer.Clear();
                    if (insideData)
                        currentData.Append(pText);
                    return;
                }
            }

            // A kind-1 node that opens one of the two elements starts its buffer. An opened key is
            // also copied into the current data string when it sits inside one.
            if (pKind == 1)
            {
                bool lIsData = CheckNamespace(pLocalName, "EncryptedData", XmlEncNamespace);
                bool lIsKey = CheckNamespace(pLocalName, "EncryptedKey", XmlEncNamespace);
                if (lIsData)
                {
                    insideData = true;
                    currentData.Append(pText);
                }

                if (lIsKey)
                {
                    scratch.InEncryptedKey = true;
                    nameBuffer.Append(pText);
                    if (insideData)
                        currentData.Append(pText);
                }

                if (lIsData || lIsKey)
                    return;
            }

            // With no open element the name is empty, so the CipherValue test fails and the text
            // is kept.
            StringPairMap lTop = (StringPairMap) PeekElement();
            String lTopName = lTop == null ? "" : lTop.GetText();
            bool lIsCipherValue = insideData && !scratch.InEncryptedKey && pKind == 0 &&
                                  CheckNamespace(lTopName, "CipherValue", XmlEncNamespace);
            if (insideData && !lIsCipherValue)
                currentData.Append(pText);

            if (scratch.InEncryptedKey)
                nameBuffer.Append(pText);
        }
    }
}
