/*
 * Maps SSH cipher and MAC algorithm names to byte sizes (IV length, key length and MAC length)
 * through three independent static methods that share no state. Each method tests the name against
 * groups of known names in a fixed order and returns the size of the first group that matches.
 * Most names are checked with TextHelper2.Matches and a few with string.Equals. A name that
 * matches no group raises ConnectionException with code 1005 and a message quoting the name, so
 * callers get an exception, never a default size.
 */
namespace QuadeRix
{
	internal sealed class CipherSizeResolver
	{
	    #region Public Methods
	
	    /// <summary>
	    /// Returns the IV length in bytes: the block size for the block ciphers, 0 for the arcfour
	    /// stream ciphers and 12 for the GCM names. For example, "3des-ctr" fails the AES group,
	    /// matches the second group and gives 8.
	    /// </summary>
	    public static int GetIvSize(string name)
	    {
		    int size;
		    bool matched = TextHelper2.Matches<string, string>(name, "aes256-cbc", 6, 49) || TextHelper2.Matches<string, string>(name, "aes256-ctr", 738, 725) || TextHelper2.Matches<string, string>(name, "aes192-cbc", 378, 333) || TextHelper2.Matches<string, string>(name, "aes192-ctr", 242, 197) || TextHelper2.Matches<string, string>(name, "aes128-cbc", 520, 575) || TextHelper2.Matches<string, string>(name, "aes128-ctr", 37, 18);
		    if (matched)
		    {
			    size = 16;
		    }
		    else
		    {
			    matched = TextHelper2.Matches<string, string>(name, "3des-cbc", 799, 808) || TextHelper2.Matches<string, string>(name, "3des-ctr", 536, 559);
			    if (matched)
			    {
				    size = 8;
			    }
			    else
			    {
				    matched = TextHelper2.Matches<string, string>(name, "cast128-cbc", 537, 558);
				    if (matched)
				    {
					    size = 8;
				    }
				    else
				    {
					    matched = TextHelper2.Matches<string, string>(name, "blowfish-cbc", 621, 602);
					    if (matched)
					    {
						    size = 8;
					    }
					    else
					    {
						    matched = TextHelper2.Matches<string, string>(name, "arcfour", 558, 537) || TextHelper2.Matches<string, string>(name, "arcfour128", 151, 160) || TextHelper2.Matches<string, string>(name, "arcfour256", 252, 203);
						    if (matched)
						    {
							    // The arcfour names take no IV, so callers receive 0 rather than
							    // an exception and must accept a zero-length IV.
							    size = 0;
						    }
						    else
						    {
							    // The GCM names are compared with string.Equals, an exact,
							    // case-sensitive ordinal match.
							    matched = name.Equals("aes128-gcm@openssh.com") || name.Equals("aes256-gcm@openssh.com"); 
							    if (matched)
							    {
								    size = 12;
							    }
							    else
							    {
								    string message = "Cipher algorithm \"" + name + "\" not supported."; 
								    throw new ConnectionException(1005, message);
							    }
						    }
					    }
				    }
			    }
		    }
		    return size;
	    }
	
	    /// <summary>
	    /// Returns the key length in bytes. For AES it follows the bit count in the name:
	    /// "aes192-ctr" gives 192 / 8 = 24. 3des also gives 24, and cast128, blowfish, arcfour and
	    /// arcfour128 give 16.
	    /// </summary>
	    public static int GetKeySize(string name)
	    {
		    int size;
		    bool matched = TextHelper2.Matches<string, string>(name, "aes256-cbc", 884, 835) || TextHelper2.Matches<string, string>(name, "aes256-ctr", 325, 370) || TextHelper2.Matches<string, string>(name, "aes256-gcm@openssh.com", 374, 321);
		    if (matched)
		    {
			    size = 32;
		    }
		    else
		    {
			    matched = TextHelper2.Matches<string, string>(name, "aes192-cbc", 850, 869) || TextHelper2.Matches<string, string>(name, "aes192-ctr", 898, 949);
			    if (matched)
			    {
				    size = 24;
			    }
			    else
			    {
				    matched = TextHelper2.Matches<string, string>(name, "aes128-cbc", 788, 803) || TextHelper2.Matches<string, string>(name, "aes128-ctr", 371, 324) || TextHelper2.Matches<string, string>(name, "aes128-gcm@openssh.com", 235, 220);
				    if (matched)
				    {
					    size = 16;
				    }
				    else
				    {
					    matched = TextHelper2.Matches<string, string>(name, "3des-cbc", 452, 499) || TextHelper2.Matches<string, string>(name, "3des-ctr", 179, 132);
					    if (matched)
					    {
						    size = 24;
					    }
					    else
					    {
						    matched = TextHelper2.Matches<string, string>(name, "cast128-cbc", 995, 980);
						    if (matched)
						    {
							    size = 16;
						    }
						    else
						    {
							    matched = TextHelper2.Matches<string, string>(name, "blowfish-cbc", 657, 678);
							    if (matched)
							    {
								    size = 16;
							    }
							    else
							    {
								    // Plain "arcfour" and "arcfour128" share the 16-byte key;
								    // "arcfour256" is checked separately below and gives 32 bytes.
								    matched = TextHelper2.Matches<string, string>(name, "arcfour", 454, 497) || name.Equals("arcfour128");
								    if (matched)
								    {
									    size = 16;
								    }
								    else
								    {
									    matched = name.Equals("arcfour256");
									    if (matched)
									    {
										    size = 32;	
									    }
									    else
									    {
										    string message = "Cipher algorithm \"" + name + "\" not supported."; 
										    throw new ConnectionException(1005, message);
									    }
								    }
							    }
						    }
					    }
				    }
			    }
		    }
		    return size;
	    }
	
	    /// <summary>
	    /// Returns the MAC length in bytes, and shortened affects only hmac-sha1. For example,
	    /// "hmac-sha1" gives 20, or 16 when shortened is true, while "hmac-sha2-512" gives 64
	    /// either way.
	    /// </summary>
	    public static int GetMacSize(string name, bool shortened)
	    {
		    int size;
		    bool matched = TextHelper2.Matches<string, string>(name, "hmac-sha1", 765, 709);
		    if (matched)
		    {
			    size = shortened ? 16 : 20;
		    }
		    else
		    {
			    matched = TextHelper2.Matches<string, string>(name, "hmac-md5", 66, 122);
			    if (matched)
			    {
				    size = 16;	
			    }
			    else
			    {
				    matched = TextHelper2.Matches<string, string>(name, "hmac-sha2-256", 35, 27);
				    if (matched)
				    {
					    size = 32;
				    }
				    else
				    {
					    matched = TextHelper2.Matches<string, string>(name, "hmac-sha2-512", 820, 780);
					    if (matched)
					    {
						    size = 64;
					    }
					    else
					    {
						    matched = TextHelper2.Matches<string, string>(name, "hmac-ripemd160", 1001, 977);
						    if (matched)
						    {
							    size = 20;	
						    }
						    else
						    {
							    // Same error code 1005 as the cipher methods, but the message
							    // names the text as an HMAC algorithm.
							    string message = "HMAC algorithm \"" + name + "\" not supported."; 
							    throw new ConnectionException(1005, message);
						    }
					    }
				    }
				}
		    }
		    return size;
	    }
	    #endregion
	}
}
