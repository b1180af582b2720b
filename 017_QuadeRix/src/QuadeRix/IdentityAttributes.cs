/*
 * Holds one identity's record as filled in by the client's list and attribute calls: the identity
 * text, an attribute type, two topic strings, a forwarding flag, and a verification token and
 * status. The identity, type, token and status live in a ReceiveMdnState, the topics in their own
 * text buffers and the flag in a bool, and each getter and setter reads or writes one of these
 * directly. Clone passes the current texts to the full constructor, which builds fresh buffers, so
 * the copy shares no buffer with the original.
 */
using System;

namespace QuadeRix
{
	internal sealed class IdentityAttributes : ICloneable
	{
		/// <summary>
		/// FirstItem holds the identity, Slot the attribute type, SecondItem the verification token
		/// and ThirdItem the verification status; the accessors below go through these names.
		/// </summary>
		private global::MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState state;
		private TextBuffer2 snsTopic;
		private TextBuffer2 bounceTopic;
		private bool forwardingEnabled;

		/// <summary>
		/// Every buffer is created before any Set call, and each text starts empty with type 0 and
		/// forwarding off, so a fresh instance reads back empty strings, 0 and false.
		/// </summary>
		public IdentityAttributes()
		{
			state = new global::MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState();
			state.FirstItem = new TextBuffer2();
			snsTopic = new TextBuffer2();
			bounceTopic = new TextBuffer2();
			state.SecondItem = new TextBuffer2();
			state.ThirdItem = new TextBuffer2();
			state.FirstItem.Set("");
			state.Slot = 0;
			snsTopic.Set("");
			bounceTopic.Set("");
			forwardingEnabled = false;
			state.SecondItem.Set("");
			state.ThirdItem.Set("");
		}

		public IdentityAttributes(string p_identity, int p_attributeType, string p_snsTopic, string p_bounceTopic, bool p_forwardingEnabled, string p_verificationToken, string p_verificationStatus)
		{
			state = new global::MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState();
			state.FirstItem = new TextBuffer2();
			snsTopic = new TextBuffer2();
			bounceTopic = new TextBuffer2();
			state.SecondItem = new TextBuffer2();
			state.ThirdItem = new TextBuffer2();
			state.FirstItem.Set(p_identity);
			state.Slot = p_attributeType;
			snsTopic.Set(p_snsTopic);
			bounceTopic.Set(p_bounceTopic);
			forwardingEnabled = p_forwardingEnabled;
			state.SecondItem.Set(p_verificationToken);
			state.ThirdItem.Set(p_verificationStatus);
		}


		public int GetAttributeType()
		{
			return state.Slot;
		}

		public string GetIdentity()
		{
			return state.FirstItem.GetText();
		}

		public string GetSnsTopic()
		{
			return snsTopic.GetText();
		}

		public string GetBounceTopic()
		{
			return bounceTopic.GetText();
		}

		public bool GetForwardingEnabled()
		{
			return forwardingEnabled;
		}

		public string GetVerificationToken()
		{
			return state.SecondItem.GetText();
		}

		public string GetVerificationStatus()
		{
			return state.ThirdItem.GetText();
		}

		public void SetAttributeType(int p_objectType)
		{
			state.Slot = p_objectType;
		}

		public void SetIdentity(string p_key)
		{
			state.FirstItem.Set(p_key);
		}

		public void SetSnsTopic(string p_value)
		{
			snsTopic.Set(p_value);
		}

		public void SetBounceTopic(string p_value)
		{
			bounceTopic.Set(p_value);
		}

		public void SetForwardingEnabled(bool p_feedbackForwardingEnabled)
		{
			forwardingEnabled = p_feedbackForwardingEnabled;
		}

		public void SetVerificationToken(string p_value)
		{
			state.SecondItem.Set(p_value);
		}

		public void SetVerificationStatus(string p_value)
		{
			state.ThirdItem.Set(p_value);
		}

		public object Clone()
		{
			return (new IdentityAttributes(state.FirstItem.GetText(), state.Slot, snsTopic.GetText(), bounceTopic.GetText(), forwardingEnabled, state.SecondItem.GetText(), state.ThirdItem.GetText()));
		}
	}
}
