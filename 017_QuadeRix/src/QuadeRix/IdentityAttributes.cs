using System;

namespace QuadeRix
{
	/// <summary>
	/// One identity with its attribute type. Notification fields and verification fields share this
	/// class, and the ones that do not apply stay empty.
	/// </summary>
	internal sealed class IdentityAttributes : ICloneable
	{
		private global::MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState state;
		private TextBuffer2 snsTopic;
		private TextBuffer2 bounceTopic;
		private bool forwardingEnabled;

		public IdentityAttributes()
		{
			state = new global::MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState();
			state.FirstItem = new TextBuffer2();
			snsTopic = new TextBuffer2();
			bounceTopic = new TextBuffer2();
			state.SecondItem = new TextBuffer2();
			state.ThirdItem = new TextBuffer2();
			state.FirstItem.L("");
			state.Slot = 0;
			snsTopic.L("");
			bounceTopic.L("");
			forwardingEnabled = false;
			state.SecondItem.L("");
			state.ThirdItem.L("");
		}

		/// <summary>
		/// Used by Clone to copy every field. The argument order must match the one Clone passes.
		/// </summary>
		public IdentityAttributes(string p_identity, int p_attributeType, string p_snsTopic, string p_bounceTopic, bool p_forwardingEnabled, string p_verificationToken, string p_verificationStatus)
		{
			state = new global::MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState();
			state.FirstItem = new TextBuffer2();
			snsTopic = new TextBuffer2();
			bounceTopic = new TextBuffer2();
			state.SecondItem = new TextBuffer2();
			state.ThirdItem = new TextBuffer2();
			state.FirstItem.L(p_identity);
			state.Slot = p_attributeType;
			snsTopic.L(p_snsTopic);
			bounceTopic.L(p_bounceTopic);
			forwardingEnabled = p_forwardingEnabled;
			state.SecondItem.L(p_verificationToken);
			state.ThirdItem.L(p_verificationStatus);
		}


		public int GetAttributeType()
		{
			return state.Slot;
		}

		public string GetIdentity()
		{
			return state.FirstItem.y();
		}

		public string GetSnsTopic()
		{
			return snsTopic.y();
		}

		public string GetBounceTopic()
		{
			return bounceTopic.y();
		}

		public bool GetForwardingEnabled()
		{
			return forwardingEnabled;
		}

		public string GetVerificationToken()
		{
			return state.SecondItem.y();
		}

		public string GetVerificationStatus()
		{
			return state.ThirdItem.y();
		}

		public void SetAttributeType(int p_objectType)
		{
			state.Slot = p_objectType;
		}

		public void SetIdentity(string p_key)
		{
			state.FirstItem.L(p_key);
		}

		public void SetSnsTopic(string p_value)
		{
			snsTopic.L(p_value);
		}

		public void SetBounceTopic(string p_value)
		{
			bounceTopic.L(p_value);
		}

		public void SetForwardingEnabled(bool p_feedbackForwardingEnabled)
		{
			forwardingEnabled = p_feedbackForwardingEnabled;
		}

		public void SetVerificationToken(string p_value)
		{
			state.SecondItem.L(p_value);
		}

		public void SetVerificationStatus(string p_value)
		{
			state.ThirdItem.L(p_value);
		}

		/// <summary>
		/// Copies the text values into new buffers, so the clone does not share buffers with this
		/// instance.
		/// </summary>
		public object Clone()
		{
			return (new IdentityAttributes(state.FirstItem.y(), state.Slot, snsTopic.y(), bounceTopic.y(), forwardingEnabled, state.SecondItem.y(), state.ThirdItem.y()));
		}
	}
}
