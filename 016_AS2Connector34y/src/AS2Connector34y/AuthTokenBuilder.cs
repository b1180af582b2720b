/*
 * Abstract base for token builders: each subclass builds a token from user, password and value,
 * and SetLimit stores a limit that subclasses check against -1.
 */
using System;
using System.Security.Cryptography;


namespace AS2Connector34y
{
	internal abstract class AuthTokenBuilder 
	{
		protected AuthTokenBuilder() {
		}

		public void SetLimit(int aValue) {
			limit = aValue;
		}

		protected internal int limit = -1;

		public abstract String BuildToken(String aUser, String aPassword, String aValue);

        internal sealed class HashState {
            internal HashAlgorithm Hasher;
            internal bool IsEnabled;

            internal HashState() {
            }
        }

    }
}
