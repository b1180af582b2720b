/*
 * Holds the SSH message numbers, algorithm name strings and Diffie-Hellman prime tables used
 * during connection setup, along with helpers that turn them into negotiation lists. The Get*
 * methods build the locally allowed list for each algorithm kind, and ciphers, MACs and public
 * keys depend on what CryptoProvider.GetActiveProvider() reports. The Parse* methods split a
 * comma-separated string and pass it to the matching Filter* method. Each Filter* method keeps
 * only requested names that appear in the allowed list and throws ConnectionException 1005 when
 * none remain. The GSS methods map a bit mask of techniques to object identifier strings and
 * choose a mechanism from a peer packet. All state is static, and static fields are initialized in
 * declaration order.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	#region SshConstants
	/// <summary>
	/// Various constants that are used during SSH connection setup.
	/// </summary>
	internal sealed class SshAlgorithmNames
	{
		#region SSH Message Numbers
		// Transport layer protocol:
		public const byte SshMsgDisconnect				= 1;
		/// <summary>
		/// These message numbers are declared as byte, so every value in this block must fit in 0
		/// to 255.
		/// </summary>
		public const byte SshMsgIgnore					= 2;
		public const byte SshMsgUnimplemented			= 3;
		public const byte SshMsgDebug					= 4;
		public const byte SshMsgServiceRequest			= 5;
		public const byte SshMsgServiceAccept			= 6;

		// Disconnect reasons
		public const int OptionOne						= 1;
		/// <summary>
		/// Unlike the message numbers around them, these are int and run from 1 to 15 without gaps.
		/// </summary>
		public const int OptionTwo						= 2;
		public const int OptionThree					= 3;
		public const int OptionFour						= 4;
		public const int OptionFive						= 5;
		public const int OptionSix						= 6;
		public const int OptionSeven					= 7;
		public const int OptionEight					= 8;
		public const int OptionNine						= 9;
		public const int OptionTen						= 10;
		public const int OptionEleven					= 11;
		public const int OptionTwelve					= 12;
		public const int OptionThirteen					= 13;
		public const int OptionFourteen					= 14;
		public const int OptionFifteen					= 15;

		public const byte SshMsgKexInit				= 20;
		public const byte SshMsgNewKeys				= 21;

		// Key exchange
		public const byte SshMsgKexdhInit			= 30;
		/// <summary>
		/// Several key exchange constants share a number. SshMsgKexdhInit, SshMsgKexGexRequestOld
		/// and SshMsgKexEcdhInit are all 30, and 31, 33 and 34 are also reused. A received byte
		/// alone therefore cannot tell them apart, and code reading one must already know which
		/// exchange is running.
		/// </summary>
		public const byte SshMsgKexdhReply			= 31;
		public const byte SshMsgKexGexRequestOld	= 30;
		public const byte SshMsgKexGexGroup			= 31;
		public const byte SshMsgKexGexInit			= 32;
		public const byte SshMsgKexGexReply			= 33;
		public const byte SshMsgKexGexRequest		= 34;
		public const byte SshMsgKexRsaPubKey		= 40;
		public const byte SshMsgKexRsaSecret		= 41;
		public const byte SshMsgKexEcdhInit			= 30;
		public const byte SshMsgKexEcdhReply		= 34;
		public const byte SshMsgKexGroupInit		= 31;
		public const byte SshMsgKexGroupReply		= 32;
		public const byte SshMsgKexGroupExtra		= 33;

		// User authentication
		public const byte SshMsgUserauthRequest		= 50;
		/// <summary>
		/// SshMsgUserauthPkOk, SshMsgUserauthPasswdChangeReq, SshMsgUserauthInfoRequest and
		/// SshMsgUserauthPasswdChange all share 60, and the two info response/answer constants
		/// share 61. A handler must choose the meaning from the authentication method in use.
		/// </summary>
		public const byte SshMsgUserauthFailure		= 51;
		public const byte SshMsgUserauthSuccess		= 52;
		public const byte SshMsgUserauthBanner		= 53;
		public const byte SshMsgUserauthPkOk		= 60;
		public const byte SshMsgUserauthPasswdChangeReq	= 60;
		public const byte SshMsgUserauthInfoRequest	= 60;
		public const byte SshMsgUserauthInfoResponse = 61;
		public const byte SshMsgUserauthPasswdChange = 60;
		public const byte SshMsgUserauthInfoAnswer	= 61;
		public const byte SshMsgUserauthGssapiResponse = 63;
		public const byte SshMsgUserauthGssapiToken	= 64;
		public const byte SshMsgUserauthGssapiExchangeComplete = 65;
		public const byte SshMsgUserauthGssapiError	= 66;

		// Connection protocol:
		// Channel notification
		public const byte SshMsgGlobalRequest		= 80;
		public const byte SshMsgRequestSuccess		= 81;
		public const byte SshMsgRequestFailure		= 82;

		// Channel related messages

		public const byte SshMsgChannelOpen			= 90;
		/// <summary>
		/// The channel messages form one unbroken block from 90 to 100.
		/// </summary>
		public const byte SshMsgChannelOpenConfirmation = 91;
		public const byte SshMsgChannelOpenFailure	= 92;
		public const byte SshMsgChannelWindowAdjust	= 93;
		public const byte SshMsgChannelData			= 94;
		public const byte SshMsgChannelExtendedData	= 95;
		public const byte SshMsgChannelEof			= 96;
		public const byte SshMsgChannelClose		= 97;
		public const byte SshMsgChannelRequest		= 98;
		public const byte SshMsgChannelSuccess		= 99;
		public const byte SshMsgChannelFailure		= 100; 

		#endregion

		#region Connection layer constants

		/// <summary>
		/// LevelOne and LevelOneAlt hold the same value 1, so comparing against either gives the
		/// same result.
		/// </summary>
		public const int LevelOne						= 1;
		public const int LevelOneAlt					= 1;
		public const int LevelTwo						= 2;
		public const int LevelThree						= 3;
		public const int LevelFour						= 4;

		#endregion

		#region Group constants

		/// <summary>
		/// Group names become the middle part of the key exchange names built by BuildKexName and
		/// BuildGssKexName below.
		/// </summary>
		public const string DhGroup1Name								= "group1";
		public const int DhGroup1KeySize = 1024;
		/// <summary>
		/// The prime is stored as hexadecimal text in 16-digit pieces. Every piece is a literal, so
		/// the concatenation happens at compile time and the field can stay const. It is the first
		/// entry of DhGexPrimes, paired with 1024 in DhGroupKeySizes.
		/// </summary>
		public const string DhGroup1Prime							= "FFFFFFFFFFFFFFFF" + "C90FDAA22168C234" +
			"C4C6628B80DC1CD1" +
			"29024E088A67CC74" +
			"020BBEA63B139B22" +
			"514A08798E3404DD" +
			"EF9519B3CD3A431B" +
			"302B0A6DF25F1437" +
			"4FE1356D6D51C245" +
			"E485B576625E7EC6" +
			"F44C42E9A637ED6B" +
			"0BFF5CB6F406B7ED" +
			"EE386BFB5A899FA5" +
			"AE9F24117C4B1FE6" +
			"49286651ECE65381" +
			"FFFFFFFFFFFFFFFF";

		public const string DhGroup14Name								= "group14";

		// Group14 as defined in http://tools.ietf.org/html/rfc3526#section-3
		public const int DhGroup14KeySize = 2048;
		/// <summary>
		/// This is the third entry of DhGexPrimes, matching 2048 in DhGroupKeySizes and
		/// DhGroup14KeySize.
		/// </summary>
		public const string DhGroup14Prime								= "FFFFFFFFFFFFFFFF" + "C90FDAA22168C234" +
			"C4C6628B80DC1CD1" +
			"29024E088A67CC74" +
			"020BBEA63B139B22" +
			"514A08798E3404DD" +
			"EF9519B3CD3A431B" +
			"302B0A6DF25F1437" +
			"4FE1356D6D51C245" +
			"E485B576625E7EC6" +
			"F44C42E9A637ED6B" +
			"0BFF5CB6F406B7ED" +
			"EE386BFB5A899FA5" +
			"AE9F24117C4B1FE6" +
			"49286651ECE45B3D" +
			"C2007CB8A163BF05" +
			"98DA48361C55D39A" +
			"69163FA8FD24CF5F" +
			"83655D23DCA3AD96" +
			"1C62F356208552BB" +
			"9ED529077096966D" +
			"670C354E4ABC9804" +
			"F1746C08CA18217C" +
			"32905E462E36CE3B" +
			"E39E772C180E8603" +
			"9B2783A2EC07A28F" +
			"B5C55DF06F4C52C9" +
			"DE2BCBF695581718" +
			"3995497CEA956AE5" +
			"15D2261898FA0510" +
			"15728E5A8AACAA68" +
			"FFFFFFFFFFFFFFFF";

		/// <summary>
		/// Combined with the hash names, this produces the two diffie-hellman-group-exchange names
		/// that IsGroupExchangeKex recognises.
		/// </summary>
		public const string GroupExchangeName							= "group-exchange";

		#endregion

		#region Hash constants

		/// <summary>
		/// Hash names form the suffix of key exchange names. For example, BuildKexName("group14",
		/// "sha1") gives "diffie-hellman-group14-sha1".
		/// </summary>
		public const string Sha1Name								= "sha1";
		public const string Sha256Name								= "sha256";
		public const string Md5Name									= "md5";

		// Oid's
		public const string KerberosOid							= "1.2.840.113554.1.2.2";
		/// <summary>
		/// GetGssApiMechanisms, GetGssMechanismName and NegotiateGssMechanism compare against the
		/// same OID text as a separate literal, so changing this constant alone does not change
		/// their behaviour.
		/// </summary>
		public const string NtlmOid						= "1.3.6.1.4.1.311.2.2.10";
		#endregion

		#region Cipher constants

		/// <summary>
		/// "none" is the first entry returned by GetCipherAlgorithms, GetCompressionAlgorithms and
		/// GetMacAlgorithms, and FilterAlgorithms depends on that position when it is given an
		/// empty request.
		/// </summary>
		public const string NoneName								= "none";

		public const string Aes256CbcName							= "aes256-cbc";
		public const string Aes192CbcName							= "aes192-cbc";
		public const string Aes128CbcName							= "aes128-cbc";
		public const string TripleDesCbcName							= "3des-cbc";
		public const string Aes256CtrName						= "aes256-ctr";
		public const string Aes192CtrName						= "aes192-ctr";
		public const string Aes128CtrName						= "aes128-ctr";
		public const string TripleDesCtrName						= "3des-ctr";
		public const string Cast128CbcName						= "cast128-cbc";
		public const string BlowfishCbcName						= "blowfish-cbc";
		public const string ArcfourName						= "arcfour";
		public const string Arcfour128Name					= "arcfour128";
		public const string Arcfour256Name					= "arcfour256";

		public const string Aes128GcmName						= "aes128-gcm@openssh.com";
		public const string Aes256GcmName						= "aes256-gcm@openssh.com";

		#endregion

		#region Compression algorithm constants
		public const string ZlibName								= "zlib";
		/// <summary>
		/// GetCompressionAlgorithms offers this name, but it is not in the CompressionAlgorithms
		/// array.
		/// </summary>
		public const string ZlibOpenSshName								= "zlib@openssh.com";
		#endregion

		#region Hmac identifiers
		/// <summary>
		/// Each HMAC comes in a full form and a "-96" form. GetMacAlgorithms adds both forms
		/// together when the provider supports the underlying keyed hash.
		/// </summary>
		public const string HmacSha1Name							= "hmac-sha1";
		public const string HmacSha1_96Name							= "hmac-sha1-96";
		public const string HmacMd5Name								= "hmac-md5";
		public const string HmacMd5_96Name							= "hmac-md5-96";
		public const string HmacSha256Name							= "hmac-sha2-256";
		public const string HmacSha256_96Name						= "hmac-sha2-256-96";
		public const string HmacSha512Name							= "hmac-sha2-512";
		public const string HmacSha512_96Name						= "hmac-sha2-512-96";
		public const string HmacRipemd160Name						= "hmac-ripemd160";
		public const string HmacRipemd160_96Name						= "hmac-ripemd160-96";

		#endregion

		#region Public Key related constants

		/// <summary>
		/// GetPublicKeyAlgorithms adds SshRsaCertName alongside ssh-rsa whenever RSA is supported,
		/// although the PublicKeyAlgorithms array does not contain it.
		/// </summary>
		public const string SshRsaName								= "ssh-rsa";
		public const string SshDssName								= "ssh-dss";

		// open ssh types
		public const string SshRsaCertName						= "ssh-rsa-cert-v01@openssh.com";

		#endregion

		#region Predfined Diffie-Hellman groups

		/// <summary>
		/// NormalizeDhKeySize uses these bounds: a size outside 1024 to 8192 falls back to
		/// DefaultDhKeySize.
		/// </summary>
		public const int MinDhGroupKeySize = 1024;
		public const int MaxDhKeySize = 8192;
		public const int DefaultDhKeySize = 1024;

		/// <summary>
		/// The group exchange primes are hexadecimal text split into rows. Each one sits in
		/// DhGexPrimes at the same position as its size in DhGroupKeySizes.
		/// </summary>
		public const string DhGexPrime1536 =
			"DF09936D6567325CD4EDE975CB3B9BFFB26C5EC31A71ABA0931BE89AEEB81A53"+
			"1708540B7EA03875E5DF4935ED021F3955D5C941BB682DBDA5425F4EF84DD1F4"+
			"2C6DCC5E313D64DE5B658682A51785102358771DDB6C2B86079C3D0A4EB0DA14"+
			"9E7B2CAC0AC254FFBCD82DF11D74A4E0BBE3FA0AD0675B8A3C6E794E943B7F37"+
			"99BA8C0F80D602F85D3032D206A96EB16DAFD2C036F8D4F3DA1CCDB2178F08BD"+
			"851D7BB1C2E964F48F91B2546916E76A80D8E16F700E1FC194308DD6AF5B1533";

		public const string DhGexPrime3072 =
			"D3230D237572ECE9F92358715EBAC3A4D89F2D6B4DC39F056450263BEF1665FB"+
			"D7B93916ABC867B7064802159D273C7EB01C5F9281A3D6DCCB7CF997D385998E"+
			"C0E1FA3319AFE771A90ADBACEB414A020630D7C7F161FAFEC6C9FC06D3205C71"+
			"2AAE8848A1B2C21DFF301C7FFC0B75D13F060A313C32AFEEAF1493F641760EBE"+
			"F38829B3371699D2A3264D0ECEB4E5C19581ED8C57699F559B9828BBFE147952"+
			"E289F0E171C9C60335DD2F492CB409A4DB97BDF86E2DBA605064DB040A3DF567"+
			"8E24F66718CA115C95C892FF7AEDFAABC2E6414716298CEC1A604270FEADF191"+
			"B7C8A59C238C395A65442C0B963BF83025BED3951A271B7440EC7687C31DE633"+
			"55DA7FEAC15DC962C7BF7614EB59B077B9889AD8703DFE98AC99615B722A0ABE"+
			"89956D1058E025C7733420CB51D7E1608EFF2C0A30C9A5EB77CCA02C6B00CE78"+
			"1B172001C6C458630890062E27CE307D513A7686A69D1D548DE8334B13136D9E"+
			"842A5E17FD67522C93823E03F08AEE8024AF5D88B2EE01D4D9980084F01CBFBB";

		public const string DhGexPrime4096 =
			"DA110847314B537539F2A20681212A0B2ED264BF1F2595B817CC516D5AA42115"+
			"85948B248F77277B11AB206738C71B5FB2FCC4041927B40B985282795A89EF66"+
			"BDB111E1D07D790AC487DA5841B66FC407ED5DD8612703136422C442139C1204"+
			"0CE776FEB6C8B59B95408F31FB50073AD54B03F97113E61BE577E76D13AA971B"+
			"A82CEE621C31C4770A7E076245A16689A9FE3E9190FB617FB330AA70AAC623B4"+
			"47D1858C24993D486C2B9A3C63FFCB3F230E7185F163C1EED434C24EE11EAC5B"+
			"2369FEAF790523BD8BF7E8F9C87467ED6C89E5596974DCA6960E537259EA3AA5"+
			"87BF5198B26CE37638BC57012851903BB4CC0E2A28EC741EECB6220556EC5C11"+
			"8AE0142E5374AE2A3D1CEF165C09C0988A37877BCA6BBCAE28D52DA6701BF077"+
			"307195C3618D4CAC58DDF64B6A8C2BF8E2FDCC0840973A8ED1F8413689BE05EA"+
			"54AB6CD30464F94DD926D8CEC6B56704F534C6D8329A27ECAD9836721BC0C283"+
			"E63CDA54FCEA851C0203E747BB02B75C92036928EFC201FFCBB747A2E093CCED"+
			"157C3C3F74258D5607B6B8AA330DECCF42A73A6F81D300BAFCA921BAFF635DFC"+
			"90824938F7454B258C1967FF90C1D828E028F9FA86AA7B287A87EC750EDCECEE"+
			"EC223EAEA78511CB3C0130043950478737FDF6D56EA2B705D5E4C57701E955A9"+
			"C862DBCAF36D0624D2F2C20616AA3E0478A4A722BBA577BC02578EE58DD7278B";
		public const string DhGexPrime6144 =
			"E95A4131F86234D27EE1E51791599559EEDB618912E4FE36B81B80CDA4D49795"+
			"9DBFAEE929317A66BE64A328BAB6183EA5A5CBB3581490B4B613B225ADD00EFD"+
			"38540356E0F4716229CDDB260283AF044FDAF1EF9248BB0CE9031C117CF15D32"+
			"59B3E7B0301CA1AAC91AFA7A57CCDEED2DA4EFC2DBC7A9FC53BB4D3CB2D57D20"+
			"9D5DDEF25DE14F8226404296BD504EC14F6340F0AA2A1A943B9552C4B91D3EB4"+
			"8C08A13671C36EE5042857625DD2CB58965C0975EB775057FF82BC2B8B69D0BF"+
			"26E2F80115B3E1A984D1D73D9D02AD69C3A1AF90EC915DE6FC9F574BD755B2EF"+
			"6BBE62F3717E128DC797A06FE35C1C28CED57A0F64F61A4439ACFE7A7B95A1A9"+
			"48417A5B8B69916A32989B00E2C3FB7C74139A4DA9E533C439E59FC7C4F90780"+
			"D2BBCDF012C499C15A1E0B5C318F84FB17DF97AB3EC356FD0072CFA3884EFBED"+
			"319009DE6DBF2A5C7C87A93DEB04CCD9147EF8C9BEC2FD713793E4F0BF8C4EFC"+
			"EBFBF95D555E523AB5D742808C4E425979A1C216C8CB2B42C7715B8CA5907E84"+
			"E6FBC35DA7BFBFC892870B659C882C6E3697E0DCC6C24771F26D51A890786DA5"+
			"16DBC2D161680B134F1715B32F734E667650398EC2241AF78877BB3D61D83D01"+
			"58DDE894862EE6E1BEE278724EA7B34C74F0A5D6B7F79F1322E20AD5757E11D9"+
			"AC31BFE27C56ABB23A275130533433DC41DDBA1081E3A018E0D0B55DF33ECAE1"+
			"04909DC74F1CA2256CFD423A859B0AC2112A0AE684396C0029AD07D0D30AC84F"+
			"FD2C2E80B74DE29310FCAFE7D0CB8864729B6FD1F86052D7DD9A9CB085A18625"+
			"9A67C175B3F81C5DA19AFED1BF9C5C07F40A29ED47ED4F1C7DE878B8411E3239"+
			"ED15AC0E4CCC1D7F8842E9FD9C989F301E2689F800C3D14A38810906A36EEA34"+
			"207014E99C843C599D56FCFBC14278A2A009C13B6E4AC7460B54D2C7EF38D72A"+
			"C450540097D2AF609D3FFF874D14582FA8FF21027DEC92844BD22A9A7EC14C66"+
			"BCC8DB1E058B95AF87ACB60A5725767A76C9185744E483BCCD9278ED9FF15A04"+
			"061D0F6E32D98B6853A39AA498673C7DD012982B1913B3C3CE2C7080E809C413";

		public const string DhGexPrime8192 =
			"D2D64D8CC6FDFA9897C8AE805EA7CB972D7A10F5A268EB5B33B0CCE2C75E4803"+
			"65A49070185D8B316872BAF0F3AAF94498A8E0007A13D574C905441F19D4B0D5"+
			"5A83E2A70C09F7B3E353DEA76F5FEB4191E31F4A52D0BC643B9FD1959BDF8B99"+
			"C13F245B5D9E8589D6C18A844814486F25A8E189B964A9E72675DDE4D759C901"+
			"C09F7C24CB3E939B54D2009AE9331446C1EDE5FA9D0A33B36F6A6C9B55E956A9"+
			"4169FBE9C1A24EC9A3E497371F4131F2B1E4FB25A1BB27B23A6661155F37C6EC"+
			"913E5CB207AD894C2319852C556CA040C6B72DE6E913BCF419E5914507119F77"+
			"1206FAB25B1D6BAD57AFEAF74D807CC576549CD979B0AAC13F5D2B637CCF4A54"+
			"D2D903A4B29C16B9E8BEE8AD6200D24E4E3E97EB25B2DD13C31AE2A4F27D6EFB"+
			"FA113F9334F92204FCFFCAA5EBDCCBA986C5B6E665FE71D6654ACA3C8051424"+
			"133597FD65A18BB2AA24FFDD8B09A8758D984E09BE1F55B16A37B36B058295B1"+
			"E9942A89D386D4B4DB58C516429248052D97DE42BFC32AB14F13D7F963E86867"+
			"B8B7245062061C9F315EA94C38FCC0E118373BEFC41D1004CF0FA6D951E20BAC"+
			"5D2C15F5796163469B88A75FE5F5D2C69C949DA47DAC75D22869F37FAB249079"+
			"1FA5A5854360EAA13701CEE40EC371797272A12746ABA9CB303224B82F8CCE3F"+
			"62C0D3EA0D62BF3B2C387E015B1A96A4C4A2A73ADA521B0536B81A536A5119EC"+
			"559D524BA7F2B25A094A164A4EEBB8ADA886DCBA9647FC4D2D4A91BA0DB32805"+
			"EDA75B61E09F44BC49862D70B8F28C8E630CD6F0DF245535D79DCD75ECBDE51B"+
			"29AA6DD3F59736E5028E3AB1E75CFCDA1FF9E6F8D52027A4BC218FC9A9E660BF"+
			"7EB14D300F4199C04B24725405AFA6535DF0837FEF33C0F8B57B9BDFFB1D956E"+
			"7B40E822FF40603FB5417523B115FE5864094001CEF2526395C19532F153C463"+
			"0B95E9835FAC985E1C9DF62188DBA12D5B8BEEB414FFD90AFEDF8F986DF33EF5"+
			"BC7F7C16ACDC4D40A00822CE17A9724066EED89127195BB9D037CB7FB74AA717"+
			"8A1A4CBECC5D9F67747AA74156C70E54BABA8641A55B93637385A0D1D56E5220"+
			"867B5A11ED44CFC405AC238DC39690A966A2DE238FFA1E3B3C859D988DE14916"+
			"C32AB2A2CB35C57F3609C34F1E8E4B5FAC2F446E0EB78CFD64DD7A3570677D37"+
			"3E8FEC6FF47D5471577D92F22B115D03F302C8CD1A43FCDCEBBA823EE942D773"+
			"3FF7F78672BEAACCEA279744CC14D60E3912E81A14421989CF5B2C10FD1CDB6C"+
			"A95E2CA8C574AA6C4F3856602A0D32A9978697752878C0DCB50EF5463EE61C83"+
			"F776AB9D8098755AF00D2972D3E5E502C39A9CE52C8588472C1D3242CA658290"+
			"F472D48CB0876752643C2F63CFEB66DF6E93C8BE2404DFA10AB3D8EEF214C371"+
			"DC0EC29755C086574B1AA92A892B517F6E01056DD5EFEB2437E23100E4A4C3B0B";

		/// <summary>
		/// PathSeparatorChar is a mutable static. DefaultKeyDirectory copies its value once during
		/// type initialization, so assigning a new separator later does not change
		/// DefaultKeyDirectory.
		/// </summary>
		public static char PathSeparatorChar = '/';

		public static string DefaultKeyDirectory						= "" + PathSeparatorChar;

		/// <summary>
		/// Static initializers run in textual order, so these names are built before the arrays
		/// below read them. Moving the arrays above these fields would leave null entries in them.
		/// </summary>
		public static string DiffieHellmanGroup1Sha1Kex				= BuildKexName(DhGroup1Name, Sha1Name);
		public static string DiffieHellmanGroup14Sha1Kex				= BuildKexName(DhGroup14Name, Sha1Name);
		public static string GroupExchangeSha1Kex			= BuildKexName(GroupExchangeName, Sha1Name);
		public static string GroupExchangeSha256Kex			= BuildKexName(GroupExchangeName, Sha256Name);

		/// <summary>
		/// GSS names append text derived from the encoded Kerberos OID, so they read
		/// "gss-group1-sha1-" or "gss-group14-sha1-" followed by that text.
		/// </summary>
		public static string GssGroup1Sha1Kex			= BuildGssKexName(DhGroup1Name, Sha1Name, KerberosOid);
		public static string GssGroup14Sha1Kex			= BuildGssKexName(DhGroup14Name, Sha1Name, KerberosOid);

		#endregion

		#region Arrays

		/// <summary>
		/// This array lists group exchange with sha256 before sha1, whereas
		/// GetKeyExchangeAlgorithms lists sha1 first.
		/// </summary>
		public static string[] KeyExchangeAlgorithms = new string[]
		{
			SshAlgorithmNames.DiffieHellmanGroup14Sha1Kex,
			SshAlgorithmNames.DiffieHellmanGroup1Sha1Kex,
			SshAlgorithmNames.GroupExchangeSha256Kex,
			SshAlgorithmNames.GroupExchangeSha1Kex
		};

		/// <summary>
		/// FilterCipherAlgorithms falls back to this array when given no list, so in that case its
		/// order sets the result order: CTR modes first, then CBC, then older ciphers, and GCM
		/// last. It does not include "none".
		/// </summary>
		public static string[] CipherAlgorithms = new string[]
		{
			SshAlgorithmNames.Aes256CtrName, SshAlgorithmNames.Aes192CtrName, SshAlgorithmNames.Aes128CtrName, SshAlgorithmNames.Aes256CbcName,
			SshAlgorithmNames.Aes192CbcName, SshAlgorithmNames.Aes128CbcName, SshAlgorithmNames.TripleDesCtrName, SshAlgorithmNames.TripleDesCbcName,
			SshAlgorithmNames.BlowfishCbcName, 
			SshAlgorithmNames.Arcfour256Name, SshAlgorithmNames.Arcfour128Name, SshAlgorithmNames.ArcfourName,
			SshAlgorithmNames.Cast128CbcName,
			Aes256GcmName, Aes128GcmName
		};

		public static string[] CompressionAlgorithms = new string[]
		{
			SshAlgorithmNames.NoneName,
			SshAlgorithmNames.ZlibName
		};

		/// <summary>
		/// FilterMacAlgorithms falls back to this array for an empty request. Because it has no
		/// "none", an empty request never yields "none" as a MAC.
		/// </summary>
		public static string[] MacAlgorithms = new string[]
		{
			SshAlgorithmNames.HmacSha1Name,
			SshAlgorithmNames.HmacMd5Name,
			SshAlgorithmNames.HmacSha256Name,
			SshAlgorithmNames.HmacSha512Name,
			SshAlgorithmNames.HmacRipemd160Name,
			SshAlgorithmNames.HmacSha1_96Name,
			SshAlgorithmNames.HmacMd5_96Name,
			SshAlgorithmNames.HmacSha256_96Name,
			SshAlgorithmNames.HmacSha512_96Name,
			SshAlgorithmNames.HmacRipemd160_96Name
		};

		public static string[] PublicKeyAlgorithms = new string[]
		{
				SshAlgorithmNames.SshRsaName,
				SshAlgorithmNames.SshDssName
		};

		/// <summary>
		/// DhGroupKeySizes and DhGexPrimes both hold seven entries in ascending size order, and
		/// entry i of one matches entry i of the other by name. For example, index 3 pairs 3072
		/// with DhGexPrime3072. Any edit must keep the two arrays aligned.
		/// </summary>
		public static int[] DhGroupKeySizes = new int[]
		{
				1024,
				1536,
				2048,
				3072,
				4096,
				6144,
				8192
		};

		public static string[] DhGexPrimes = new string[]
		{
			SshAlgorithmNames.DhGroup1Prime,
			SshAlgorithmNames.DhGexPrime1536,
			SshAlgorithmNames.DhGroup14Prime,
			SshAlgorithmNames.DhGexPrime3072,
			SshAlgorithmNames.DhGexPrime4096,
			SshAlgorithmNames.DhGexPrime6144,
			SshAlgorithmNames.DhGexPrime8192
		};

		#endregion

		#region String Helper Methods

		/// <summary>
		/// ToArray builds a new array on each call, so callers may modify the result. This list is
		/// fixed and does not consult the crypto provider. Its order is group14-sha1, group1-sha1,
		/// group-exchange-sha1, group-exchange-sha256.
		/// </summary>
		public static string[] GetKeyExchangeAlgorithms()
		{
			ArrayList list = new ElementList();

			list.Add(SshAlgorithmNames.DiffieHellmanGroup14Sha1Kex);
			list.Add(SshAlgorithmNames.DiffieHellmanGroup1Sha1Kex);

			list.Add(SshAlgorithmNames.GroupExchangeSha1Kex);
			list.Add(SshAlgorithmNames.GroupExchangeSha256Kex);

			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Returns true only for the two group-exchange names, compared through
		/// EncodingHelper.EqualsIgnoreCaseText. Fixed-group names such as
		/// "diffie-hellman-group14-sha1" return false.
		/// </summary>
		public static bool IsGroupExchangeKex(string group)
		{
			return EncodingHelper.EqualsIgnoreCaseText(group, GroupExchangeSha1Kex) || EncodingHelper.EqualsIgnoreCaseText(group, GroupExchangeSha256Kex);
		}

		/// <summary>
		/// Starts with "none" and adds names only for the algorithm families the active provider
		/// reports, so a provider supporting nothing yields just ["none"]. For example, support for
		/// only AES and 3DES gives none, six AES CTR/CBC names, two GCM names, then 3des-ctr and
		/// 3des-cbc.
		/// </summary>
		public static string[] GetCipherAlgorithms()
		{
			// Build a list of allowed classes
			CryptoProvider provider = CryptoProvider.GetActiveProvider();

			ArrayList l = new ElementList();

			l.Add(SshAlgorithmNames.NoneName);
			if (provider.IsSymmetricSupported("AES"))
			{
				l.Add(SshAlgorithmNames.Aes256CtrName);
				l.Add(SshAlgorithmNames.Aes256CbcName);
				l.Add(SshAlgorithmNames.Aes192CtrName);
				l.Add(SshAlgorithmNames.Aes192CbcName);
				l.Add(SshAlgorithmNames.Aes128CtrName);
				l.Add(SshAlgorithmNames.Aes128CbcName);
				l.Add(SshAlgorithmNames.Aes128GcmName);
				l.Add(SshAlgorithmNames.Aes256GcmName);
			}
			if (provider.IsSymmetricSupported("3DES"))
			{
				l.Add(SshAlgorithmNames.TripleDesCtrName);
				l.Add(SshAlgorithmNames.TripleDesCbcName);
			}
			// Either provider name for this family enables cast128-cbc, so a provider that reports
			// only "CAST5" still gets it.
			if (provider.IsSymmetricSupported("CAST5") || provider.IsSymmetricSupported("CAST128"))
			{
				l.Add(SshAlgorithmNames.Cast128CbcName);
			}
			if (provider.IsSymmetricSupported("BLOWFISH"))
			{
				l.Add("blowfish-cbc");
			}
			if (provider.IsSymmetricSupported("ARCFOUR"))
			{
				l.Add("arcfour");
				l.Add("arcfour128");
				l.Add("arcfour256");
			}
			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// Returns an empty array when the provider supports neither RSA nor DSA. RSA support adds
		/// both plain ssh-rsa and the certificate form.
		/// </summary>
		public static string[] GetPublicKeyAlgorithms()
		{
			CryptoProvider provider = CryptoProvider.GetActiveProvider();
			ArrayList l = new ElementList();
			if (provider.IsAsymmetricSupported("RSA"))
			{
				l.Add(SshAlgorithmNames.SshRsaName);
				l.Add(SshRsaCertName);
			}
			if (provider.IsAsymmetricSupported("DSA"))
			{
				l.Add(SshAlgorithmNames.SshDssName);
			}
			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// This list ignores the provider. Keeping "none" first matters because FilterAlgorithms
		/// returns ["none"] for an empty compression request.
		/// </summary>
		public static string[] GetCompressionAlgorithms()
		{
			ArrayList l = new ElementList();
			
			l.Add(SshAlgorithmNames.NoneName);
			l.Add(SshAlgorithmNames.ZlibName);
			l.Add(SshAlgorithmNames.ZlibOpenSshName);
			
			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// Like GetCipherAlgorithms, this begins with "none" and adds each HMAC pair only when the
		/// provider supports that keyed hash. For SHA-1 the -96 form comes before the full form;
		/// the other families list the full form first.
		/// </summary>
		public static string[] GetMacAlgorithms()
		{
			CryptoProvider provider = CryptoProvider.GetActiveProvider();
			ArrayList l = new ElementList();
			l.Add(SshAlgorithmNames.NoneName);
			if (provider.IsKeyedHashSupported("HMACSHA1"))
			{
				l.Add(SshAlgorithmNames.HmacSha1_96Name);
				l.Add(SshAlgorithmNames.HmacSha1Name);
			}
			if (provider.IsKeyedHashSupported("HMACMD5"))
			{
				l.Add(SshAlgorithmNames.HmacMd5Name);
				l.Add(SshAlgorithmNames.HmacMd5_96Name);
			}
			if (provider.IsKeyedHashSupported("HMACSHA256"))
			{
				l.Add(SshAlgorithmNames.HmacSha256Name);
				l.Add(SshAlgorithmNames.HmacSha256_96Name);
			}
			if (provider.IsKeyedHashSupported("HMACSHA512"))
			{
				l.Add(SshAlgorithmNames.HmacSha512Name);
				l.Add(SshAlgorithmNames.HmacSha512_96Name);
			}
			if (provider.IsKeyedHashSupported("HMACRIPEMD160"))
			{
				l.Add("hmac-ripemd160");
				l.Add("hmac-ripemd160-96");
			}
			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// techniques is a bit mask: 1 selects KerberosOid and 2 selects the second OID, and any
		/// other bits are ignored. Zero is widened to 255, so both are returned with Kerberos
		/// first. For example, 2 gives only the second OID and 3 gives both.
		/// </summary>
		public static string[] GetGssApiMechanisms(int techniques)
		{
			ArrayList l = new ElementList();

			if (techniques == 0)
			{
				techniques = 255;
			}
			if ((techniques & 1) != 0)
			{
				l.Add(SshAlgorithmNames.KerberosOid);
			}
			if ((techniques & 2) != 0)
			{
				l.Add("1.3.6.1.4.1.311.2.2.10");
			}

			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// Decodes a BER object identifier from data and maps it to "Kerberos" or "NTLM" through
		/// TextHelper2.Matches. Any other identifier throws ConnectionException 1005 with the
		/// decoded text in the message.
		/// </summary>
		public static string GetGssMechanismName(byte[] data)
		{
			BerCodec codec = new BerCodec(data);

			string mechanism = codec.ReadObjectIdString();

			if (TextHelper2.Matches<string, string>(SshAlgorithmNames.KerberosOid, mechanism, 448, 503))
			{
				return "Kerberos";
			}
			else if (TextHelper2.Matches<string, string>("1.3.6.1.4.1.311.2.2.10", mechanism, 215, 224))
			{
				return "NTLM";
			}
			else
			{
				throw new ConnectionException(1005, "Unknown GSSAPI Mechanism: " + mechanism);
			}
		}

		/// <summary>
		/// Reads a count and then that many frames, each decoded as a BER object identifier, and
		/// checks them in the peer's order. The first listed mechanism that is also enabled in
		/// techniques wins. Zero techniques is widened to 255 as in GetGssApiMechanisms. A count of
		/// zero or less, or no match at all, throws ConnectionException 1005.
		/// </summary>
		public static string NegotiateGssMechanism(PacketBuffer2 packet, int techniques)
		{
			int count = packet.ReadInt32();

			if (techniques == 0)
			{
				techniques = 255;
			}

			for (int i = 0; i < count; i++)
			{
				// Returning on a match leaves any later frames unread, so the packet's read
				// position ends partway through the list.
				byte[] data = packet.ReadFrame();
				BerCodec codec = new BerCodec(data);

				string mechanism = codec.ReadObjectIdString();

				if ((techniques & 1) != 0 && TextHelper2.Matches<string, string>(mechanism, SshAlgorithmNames.KerberosOid, 33, 22))
				{
					return "Kerberos";
				}

				if ((techniques & 2) != 0 && TextHelper2.Matches<string, string>(mechanism, "1.3.6.1.4.1.311.2.2.10", 6, 49))
				{
					return "NTLM";
				}
			}

			throw new ConnectionException(1005, "Could not agree on GSSAPI Mechanism.");
		}

		/// <summary>
		/// Joins the parts as "diffie-hellman-" + group + "-" + hash, so GroupExchangeName with
		/// Sha256Name gives "diffie-hellman-group-exchange-sha256". Only the static initializers
		/// above call it.
		/// </summary>
		static string BuildKexName(string group, string hash)
		{
			return "diffie-hellman-" + group + "-" + hash;
		}

		/// <summary>
		/// BER-encodes oid, passes the bytes to EncodingHelper.ProcessWithMode with mode 1, and
		/// converts the result to text with DecodeBytesToText. That text is appended after
		/// "gss-&lt;group&gt;-&lt;hash&gt;-". This runs during type initialization, so an exception
		/// here surfaces as a type initialization failure of this class.
		/// </summary>
		static string BuildGssKexName(string group, string hash, string oid)
		{
			BerCodec codec = new BerCodec();
			codec.WriteObjectId(oid);

			byte[] digest = EncodingHelper.ProcessWithMode(1, codec.GetEncodedBytes());

			return "gss-" + group + "-" + hash + "-" + EncodingHelper.DecodeBytesToText(digest);
		}

		/// <summary>
		/// The Parse methods split str on commas with EncodingHelper.SplitTextSimple and pass the
		/// parts to the matching Filter method. Unknown names are dropped, and a list containing no
		/// known name throws.
		/// </summary>
		public static string[] ParseCompressionList(string str)
		{
			return FilterCompressionAlgorithms(EncodingHelper.SplitTextSimple(str, ",", true));
		}

		public static string[] ParseCipherList(string str)
		{
			return FilterCipherAlgorithms(EncodingHelper.SplitTextSimple(str, ",", true));
		}

		public static string[] ParseKeyExchangeList(string str)
		{
			return FilterKeyExchangeAlgorithms(EncodingHelper.SplitTextSimple(str, ",", true));
		}

		public static string[] ParseMacList(string str)
		{
			return FilterMacAlgorithms(EncodingHelper.SplitTextSimple(str, ",", true));
		}

		public static string[] ParsePublicKeyList(string str)
		{
			return FilterPublicKeyAlgorithms(EncodingHelper.SplitTextSimple(str, ",", true));
		}

		/// <summary>
		/// A null or empty request returns ["none"], because GetCompressionAlgorithms starts with
		/// "none".
		/// </summary>
		public static string[] FilterCompressionAlgorithms(string[] algorithms)
		{
			return FilterAlgorithms(algorithms, "compression", SshAlgorithmNames.GetCompressionAlgorithms());
		}

		/// <summary>
		/// A null or empty request is replaced by CipherAlgorithms, so the result then follows that
		/// array's order, limited to what the provider supports.
		/// </summary>
		public static string[] FilterCipherAlgorithms(string[] algorithms)
		{
			return FilterAlgorithms(algorithms != null && algorithms.Length > 0 ? algorithms : SshAlgorithmNames.CipherAlgorithms, "cipher", SshAlgorithmNames.GetCipherAlgorithms());
		}

		/// <summary>
		/// For a null or empty request the first allowed entry is a diffie-hellman name rather than
		/// "none", so the call throws ConnectionException 1005.
		/// </summary>
		public static string[] FilterKeyExchangeAlgorithms(string[] algorithms)
		{
			return FilterAlgorithms(algorithms, "key exchange", SshAlgorithmNames.GetKeyExchangeAlgorithms());
		}

		public static string[] FilterMacAlgorithms(string[] algorithms)
		{
			return FilterAlgorithms(algorithms != null && algorithms.Length > 0 ? algorithms : SshAlgorithmNames.MacAlgorithms, "message authentication code", SshAlgorithmNames.GetMacAlgorithms());
		}

		public static string[] FilterPublicKeyAlgorithms(string[] algorithms)
		{
			return FilterAlgorithms(algorithms, "public key", SshAlgorithmNames.GetPublicKeyAlgorithms());
		}

		/// <summary>
		/// Keeps requested names in the order given, adding for each the spelling from allowed that
		/// EncodingHelper.EqualsIgnoreCaseText matches. Names without a match are skipped without
		/// error. A name requested twice appears twice, since each request is matched on its own.
		/// For example, ["aes128-ctr","foo","aes128-ctr"] with AES allowed yields
		/// ["aes128-ctr","aes128-ctr"].
		/// </summary>
		public static string[] FilterAlgorithms(string[] algorithms, string type, string[] allowed)
		{
			var l = new ElementList();

			if (algorithms != null && algorithms.Length > 0)
			{
				for (int j = 0; j < algorithms.Length; j++)
				{
					string cipher = algorithms[j];

					for (int i = 0; i < allowed.Length; i++)
					{
						if (EncodingHelper.EqualsIgnoreCaseText(cipher, allowed[i]))
						{
							l.AddItem(allowed[i]);
							// Stops at the first matching allowed entry, so one requested name
							// adds at most one item.
							break;
						}
					}
				}
			}
			else
			{
				// With no request, the only possible result is "none", and only when it is the
				// first allowed entry. Otherwise the list stays empty and the exception below is
				// thrown.
				if (EncodingHelper.EqualsIgnoreCaseText(SshAlgorithmNames.NoneName, allowed[0]))
				{
					l.AddItem(SshAlgorithmNames.NoneName);
				}
			}

			// The message includes both the requested list and every allowed name, each joined
			// with commas.
			if (l.GetCount() == 0)
			{
				throw new ConnectionException(1005, "There were no known " + type + " algorithms in algorithm list \"" + EncodingHelper.JoinWithSeparator(algorithms, ",") + "\". Please use one of the following algorithms: \"" + EncodingHelper.JoinWithSeparator(allowed, ",") + "\".");
			}

			return (string[])l.ToArray(typeof(string));
		}

		/// <summary>
		/// Keeps sizes from 1024 to 8192 inclusive and replaces anything else with 1024. It does
		/// not round to a size in DhGroupKeySizes, so 2000 stays 2000 while 512 and 9000 both
		/// become 1024.
		/// </summary>
		public static int NormalizeDhKeySize(int i)
		{
			if (i < SshAlgorithmNames.MinDhGroupKeySize || i > SshAlgorithmNames.MaxDhKeySize)
			{
				i = SshAlgorithmNames.DefaultDhKeySize;
			}
			return i;
		}

		#endregion
	}
	#endregion
}
