namespace QuadeRix {
	using System;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using System.Web;
	using System.Windows.Forms.Design;
	using System.Drawing.Design;
	using System.Drawing.Imaging;
	using System.Drawing.Text;
	/// Signed arbitrary-precision integer built on an unsigned magnitude.
	internal sealed class SignedBigInteger : MutableBigInteger {
		
		
		
		
		/// <summary>
		/// Zero is kept with sign +1, so a fresh or zero value counts as positive.
		/// </summary>
		internal int Sign=1;
		internal SignedBigInteger() : base() {
			
		}
		internal SignedBigInteger(int c) : base(c) {
			
		}
		internal SignedBigInteger(MutableBigInteger c) : base(c) {
			
		}
		/// Adds a signed value.
		internal void Add( SignedBigInteger c) {
			bool d=!(Sign==c.Sign);

			if (d) {
				 Sign*= SubtractUnsigned(c);} else {
 AddUnsigned(c);
}
return ;
		}
		/// Adds a non-negative magnitude.
		internal void AddMagnitude(MutableBigInteger c) {
			bool d=!(Sign==1);

			if (d) {
				 Sign*= SubtractUnsigned(c);} else {
 AddUnsigned(c);
}
return ;
		}
		/// Subtracts a signed value.
		internal void Subtract( SignedBigInteger c) {
			bool d=!(Sign==c.Sign);

			if (d) {
				 AddUnsigned(c);} else {
 Sign*= SubtractUnsigned(c);
}
return ;
		}
		/// Subtracts a non-negative magnitude.
		internal void SubtractMagnitude(MutableBigInteger c) {
			bool d=!(Sign==1);

			if (d) {
				 AddUnsigned(c);} else {
 Sign*= SubtractUnsigned(c);
}

// A magnitude whose WordCount is zero gets its sign reset to +1, so zero never stays negative.
d=!(base.WordCount==0);

			if (!d) {
				Sign=1;
}
return ;
		}
		public override string ToString() {
			BigNumber c=new BigNumber((MutableBigInteger)this, Sign);
			System.ICloneable d=EdiHelpers.FormatAsString<Object>(c,'?',121);
			return (Object)d as string;
		}
	}
}
