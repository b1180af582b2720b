/*
 * Turns the pipe's last stage into a hash: the last processor's text is hashed as UTF-8 instead of
 * being kept as text, and the digest replaces the pipe's Output. Earlier stages still forward data
 * through TransformPipe. ParseIntValue2 is the only place that sets the hash algorithm, so it has
 * to run before data reaches the last stage. engineData holds the running byte count and, at log
 * level 3, a copy of the hashed text that WriteTrace prints and then empties.
 */
using System;

namespace QuadeRix
{
    internal sealed class DigestPipe : TransformPipe
    {

        private TextBuffer2 selectedMethod;
        private SecureHashProcessor digestProcessor;
        private FileStreamService.S3Request.DigestState engineData;

        /// <summary>
        /// Starts with an empty hashed-text log, a byte count of zero, and a hash processor whose
        /// ready flag is cleared.
        /// </summary>
        public DigestPipe()
        {
            engineData = new FileStreamService.S3Request.DigestState();
            this.selectedMethod = new TextBuffer2();
            object l_sbld = new TextBuffer2();
            engineData.HashedData = l_sbld as TextBuffer2;
            digestProcessor = new SecureHashProcessor(null, new object());
            digestProcessor.SetReady(false);
            long l_dataSize = 0;
            engineData.ByteCount = l_dataSize;
        }

        /// <summary>
        /// Compares the name exactly with the three name constants and sets algorithm number 0, 2
        /// or 4. Any other name throws ConnectionException with StatusCode602 and the name in the
        /// message. By then selectedMethod already holds the rejected name, while the processor
        /// keeps its earlier algorithm.
        /// </summary>
        public void ParseIntValue2(String pSelectedMethod)
        {
            this.selectedMethod.Set(pSelectedMethod);
            if (this.selectedMethod.IsEqual(Sha1Name))
                digestProcessor.SetAlgorithm(0);
            else if (this.selectedMethod.IsEqual(Sha256Name))
                digestProcessor.SetAlgorithm(2);
            else if (this.selectedMethod.IsEqual(Sha512Name))
                digestProcessor.SetAlgorithm(4);
            else
            {
                TextBuffer2 l_sbld = new TextBuffer2();
                l_sbld.Set("The hash algorithm '{0}' is not supported.");
                l_sbld.Replace("{0}", pSelectedMethod);
                throw new ConnectionException(StatusCode602, l_sbld.GetValue());
            }
        }

        /// <summary>
        /// Replaces the running count; SetProcessorInput then adds each later chunk on top of this
        /// value.
        /// </summary>
        public void SetByteCount(long pSize)
        {
            DigestPipe dataValue = this;
            long tSize = pSize;
            dataValue.engineData.ByteCount = tSize;
        }

        public long GetByteCount()
        {
            long nSize = engineData.ByteCount;
            return (nSize);
        }

        public override void SetProcessorInput(int pProcessorIndex, String pData)
        {
            // Data from the last stage is hashed instead of being appended, and ByteCount grows by
            // its UTF-8 byte length, e.g. "<a/>" adds 4.
            if (pProcessorIndex == GetProcessorCount() - 1)
            {
                // Keeps a copy of the text only when a target exists and its log level is exactly
                // 3.
                debugHashedData(pData);
                // The bytes are hashed as UTF-8, so every character of the text is kept in the
                // digest.
                byte[] dataValue = System.Text.Encoding.UTF8.GetBytes(pData);

                DigestPipe processorData = this;
                long getStorage = processorData.engineData.ByteCount + dataValue.Length;
                processorData.engineData.ByteCount = getStorage;
                // The false flag adds this block to the digest without finishing it, so chunks can
                // keep arriving until ClearProcessorInput.
                digestProcessor.ProcessBlock(dataValue, false);
            }
            else
            {
                base.SetProcessorInput(pProcessorIndex, pData);
            }
        }

        public override void ClearProcessorInput(int pProcessorIndex)
        {
            // The base class does nothing when the last stage ends, so this override is where the
            // digest is closed.
            if (pProcessorIndex == GetProcessorCount() - 1)
            {
                // The empty block with the true flag finishes the hash. The digest bytes are then
                // turned into text that replaces Output, so GetOutput returns the digest and not
                // the transformed XML.
                digestProcessor.ProcessBlock(new byte[0], true);
                Output.Set(EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(digestProcessor.FinishHash())));
            }
            else
            {
                base.ClearProcessorInput(pProcessorIndex);
            }
        }

        /// <summary>
        /// Logs only when a target is set. Each processor's input is printed and then cleared with
        /// SetContentText(""). The hashed text is printed through SetCulture and emptied at the
        /// end, so the next trace starts fresh.
        /// </summary>
        protected internal override void WriteTrace()
        {
            if (GetTarget() == null)
                return;

            SetDefaultNamespace(FormatWithOneArg("The digest method of the pipe is {0}.", selectedMethod.GetValue()));
            SetDefaultNamespace(FormatIntegerArg("There are {0} XML processors.", Processors.GetCount()));
            for (int i = 0; i < Processors.GetCount(); i++)
            {
                XmlOutputWriter currentProcessor = (XmlStackWriter) Processors.GetItem(i);

                SetDefaultNamespace(FormatIntegerArg("Input for processor {0}:", i));
                SetDefaultNamespace(currentProcessor.GetSigningCertificate());
                currentProcessor.SetContentText("");
            }

            SetCulture("Output for the last processor:");
            SetCulture(engineData.HashedData.GetValue());

            SetDefaultNamespace("The digest value of the pipe:");
            SetDefaultNamespace(Output.GetValue());
            
            engineData.HashedData.Clear();
        }

        private void debugHashedData(String pData)
        {
            if (GetTarget() != null && GetTarget().GetLogLevel() == 3)
            {
                engineData.HashedData.Append(pData);
            }
        }
    }
}
