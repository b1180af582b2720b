/*
 * Recomputes the digest of each signature reference by running one pass over the document and
 * feeding every node's text to the references. After the pass it either compares the results with
 * the digests the signature carried or checks that a digest was produced for each one.
 * VerifyDigests and ComputeDigests must set the shared signature field and prepare the references
 * before the pass. HandleNode and FinishDocument only feed references and write no output.
 */
namespace QuadeRix;

internal sealed class DigestVerifier : XmlStackWriter
{
	private SignatureBuilder signature;

	/// <summary>
	/// Digests saved from the references before they are cleared, each at the same index as its
	/// reference.
	/// </summary>
	private StringList expectedDigests = new StringList();

	public DigestVerifier() : base(null, new object())
	{
	}

	public void VerifyDigests(SignatureBuilder builder, bool firstOption, bool secondOption)
	{
		signature = builder;
		expectedDigests.w();
		for (int i = 0; i < signature.References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)signature.References.GetItem(i);
			// The carried digest is saved and then cleared, so after the pass GetKeyInfoValue
			// holds only the recomputed value.
			expectedDigests.q(reference.GetKeyInfoValue());
			reference.SetKeyInfoValue("");
			reference.WriteReferences(GetTarget(), true, firstOption, secondOption);
		}
		ResetRange(0, 0);
		GetSignatureAlgorithm();
		ResetRange(100, 0);
		TextBuffer2 expected = new TextBuffer2();
		for (int j = 0; j < signature.References.GetCount(); j++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)signature.References.GetItem(j);
			// References with IsEnabled true get no node text in HandleNode, so they are not
			// compared.
			if (reference.IsEnabled())
			{
				continue;
			}
			expected.Set(expectedDigests.G(j));
			if (!expected.dn(reference.GetKeyInfoValue()))
			{
				TextBuffer2 message = new TextBuffer2();
				// An empty recomputed digest means the reference's element never appeared in the
				// pass, which gets its own message.
				if (EncodingHelper.IsNullOrEmpty(reference.GetKeyInfoValue()))
				{
					message.Set("Cannot find XMLElement \"{1}\" with URI \"{0}\".");
					message.NX("{0}", reference.GetNameValue());
					message.NX("{1}", reference.GetBaseUri());
				}
				else
				{
					message.Set("Failed to match digest value for the reference with URI \"{0}\": Expected \"{1}\" but was \"{2}\".");
					message.NX("{0}", reference.GetNameValue());
					message.NX("{1}", expected.GetText());
					message.NX("{2}", reference.GetKeyInfoValue());
				}
				AppendXPath(FormatIntegerArg("Error matching digest {0} value:", j));
				AppendXPath(message.GetText());
				throw new ConnectionException(XmlCryptoAlgorithms.StatusCode603, message.GetText());
			}
		}
	}

	public void ComputeDigests(SignatureBuilder builder, bool firstOption, bool secondOption)
	{
		signature = builder;
		for (int i = 0; i < signature.References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)signature.References.GetItem(i);
			reference.SetKeyInfoValue("");
			// Same preparation as VerifyDigests, but with false as the second WriteReferences
			// argument and no saved values to compare.
			reference.WriteReferences(GetTarget(), false, firstOption, secondOption);
		}
		ResetRange(0, 0);
		GetSignatureAlgorithm();
		ResetRange(100, 0);
		TextBuffer2 empty = new TextBuffer2();
		for (int j = 0; j < signature.References.GetCount(); j++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)signature.References.GetItem(j);
			// A digest that dn still matches with the empty buffer after the pass means the
			// reference's element was not found.
			if (!reference.IsEnabled() && empty.dn(reference.GetKeyInfoValue()))
			{
				TextBuffer2 message = new TextBuffer2();
				message.Set("Failed to calculate digest value: Cannot find XMLElement \"{1}\" with URI \"{0}\".");
				message.NX("{0}", reference.GetNameValue());
				message.NX("{1}", reference.GetBaseUri());
				throw new ConnectionException(XmlCryptoAlgorithms.StatusCode603, message.GetText());
			}
		}
	}

	protected internal override void HandleNode(int nodeType, string text, string localName, string qualifiedName, string namespaceUri)
	{
		// Relies on the signature field being set by VerifyDigests or ComputeDigests; the base is
		// never called here, so this pass only feeds references.
		AdvanceAndReset(EncodingHelper.EncodeAsciiText(text).Length, 0);
		for (int i = 0; i < signature.References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)signature.References.GetItem(i);
			if (!reference.IsEnabled())
			{
				reference.AddEntry(text, false);
			}
		}
	}

	protected internal override void FinishDocument()
	{
		for (int i = 0; i < signature.References.GetCount(); i++)
		{
			SignedInfoBuilder reference = (SignedInfoBuilder)signature.References.GetItem(i);
			if (!reference.IsEnabled())
			{
				// A final empty entry flagged true closes each fed reference before the base
				// finishes.
				reference.AddEntry("", true);
			}
		}
		base.FinishDocument();
	}
}
