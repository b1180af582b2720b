/*
 * Keeps one selection among nine fixed setting keys, stored as an int in state.Count, next to two
 * text buffers, and converts between that selection and its key string in both directions.
 * MatchKeyState turns a name into one of the constants and records an unmatched name in the
 * secondary buffer. GetKey turns the current state back into the fixed key, or into the recorded
 * name when the state is None or any number outside 0 to 8. MatchKeyState does not change the
 * state, so GetKey can only give back an unmatched name after its None result has been stored with
 * SetState.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	#pragma warning disable
	internal sealed class ConnectionSettings3 : ICloneable
	{
		#region Private fields

		/// <summary>
		/// State value for a name that is not in the table. GetKey then returns the secondary
		/// buffer instead of a fixed key.
		/// </summary>
		public const int None = -1;
		public const int Credential = 0;
		public const int Principal = 1;
		public const int EndpointCreated = 2;
		public const int EndpointDeleted = 3;
		public const int EndpointUpdated = 4;
		public const int DeliveryFailure = 5;
		public const int SuccessRoleArn = 6;
		public const int FailureRoleArn = 7;
		public const int SampleRate = 8;
		public const string PlatformCredentialKey = "PlatformCredential";
		public const string PlatformPrincipalKey = "PlatformPrincipal";
		public const string EndpointCreatedKey = "EventEndpointCreated";
		public const string EndpointDeletedKey = "EventEndpointDeleted";
		public const string EndpointUpdatedKey = "EventEndpointUpdated";
		public const string DeliveryFailureKey = "EventDeliveryFailure";
		public const string SuccessRoleArnKey = "SuccessFeedbackRoleArn";
		public const string FailureRoleArnKey = "FailureFeedbackRoleArn";
		public const string SampleRateKey = "SuccessFeedbackSampleRate";

		TextBuffer2 primaryValue;
		TextBuffer2 secondaryValue;
		MacData.MacState state;
		#endregion

		#region Internal methods
		public ConnectionSettings3()
		{
			// State ends at 0, which is Credential, so a new instance's GetKey returns
			// "PlatformCredential" until SetState changes it.
			state = new MacData.MacState();
			primaryValue = new TextBuffer2();
			secondaryValue = new TextBuffer2();
			primaryValue.Reset();
			int obj = 0;
			state.Count = obj;
			secondaryValue.Reset();
		}

		public int GetState()
		{
			int result = (int)(state.Count);
			return result;
		}

		public string GetPrimary()
		{
			string result = (string)((object)(primaryValue.GetText()));
			return result;
		}

		public string GetSecondary()
		{
			string result = (string)(((object)secondaryValue.GetText()) as string);
			return result;
		}

		public void SetState(int value)
		{
			state.Count = value;
		}

		public void SetPrimary(string value)
		{
			primaryValue.Set(value);
		}

		public void SetSecondary(string value)
		{
			secondaryValue.Set(value);
		}

		/// <summary>
		/// Picks the key matching state.Count, for example 4 gives "EventEndpointUpdated". For -1,
		/// or for an unlisted value such as 9, both ends of the chain return the secondary buffer's
		/// text.
		/// </summary>
		public string GetKey()
		{
			string result = (string)(object)((state.Count == None ? (IEnumerable)secondaryValue.GetText() : state.Count == Credential ? PlatformCredentialKey : state.Count == Principal ? PlatformPrincipalKey : state.Count == EndpointCreated ? EndpointCreatedKey : state.Count == EndpointDeleted ? EndpointDeletedKey : state.Count == EndpointUpdated ? EndpointUpdatedKey : state.Count == DeliveryFailure ? DeliveryFailureKey : state.Count == SuccessRoleArn ? SuccessRoleArnKey : state.Count == FailureRoleArn ? FailureRoleArnKey : state.Count == SampleRate ? SampleRateKey : (IEnumerable)secondaryValue.GetText()));
			return result;
		}

		/// <summary>
		/// Loads name into a scratch buffer and calls dn on it with each key in table order. The
		/// constant of the first key for which dn is true is returned, so earlier keys win. With no
		/// hit the method returns None and copies name into the secondary buffer, leaving the state
		/// untouched.
		/// </summary>
		public int MatchKeyState(string name)
		{
			TextBuffer2 indexer = new TextBuffer2();
			indexer.Set(name);
			int result = (int)((indexer.dn(PlatformCredentialKey) ? Credential : indexer.dn(PlatformPrincipalKey) ? Principal : indexer.dn(EndpointCreatedKey) ? EndpointCreated : indexer.dn(EndpointDeletedKey) ? EndpointDeleted : indexer.dn(EndpointUpdatedKey) ? EndpointUpdated : indexer.dn(DeliveryFailureKey) ? DeliveryFailure : indexer.dn(SuccessRoleArnKey) ? SuccessRoleArn : indexer.dn(FailureRoleArnKey) ? FailureRoleArn : indexer.dn(SampleRateKey) ? SampleRate : None));
			if (result == None)
				secondaryValue.Set(name);
			return result;
		}

		public Object Clone()
		{
			// MemberwiseClone copies fields shallowly, so any reference-typed field is shared by
			// the original and the clone.
			object result = (Object)(this.MemberwiseClone());
			return result;
		}
		#endregion
	}

	#pragma warning restore
}
