using System;
using System.Globalization;
using System.Runtime.CompilerServices;


namespace QuadeRix  {
	class ColumnTypeDetector
	{			
		// Holds the value we are guessing a data type for, its culture name
		// and the integer (IsWhole), real (IsSigned), date (IsQuoted)
		// and unknown (IsEnabled) flags.
		private LogFunction.Options options = new LogFunction.Options();

		// Value is of the boolean type true or false
		private bool isBoolean;

		// A currency value.
		private bool isCurrency;

		// Leading sign character
		private char m_DateSeperator = '-';

		private char[] m_ThousandSeperator = new char[] { '/','-', ':', ' ' };

		// Culture number decimal separator
		private char m_NumericSeperator;

		// Array for all possible Date formats.
		private string[] m_StringDateFormats;

		private static FlexibleDateTime parser = new FlexibleDateTime();
	
		#region Constructors /////////////////////////////////////////////////////////////
	
		public ColumnTypeDetector( string value) 
			: this(
				value,
				true,
				true,
				true ,
				true,
				true
				)
		{}
		public ColumnTypeDetector( string value, bool boolean, bool currency, bool date, bool real, bool integer)
		{
			// Not yet determined
			options.IsEnabled = true;

			options.Format = EdiHelpers.FormatAsString<object>(MelmeTro.ExcelOps.Open.GetInvariantCulture('ĸ', 'Ā'), 'ʸ', 766) as string;
			m_StringDateFormats = new string[0];
			options.Title = value;

			isBoolean = boolean;
			isCurrency = currency;
			options.IsQuoted = date;
			options.IsSigned = real;
			options.IsWhole = integer;

			// Get the number decimal from the culture
			m_NumericSeperator = Convert.ToChar(MelmeTro.ExcelOps.Open.GetInvariantCulture('Ʒ', 'Ə').NumberFormat.NumberDecimalSeparator);
		}	
		#endregion
		/// <summary>
		/// Sets the Culture Name.
		/// </summary>
		public void SetCulture(
			string cultureName
			)
		{
			// A null or empty culture name falls back to the default format instead of the
			// caller's value.
			options.Format = (
				cultureName == null ||cultureName.Length == 0 ?
				EdiHelpers.FormatAsString<object>(MelmeTro.ExcelOps.Open.GetInvariantCulture('ɇ', 'ɿ'), '\u0008', 78) as string :
				cultureName);

			// Get the number decimal from the culture
			m_NumericSeperator = Convert.ToChar(
				(
					System.Globalization.CultureInfo.GetCultureInfo(options.Format).NumberFormat
				).NumberDecimalSeparator
				);
		}		
		/// <summary>
		/// Sets the Date formats.
		/// </summary>
		public void SetFormats(
			string[] value
			)
		{
			m_StringDateFormats = value;
		}
		
		/// <summary>
		/// Guesses the data type of a value using the given culture.
		/// </summary>
		/// <param name="item">The column value.</param>
		/// <returns>The data type value.</returns>
		public string DetectTypeWithCulture(
			string item,
			string cultureName
			)
		{
			// The culture set here stays on this instance for later InferType calls.
			this.SetCulture(cultureName);
			return InferType(item);
		}
		
		/// <summary>
		/// Guesses the data type of a value.
		/// </summary>
		/// <param name="item">The column value.</param>
		/// <returns>The data type value.</returns>
		public string InferType(string item)
		{	
			if (item != null && item.Length > 0){
				// A non-empty value marks the type as determined. A null or empty value changes
				// nothing and returns the current type name.
				options.IsEnabled = false;
				bool isFirstNumberFound=false;
				bool isNumberFound=false;
				if(options.IsWhole || options.IsSigned || isBoolean || isCurrency){					
					for(int i=0;i<item.Length;i++){				
						char num = item[i];
						// The first letter ends the scan. Boolean survives only for a single t/f
						// character or for "true"/"false" in any case.
						if((num>='A' && num<='Z') || (num>='a' && num<='z')){
							// Letters rule out every numeric type
							options.IsWhole=options.IsSigned=isCurrency=false;
							if(isBoolean){
								if (num == 't' || num == 'T' || num == 'f' || num == 'F'){
									if(item.Length >1 && !TextCodec.EqualsIgnoreCase(item, "true") && !TextCodec.EqualsIgnoreCase(item, "false")){
										isBoolean = false;
									}
								} else {
									isBoolean = false;
								}
							}
							break;
						}

						// Any non-letter character clears boolean, so "1" or "0" are never
						// boolean.
						isBoolean = false;
						if(isCurrency || options.IsWhole || options.IsSigned){
							if(num<'0' || num>'9'){
								// One decimal separator is allowed. A second one also clears
								// currency and double, e.g. "1.2.3".
								if(num==m_NumericSeperator){								
									options.IsWhole = false;									
									if(isFirstNumberFound){
										isCurrency=options.IsSigned=false;
									}
									else{
										isFirstNumberFound=true;
									}									
								} else if(CharUnicodeInfo.GetUnicodeCategory(num) == UnicodeCategory.CurrencySymbol){
									options.IsWhole=options.IsSigned=false;
									if(isNumberFound){
										isCurrency=false;
									}
									else{
										isNumberFound = true;										
									}										
								} else if(num!=m_DateSeperator || i>0){										
									options.IsWhole=options.IsSigned=isCurrency=false;
								}	
							}
							// A value longer than 12 characters cannot stay an integer, even if
							// every character is a digit.
							if(i>11){
								options.IsWhole=false;
							}
						}
					}
				}
					
				// Only the highest-ranked flag still set is verified here. Lower flags stay as the
				// scan left them.
				if(options.IsWhole){
					// Integer is only confirmed by parsing when the value is 10 digits or more, or
					// 11 characters or more with a leading sign. Shorter values keep the integer flag
					// unparsed, e.g. "-42" stays integer.
					int length = (item[0] == m_DateSeperator) ? 11 : 10;
					if(item.Length>=length){
						int intValue = 0;
						options.IsWhole = X12Processor.TryParseInt<string>(item, ref intValue, '\u0096', 137);
					}
				}
				else if(options.IsSigned){
					// Double is only confirmed by parsing at 20 characters or more, 21 with a
					// sign. Shorter values such as "3.14" keep the flag without a parse.
					int numLength = (item[0] == m_DateSeperator) ? 21 : 20;						
					if(item.Length>=numLength){
						double realValue;
						options.IsSigned = Double.TryParse(item, out realValue); 												
					}
				} 
				else if(isBoolean || isCurrency){
					// A value still taken as boolean or currency can no longer be a date.
					options.IsQuoted=false;
				}
				else if(options.IsQuoted){
					options.IsQuoted=guessProviderType(item,m_StringDateFormats);
				}
			}
						
			return CurrentTypeName();
		}
		
		/// <summary>
		/// Tries to read the value as a date with the given formats.
		/// </summary>
		/// <param name="value">The string value.</param>
		/// <returns>Whether the value is a date.</returns>
		
		bool guessProviderType(
			string value, string[] rcDateFormat
			)
		{
			DateTime date = default(DateTime);

			// The parser is static and shared by every instance, so all parsing goes through this
			// lock.
			lock (parser) {
				if( rcDateFormat.Length > 0 ){
					// The first format that parses without throwing makes the value a date. A
					// throwing format just moves on to the next one.
					foreach(string s in rcDateFormat) {
						try {
							CultureInfo culture = (
								options.Format == null || options.Format.Length == 0 ?
									MelmeTro.ExcelOps.Open.GetInvariantCulture('I', 'q') :
									RdnSequenceEncoder.GetCulture<string>(options.Format, 'Ώ', 996)
								) as CultureInfo;
							parser.ParseFormatFull(value, s, false, true, true, culture, true);
							return true;
						}
						catch(System.Exception){
						} // otherwise its the string 
					}
				} else {
					// With no formats set, which is the constructor default, this fallback decides
					// alone.
					return Pkcs7CertificateReader.ParseDateValue<string>(value, ref date, 386, 465);
				}
			}
			return false;
		}
		
		public string CurrentTypeName() {
			string result;

			// Names are checked in a fixed priority: unknown, integer, double, currency, boolean,
			// datetime, string.
			if(options.IsEnabled)
			{
				result = "unknown";
			} else if (options.IsWhole) {
				result = "integer";
			} else if(options.IsSigned){
				result = "double";
			} else if(isCurrency) {
				result = "currency";
			} else 	if(isBoolean) {
				result = "boolean";
			} else if(options.IsQuoted){
				result = "datetime";
			} else {
				result = "string";
			}
			return result;
		}
		
		public void ApplyTypeName(

			string value
		){
			
			// Every flag is cleared first, so "string" ends with all flags false. A name not
			// listed gives "unknown".
			options.IsEnabled=isCurrency=options.IsWhole=options.IsSigned=
			options.IsQuoted=isBoolean=false;

			string type = TransferEventsBase.EncodeValue<string>(value, '˿', 740);
			
			if(TextHelper2.Matches<string, string>(type, "string", 107, 92)){
			} else if(TextHelper2.Matches<string, string>(type, "integer", 472, 495)) {
				options.IsWhole=true;
			}else if(TextHelper2.Matches<string, string>(type, "double", 543, 552)){
				options.IsSigned=true;
			} else if(TextHelper2.Matches<string, string>(type, "datetime", 803, 788)) {
				options.IsQuoted=true;
			}else if(TextHelper2.Matches<string, string>(type, "boolean", 550, 529)) {
				isBoolean=true;
			} else if(type.Equals("currency")){
				isCurrency=true;
			}else {
				options.IsEnabled=true;
			}
		}
		
		public bool ContainsChar(
			char value, char[] compsars)
		{
			for(int i =0;i<compsars.Length;i++){
				if(compsars[i] == value){
					return true;
				}
			}
			return false;
		}

		public override int GetHashCode() 
		{
			int result;
			result = base.GetHashCode();
			return result;
		}

		public override bool Equals(object obj) 
		{
			// Two detectors are equal when their source values match.
			if(TextHelper2.Matches<string, string>(((ColumnTypeDetector)obj).GetSource(), options.Title, 492, 475))
				return true;
			else 
				return false;
		}
	
		public string GetSource() 
		{	
			return options.Title;
		}
	}
}
