/*
 * Orders feed items by a list of attributes, each with its own direction and comparison type.
 * Compare delegates to CompareItems and turns an RSBException into -1. CompareItems walks the
 * attributes in order and returns the first non-zero result, so later attributes only break ties.
 * In ascending order, null items, missing values and values that fail to parse come before present
 * or parsed ones.
 */
using System;
using System.Collections;
using MelmeTro;
namespace QuadeRix
{
	
	public class SortComparer : System.Collections.IComparer
	{
		/// <summary>
		/// Type codes stored per attribute; any other value leaves the result at 0 for that
		/// attribute.
		/// </summary>
		public  const int Date = 1;
		
		public  const int Text = 2;
		
		public  const int TextNoCase = 3;
		
		public  const int Numeric = 4;
		
		private  string[] attributeNames;
		
		private  bool[] ascending;
		
		/// <summary>
		/// Its x array holds the type code for each attribute; it and ascending must be at least as
		/// long as attributeNames.
		/// </summary>
		private  ArchiveWriter3.OffsetTable typeTable = new ArchiveWriter3.OffsetTable();
		
		public  SortComparer(string[] attributeNames, bool[] ascending, int[] sortTypes)
		{
			this.attributeNames = attributeNames;
			this.ascending = ascending;
			SortComparer comparer = this;
			System.Array types = sortTypes;
			comparer.typeTable.x = (int[]) types;
		}
		
		public int Compare(object x, object y)
		{
			try
			{
				return CompareItems(x, y);
			}
			catch (MelmeTro.RSBException)
			{
				// A comparison that throws is treated as x before y.
				return - 1;
			}
		}
		
		private int CompareItems(Object x, Object y)
		{
			System.DateTime firstDate = default(System.DateTime), secondDate = default(System.DateTime);
			float firstNumber = default(float), secondNumber = default(float);
			int result = 0;
			if (x != null && y != null)
			{
				for (int index = 0; index < attributeNames.Length; index++)
				{
					string first = ((RSBItem) x).GetAttr(attributeNames[index]);
					string second = ((RSBItem) y).GetAttr(attributeNames[index]);
					if (first != null && second != null)
					{
						bool firstParsed;
						bool secondParsed;
						// A code outside the four cases sets nothing, so result stays 0 from the
						// previous tie and the attribute counts as equal.
						switch (typeTable.x[index])
						{
							case Date:
								firstParsed = Pkcs7CertificateReader.ParseDateValue<System.String>(first, ref firstDate, 861, 782);
								secondParsed = Pkcs7CertificateReader.ParseDateValue<System.String>(second, ref secondDate, 945, 994);
								if (firstParsed && secondParsed)
								{
									result = BrisaRoConnectException.CompareDates(firstDate, secondDate, 366, 'ĳ');
								}
								else if (!firstParsed && !secondParsed)
								{
									result = 0;
								}
								else
								{
									// When only one date parses, the parsed one sorts after the
									// other: a valid first date against an invalid second gives 1.
									result = firstParsed ? 1 : - 1;
								}
								break;
							case Text:
								result = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<System.String, System.String>(first, second, 966, 'κ');
								break;
							case TextNoCase:
								result = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(TransferEventsBase.EncodeValue<string>(first, '̬', 823), TransferEventsBase.EncodeValue<string>(second, 'ǂ', 473), 543, 'ɣ');
								break;
							case Numeric:
								firstParsed = MelmeTro.PortOps.GetTransactionLogs.TryParseFloat<string>(first, ref firstNumber, 'Ŕ', 290);
								secondParsed = MelmeTro.PortOps.GetTransactionLogs.TryParseFloat<string>(second, ref secondNumber, 'Ú', 172);
								if (firstParsed && secondParsed)
								{
									if (firstNumber > secondNumber)
									{
										result = 1;
									}
									else if (firstNumber == secondNumber)
									{
										result = 0;
									}
									else
									{
										result = - 1;
									}
								}
								else if (!firstParsed && !secondParsed)
								{
									result = 0;
								}
								else
								{
									result = firstParsed ? 1 : - 1;
								}
								break;
						}
					}
					else if (first == null && second == null)
					{
						result = 0;
					}
					else
					{
						// When only one item has the attribute, the item lacking it sorts first.
						result = first != null ? 1 : - 1;
					}
					if (!ascending[index])
					{
						// Descending order flips the sign, so missing or unparsable values then
						// sort last.
						result = result * -1;
					}
					if (result != 0)
					{
						// The first non-zero attribute decides; equal values fall through to the
						// next attribute.
						break;
					}
				}
			}
			else if (x == null && y == null)
			{
				result = 0;
			}
			else
			{
				// A null item sorts before a non-null one.
				result = x == null ? - 1 : 1;
			}
			return result;
		}
	}
}
