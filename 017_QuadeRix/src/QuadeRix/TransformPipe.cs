/*
 * Chains XML processors so that each one's output becomes the next one's input, and collects the
 * last one's output in Output. Processors are added in order with AddProcessor or AddTransform.
 * Each new processor gets this pipe as listener, shares its target, and takes its index as depth.
 * Input enters through SetFirstInput or GetAttributeValueByName. SetProcessorInput and
 * ClearProcessorInput then move data and the end signal from a processor to the next one.
 * WriteTrace logs each processor's input and the final output, and subclasses can replace the last
 * stage.
 */
using System;

namespace QuadeRix
{
    internal class TransformPipe : XmlCryptoAlgorithms, IIntWriter
    {
        protected internal ElementList Processors = new ElementList();
        protected internal TextBuffer2 Output = new TextBuffer2();

        internal TransformPipe()
        {
            ResetParser();
        }

        public int GetProcessorCount()
        {
            int count = Processors.GetCount();
            return (count);
        }

        /*
         * Adds a new processor with the specified processing type to this pipe instance.
         */
        public void AddProcessor(String pProcessorType, int pProcessorProp)
        {
            XmlOutputWriter lNewProcessor = new XmlStackWriter(null, new object());
            Processors.Add(lNewProcessor);
            XmlStackWriter lProcessor = (XmlStackWriter) Processors.GetItem(Processors.GetCount() - 1);
            lProcessor.SetListener(this);
            lProcessor.SetTarget(GetTarget());
            lProcessor.SetDepth(Processors.GetCount() - 1);
            lProcessor.SetOverwriteAllowed(false);
            lProcessor.SetMode(pProcessorProp);
            lProcessor.ReadFile(pProcessorType);
            // Buffering is turned on only when a target exists.
            if (lProcessor.GetTarget() != null)
                lProcessor.SetBuffering(true);
        }

        public void AddTransform(String pTransformType, String pTransformUri, bool pPreserveWhitespace,
                                 bool pNormalizeLineEndings, String pOptions)
        {
            // Unlike AddProcessor, the canonical writer is built with this pipe as owner. Its mode
            // comes from GetCanonicalizationType, so an unknown type name throws here.
            XmlStackWriter lNewProcessor = new CanonicalXmlWriter(this, new object());
            Processors.Add(lNewProcessor);
            CanonicalXmlWriter lProcessor = (CanonicalXmlWriter) Processors.GetItem(Processors.GetCount() - 1);
            lProcessor.SetListener(this);
            lProcessor.SetTarget(GetTarget());
            lProcessor.SetDepth(Processors.GetCount() - 1);
            lProcessor.SetOverwriteAllowed(false);
            lProcessor.GetAttributeValueByName(pTransformUri);
            lProcessor.SetMode2(GetCanonicalizationType(pTransformType));
            lProcessor.SetEscapeEnabled(pPreserveWhitespace);
            lProcessor.SetNormalizing(pNormalizeLineEndings);
            lProcessor.ParseInt(pOptions);
            if (lProcessor.GetTarget() != null)
                lProcessor.SetBuffering(true);
        }

        public override void FinalizeParser()
        {
            Processors.Clear();
            Output.Clear();
        }

        public void SetFirstInput(String pInput, bool pLast)
        {
            // With no processors nothing is written, but a last call still runs WriteTrace. Output
            // is not cleared here, so earlier output is kept.
            if (Processors.GetCount() > 0)
            {
                XmlOutputWriter lFirst = (XmlStackWriter) Processors.GetItem(0);
                lFirst.WriteEntry(pInput, pLast);
            }

            if (pLast)
                WriteTrace();
        }

        public void GetAttributeValueByName(String pInput)
        {
            // Output is cleared first, so each call's result stands alone.
            Output.Clear();
            if (Processors.GetCount() > 0)
            {
                XmlStackWriter lFirst = (XmlStackWriter) Processors.GetItem(0);
                lFirst.SetFirstBuffer(pInput);
                lFirst.GetSignatureAlgorithm();
            }

            WriteTrace();
        }

        public virtual String GetOutput()
        {
            String output = Output.GetValue();
            return (output);
        }

        /// <summary>
        /// With three processors, data from index 0 goes to 1 and from 1 goes to 2, while data from
        /// index 2 is appended to Output.
        /// </summary>
        public virtual void SetProcessorInput(int pProcessorIndex, String pData)
        {
            if (pProcessorIndex < GetProcessorCount() - 1)
            {
                XmlOutputWriter lNext = (XmlStackWriter) Processors.GetItem(pProcessorIndex + 1);
                lNext.WriteEntry(pData, false);
            }
            else
            {
                Output.Append(pData);
            }
        }

        public virtual void ClearProcessorInput(int pProcessorIndex)
        {
            // The end signal from the last processor does nothing here. DigestPipe overrides this
            // to finish its hash.
            if (pProcessorIndex < GetProcessorCount() - 1)
            {
                XmlStackWriter lNext = (XmlStackWriter) Processors.GetItem(pProcessorIndex + 1);
                lNext.WriteEntry("", true);
            }
        }

        private int GetCanonicalizationType(String pValue)
        {
            int num;
            TextBuffer2 type = new TextBuffer2();
            type.Set(pValue);

            // The six supported names map to numbers 0 to 5. Any other name throws a StatusCode602
            // ConnectionException with the name in the message.
            if (type.IsEqual(ExcC14nName))
                num = 2;
            else if (type.IsEqual(ExcC14nCommentsName))
                num = 3;
            else if (type.IsEqual(C14nName))
                num = 0;
            else if (type.IsEqual(C14nCommentsName))
                num = 1;
            else if (type.IsEqual(C14n11Name))
                num = 4;
            else if (type.IsEqual(C14n11CommentsName))
                num = 5;
            else
            {
                TextBuffer2 message = new TextBuffer2();
                message.Set("The transform method '{0}' is not supported.");
                message.Replace("{0}", pValue);
                throw new ConnectionException(StatusCode602, message.GetValue());
            }

            int lType = num;
            return (lType);
        }

        protected internal virtual void WriteTrace()
        {
            if (GetTarget() == null)
                return;

            SetDefaultNamespace(FormatIntegerArg("The pipe contains {0} XML processors.", Processors.GetCount()));

            // Each processor's input is printed and then cleared with SetContentText(""), so the
            // next trace shows only new input.
            for (int i = 0; i < Processors.GetCount(); i++)
            {
                XmlOutputWriter currentProcessor = (XmlStackWriter) Processors.GetItem(i);
                SetDefaultNamespace(FormatIntegerArg("Input for processor {0}:", i));
                SetDefaultNamespace(currentProcessor.GetSigningCertificate());
                currentProcessor.SetContentText("");
            }

            SetDefaultNamespace("Output for the last processor:");
            SetDefaultNamespace(Output.GetValue());
        }

        internal sealed class PipeBuffer
        {
            internal byte[] Data;
            internal string Label;
            internal int Length;

            internal PipeBuffer()
            {
            }
        }
    }
}
