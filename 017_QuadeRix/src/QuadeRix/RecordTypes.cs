/*
 * Declares the record type codes as integer constants, each equal to the number in its name, from
 * 100 to 199 with gaps such as 107–110, 123, 136–149 and 157–198, plus a nested holder class.
 */
namespace QuadeRix
{
	/// <summary> Record type codes.
	/// </summary>
	internal sealed class RecordTypes
	{
		internal const int Type100 = 100;

		internal const int Type101 = 101;

		internal const int Type102 = 102;

		internal const int Type103 = 103;

		internal const int Type104 = 104;

		internal const int Type105 = 105;

		internal const int Type106 = 106;

		internal const int Type111 = 111;

		internal const int Type112 = 112;

		internal const int Type113 = 113;

		internal const int Type114 = 114;

		internal const int Type115 = 115;

		internal const int Type116 = 116;

		internal const int Type117 = 117;

		internal const int Type118 = 118;

		internal const int Type119 = 119;

		internal const int Type120 = 120;

		internal const int Type121 = 121;

		internal const int Type122 = 122;

		internal const int Type124 = 124;

		internal const int Type125 = 125;

		internal const int Type126 = 126;

		internal const int Type127 = 127;

		internal const int Type128 = 128;

		internal const int Type129 = 129;

		internal const int Type130 = 130;

		internal const int Type131 = 131;

		internal const int Type132 = 132;

		internal const int Type133 = 133;

		internal const int Type134 = 134;

		internal const int Type135 = 135;

		internal const int Type150 = 150;

		internal const int Type151 = 151;

		internal const int Type152 = 152;

		internal const int Type153 = 153;

		internal const int Type154 = 154;

		internal const int Type155 = 155;

		internal const int Type156 = 156;

		/// <summary>
		/// Type199 is the only code above 156, so a range check up to 156 would leave it out.
		/// </summary>
		internal const int Type199 = 199;
		/// <summary>
		/// Holds a single AttributeData reference in Handler. It stays null until a caller assigns
		/// it, because the constructor sets nothing.
		/// </summary>
		internal sealed class RecordContext
		{
			internal AttributeData Handler = null;

			internal RecordContext()
			{
			}
		}
	}
}
