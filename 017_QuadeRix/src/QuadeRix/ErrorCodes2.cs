/*
 * Names a set of integer codes in the ranges 100 to 106, 111 to 122, 124 to 135 and 150 to 156,
 * plus 199 and 250. Each constant's name repeats its own value.
 */
namespace QuadeRix
{
	/// <summary>
	/// Has only constants and no state, so code reads the values through the type name and never
	/// needs an instance.
	/// </summary>
	internal sealed class ErrorCodes2
	{
		internal const int Code100 = 100;

		internal const int Code101 = 101;

		internal const int Code102 = 102;

		internal const int Code103 = 103;

		internal const int Code104 = 104;

		internal const int Code105 = 105;

		internal const int Code106 = 106;

		internal const int Code111 = 111;

		internal const int Code112 = 112;

		internal const int Code113 = 113;

		internal const int Code114 = 114;

		internal const int Code115 = 115;

		internal const int Code116 = 116;

		internal const int Code117 = 117;

		internal const int Code118 = 118;

		internal const int Code119 = 119;

		internal const int Code120 = 120;

		internal const int Code121 = 121;

		internal const int Code122 = 122;

		internal const int Code124 = 124;

		internal const int Code125 = 125;

		internal const int Code126 = 126;

		internal const int Code127 = 127;

		internal const int Code128 = 128;

		internal const int Code129 = 129;

		internal const int Code130 = 130;

		internal const int Code131 = 131;

		internal const int Code132 = 132;

		internal const int Code133 = 133;

		internal const int Code134 = 134;

		internal const int Code135 = 135;

		internal const int Code150 = 150;

		internal const int Code151 = 151;

		internal const int Code152 = 152;

		internal const int Code153 = 153;

		internal const int Code154 = 154;

		internal const int Code155 = 155;

		internal const int Code156 = 156;

		internal const int Code199 = 199;

		internal const int Code250 = 250;

		/// <summary>
		/// Empty constructor. Creating an instance gives no access to anything the constants don't
		/// already provide.
		/// </summary>
		public ErrorCodes2()
		{
		}
	}
}
