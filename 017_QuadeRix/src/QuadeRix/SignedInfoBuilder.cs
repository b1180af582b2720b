/*
 * Keeps the settings for one signature reference in six TextBuffer2 slots of nodes, together with
 * a DigestPipe, and turns those settings into a configured pipe. Both constructors allocate every
 * slot and the pipe before calling Reset, which fills in defaults. WriteReferences reads the
 * digest method, the comma-separated transform list and the matching argument list, and loads them
 * into the pipe. AddEntry sends input through the same pipe and can store the pipe's output as the
 * key info value.
 */
using System;
using System.Data;

namespace QuadeRix
{
internal sealed class SignedInfoBuilder : ICloneable
{
    private bool enabled;
    private GreaterThanOperator.ExpressionNodes nodes;

    /// <summary>
    /// Starts the pipe from a clean state for target with a zero byte count. The ThirdNode text is
    /// split on commas into transforms, and the FourthNode text into arguments matched to them by
    /// index.
    /// </summary>
    public void WriteReferences(IStreamPosition target, bool includeSignature, bool preserveWhitespace, bool normalizeLineEndings)
    {
        StringList transforms = new StringList();
        StringList transformArguments = new StringList();

        nodes.ResultNode.FinalizeParser();
        nodes.ResultNode.SetTarget(target);
        nodes.ResultNode.SetByteCount(0L);
        nodes.ResultNode.ParseIntValue2(GetDigestMethod());
        nodes.ResultNode.CopyTokensUntilEnd(GetCanonicalizationMethod(), ",", transforms);
        nodes.ResultNode.CopyTokensWithFlag(GetSignatureIdValue(), ",", transformArguments);

        bool hasTransform = false;
        for (int index = 0; index < transforms.GetCount(); ++index)
        {
            // An entry containing ENVELOPED adds a Signature processor only when includeSignature
            // is set, and it does not count as a transform.
            if (nodes.ResultNode.ContainsText("ENVELOPED", transforms.GetItem(index)))
            {
                if (includeSignature)
                {
                    nodes.ResultNode.AddProcessor("Signature", 1);
                }
            }
            else
            {
                hasTransform = true;
                nodes.ResultNode.AddTransform(transforms.GetItem(index), GetBaseUri(), preserveWhitespace, normalizeLineEndings, transformArguments.GetItem(index));
            }
        }

        // A C14N transform is always appended last. For "ENVELOPED,C14N", the loop adds C14N with
        // argument 1 and sets hasTransform, so the base-URI processor below is skipped; for
        // "ENVELOPED" alone, that processor is added.
        nodes.ResultNode.AddTransform("C14N", "", preserveWhitespace, normalizeLineEndings, "");
        if (!hasTransform)
        {
            nodes.ResultNode.AddProcessor(GetBaseUri(), 0);
        }
    }

    public SignedInfoBuilder(string baseUri, string nameValue, string digestMethod, string keyInfoValue, string canonicalizationMethod)
    {
        // Every slot must exist before Reset runs, because Reset writes to all of them.
        TextBuffer2 leftNode = new TextBuffer2();
        nodes.LeftNode = leftNode;

        TextBuffer2 rightNode = new TextBuffer2();
        nodes.RightNode = rightNode;

        TextBuffer2 firstNode = new TextBuffer2();
        nodes.FirstNode = firstNode;

        TextBuffer2 secondNode = new TextBuffer2();
        nodes.SecondNode = secondNode;

        TextBuffer2 thirdNode = new TextBuffer2();
        nodes.ThirdNode = thirdNode;

        TextBuffer2 fourthNode = new TextBuffer2();
        nodes.FourthNode = fourthNode;

        DigestPipe resultNode = new DigestPipe();
        nodes.ResultNode = resultNode;

        // Reset runs first so the five arguments override its defaults; the signature id stays
        // cleared.
        this.Reset();
        nodes.LeftNode.SetValue(baseUri);
        nodes.RightNode.SetValue(nameValue);
        nodes.FirstNode.SetValue(digestMethod);
        nodes.SecondNode.SetValue(keyInfoValue);
        nodes.ThirdNode.SetValue(canonicalizationMethod);
    }

    public SignedInfoBuilder()
    {
        TextBuffer2 leftNode = new TextBuffer2();
        nodes.LeftNode = leftNode;

        TextBuffer2 rightNode = new TextBuffer2();
        nodes.RightNode = rightNode;

        TextBuffer2 firstNode = new TextBuffer2();
        nodes.FirstNode = firstNode;

        TextBuffer2 secondNode = new TextBuffer2();
        nodes.SecondNode = secondNode;

        TextBuffer2 thirdNode = new TextBuffer2();
        nodes.ThirdNode = thirdNode;

        TextBuffer2 fourthNode = new TextBuffer2();
        nodes.FourthNode = fourthNode;

        DigestPipe resultNode = new DigestPipe();
        nodes.ResultNode = resultNode;

        this.Reset();
    }

    /// <summary>
    /// Defaults are base URI "/", digest "SHA1" and transform list "C14N"; name, key info and
    /// signature id are emptied and enabled is set to false.
    /// </summary>
    public void Reset()
    {
        nodes.LeftNode.SetValue("/");
        nodes.RightNode.Clear();
        nodes.FirstNode.SetValue("SHA1");
        nodes.SecondNode.Clear();
        nodes.ThirdNode.SetValue("C14N");
        nodes.FourthNode.Clear();
        enabled = false;
    }

    /// <summary>
    /// Passes value to the pipe; the pipe output is stored as the key info value only when isFirst
    /// is true and the pipe then reports more than zero bytes.
    /// </summary>
    public void AddEntry(string value, bool isFirst)
    {
        nodes.ResultNode.SetFirstInput(value, isFirst);

        bool skip;

        skip = !isFirst;
        if (!skip)
        {
            skip = nodes.ResultNode.GetByteCount() <= 0L;
            if (!skip)
            {
                SetKeyInfoValue(nodes.ResultNode.GetOutput());
            }
        }
    }

    public string GetBaseUri()
    {
        return nodes.LeftNode.GetValue();
    }

    public string GetNameValue()
    {
        return nodes.RightNode.GetValue();
    }

    public string GetDigestMethod()
    {
        return nodes.FirstNode.GetValue();
    }

    public string GetKeyInfoValue()
    {
        return nodes.SecondNode.GetValue();
    }

    public string GetCanonicalizationMethod()
    {
        return nodes.ThirdNode.GetValue();
    }

    public string GetSignatureIdValue()
    {
        return nodes.FourthNode.GetValue();
    }

    public bool IsEnabled()
    {
        bool result = enabled;
        return result;
    }

    public void SetBaseUri(string value)
    {
        nodes.LeftNode.SetValue(value);
    }

    public void SetNameValue(string value)
    {
        nodes.RightNode.SetValue(value);
    }

    public void SetDigestMethod(string value)
    {
        nodes.FirstNode.SetValue(value);
    }

    public void SetKeyInfoValue(string value)
    {
        nodes.SecondNode.SetValue(value);
    }

    public void SetCanonicalizationMethod(string value)
    {
        nodes.ThirdNode.SetValue(value);
    }

    public void SetSignatureIdValue(string value)
    {
        nodes.FourthNode.SetValue(value);
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    /// <summary>
    /// Copies the five constructor values and then the signature id; enabled is not copied, and the
    /// copy gets its own new pipe.
    /// </summary>
    public object Clone()
    {
        SignedInfoBuilder copy = new SignedInfoBuilder(nodes.LeftNode.GetValue(), nodes.RightNode.GetValue(), nodes.FirstNode.GetValue(), nodes.SecondNode.GetValue(), nodes.ThirdNode.GetValue());
        copy.SetSignatureIdValue(this.GetSignatureIdValue());
        return copy;
    }

    /// <summary>
    /// Holds a document reference and a certificate reference and has no behaviour of its own.
    /// </summary>
    internal sealed class SignerContext
    {
        internal PgpKeyCommands Document;
        internal IRecordWriter Certificate;

        internal SignerContext()
        {
        }
    }
}

}
