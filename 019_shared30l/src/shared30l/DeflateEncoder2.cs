/*
 * Compresses input by searching bmz for repeats through hash chains keyed on three bytes, and
 * hands each literal or match to a DeflateEncoder. ProcessBuffer drives the work. FillWindow
 * copies input from bna into bmz and, when space runs out, slides old data down through SlideHash.
 * Compress then moves T forward, using LongestMatch with a one-byte lazy check, and FlushRemaining
 * drains the tail. HashHead and Prev hold positions in bmz, so they must be shifted whenever its
 * data moves.
 */
namespace shared30l {
    // All of the dynamic data structures used in the compressor are allocated 
    // here, and memory is allocated only once.
    internal sealed class DeflateEncoder2 : CompressorBase {
	private int[] chainLengths = new int[6];
	internal int MaxChain = 80;

	internal DeflateEncoder Encoder;
	internal int MaxMatch;
	internal short[] HashHead;
	internal short[] Prev;
	internal int BestLength;
	internal int MatchPosition;
	public static int WindowSize = 16384;

	public  DeflateEncoder2() {
	    chainLengths[0] = 6;
	    chainLengths[1] = 20; 
	    chainLengths[2] = 45; 
	    chainLengths[3] = 80; 
	    chainLengths[4] = 200;
	    chainLengths[5] = N;

	    Encoder = new DeflateEncoder();
	    bnc = new InputBuffer();
	    w = 0;  
	    bnb = 0L;
	    bmz = new byte[l];        
	    T = 0;
	    U = 0;
	    HashHead = new short[WindowSize];  // max of 16384 linked lists;

	    for(int i=0;i<WindowSize;i++) {
		HashHead[i] = bmy;  // unused entry, it means
	    }
	    Prev = new short[l];
	    for(int i=0;i<l;i++) {
		Prev[i] = bmy;
	    }


	    Reset();
	}
	public override void Reset(){
	    base.Reset();
	    
	    Encoder.Reset();
	    for(int i=0;i<WindowSize;i++) {
		HashHead[i] = bmy; 
	    }

	    for(int i=0;i<l;i++) {
		Prev[i] = bmy;
	    }
	}

	// convert compression level(degree) from user given range also 
	// validate it.
	//
    	public void SetLevel(int degree){
		degree = degree >= 1 ? degree : 1;
		degree = degree <= 6 ? degree : 6;
		// Levels are clamped before indexing, so SetLevel(0) gives MaxChain 6 and SetLevel(9)
		// gives chainLengths[5].
		MaxChain = chainLengths[degree-1];
	    }
	//
	// compute hash of 3 bytes (for hash index computation)
	//
	private int Hash(int b0, int b1, int b2){
	    // The mask keeps the result within 0..16383, one slot per HashHead entry; bytes 1, 2, 3
	    // give 64^16^3 = 83.
	    return (((b0<<6)^((b1)<<3)^(b2)) & 16383);
	}
	// 
	// insert new string to the hash table
	//
	private void InsertString(int b0, int b1, int b2, int position) {  
	    int hash=Hash(b0,b1,b2);
	    short previous=HashHead[hash];
	    HashHead[hash]=(short)position;
	    // Prev is indexed by position, so each position links to the earlier position with the
	    // same hash, newest first.
	    Prev[position]=previous;           
	}
	//
	// Slide the hash table when sliding the window down
	//
	private 	void SlideHash(int shift){
	     int i;
	     for(i = 0; i < HashHead.Length; i++)
	      {
		  int entry=HashHead[i]&l;
		  if(entry == l)
			continue;
		  // Heads below shift point into data that is dropped and become empty; the rest move
		  // down, so with shift 1000, 1500 becomes 500 and 600 becomes empty.
		  if(entry < shift){
		    HashHead[i]=bmy; // linked list head is empty now
		  }
		  else
		      HashHead[i] -= (short)shift;
	     }
	     for(i = shift; i < T; i++){
		  int entry=Prev[i]&l;
		  if( entry == l || entry < shift){
		      Prev[i-shift] = bmy;
		  }
		  else
		      Prev[i-shift] = (short)(entry-shift);
	     }
	}


	//
	// Find the longest match within the 32K window, following the
	// hash chain for at most MaxChain entries.
	private void LongestMatch(int hashIndex, int offset) {
	    int chain = MaxChain;
	    int current = HashHead[hashIndex]&l;
	    int scan = T + offset;
	    // Walks newest to oldest and stops at an empty link, at a candidate more than 32768 bytes
	    // back, or when the chain budget runs out.
	    while(current != l && current >= scan-32768 && chain-- > 0){
		if(bmz[current+BestLength]==bmz[scan+BestLength]) {
		    int length;
		    for(length=0;length<MaxMatch && bmz[current+length]==bmz[scan+length]; length++) { }
                  if (length > BestLength){
			BestLength = length;
			MatchPosition = current;
			if (length == MaxMatch)
			    break;
		    }
		}
		if(--chain == 0) {
		    //hash table [linked list] degeneration (cache)
		    Prev[current]=bmy;
		    break;
		}
		current=Prev[current]&l;
	    }
	}

	// compression core
	private bool  Compress(bool  more) {
	    int prevLength,matchEnd,hash,previous;
	    bool  full = false;
	    int limit=U-y-2;
	    MaxMatch = 258; // 32Kpage window search max length
	    while(T <limit) {
		// insert string start
		hash = Hash (bmz [T], bmz [T + 1], bmz [T + 2]);
 
		//head linked list is initialized in constructor
		BestLength = 0;
		if(HashHead [hash] != bmy) {
		    LongestMatch (hash, 0);
		}
		// For the lazy check, BestLength is not reset before searching at T+1, so that search
		// changes the match only if it finds a longer one.
		if (BestLength > 2) {
		    prevLength = BestLength; 
 
		    hash = Hash (bmz [T + 1], bmz[T + 2],bmz[T + 3]);
		    if (HashHead [hash] != bmy) {

			LongestMatch (hash, 1);
			// A longer match at T+1 wins: the byte at T goes out as a literal and the match from
			// the new T follows.
			if (prevLength < BestLength) {           
		 
			    InsertString (bmz [T], bmz [T + 1], bmz [T + 2], T);
			    full = Encoder.AddLiteral (bmz [T++] & 0xff);
			    if (full) // buffer is full !
				return true;
			}
		    }
		    InsertString (bmz [T], bmz [T + 1], bmz [T + 2], T);
		    full = Encoder.AddMatch (BestLength, T - MatchPosition);
		    matchEnd = T+BestLength; T++;
		    if (full) {
			T = matchEnd;
			return true;
		    }
		    while (T < matchEnd) {
			hash = (((bmz [T] << 6) ^ (bmz [T + 1] << 3) ^ (bmz [T + 2])) & 16383);
			previous = HashHead[hash];
			HashHead[hash] = (short)T; 
			Prev[T] = (short)previous;    
			T++;   
		    }
		}
		else{ 
		    hash = (((bmz[T]<<6) ^ (bmz[T+1]<<3) ^ bmz[T + 2]) & 16383);
		    previous = HashHead[hash];
		    HashHead[hash] = (short)T; 
		    Prev[T] = (short)previous;    
		    full=Encoder.AddLiteral(bmz[T++]&0xff); 
		}
		if(full)
		    return true;
	    }
	    // With no more input the tail is drained and true is returned; false means more input is
	    // needed.
	    if(!more){
		FlushRemaining();
		return true;
	    }
	    return false;

	}
	private void FlushRemaining() {
	    int hash;
	    bool  full=true;
	    while(T < U-2) {
		hash=Hash(bmz[T], bmz[T+1], bmz[T+2]);
		BestLength=0;
		if(HashHead[hash] != bmy){
		    // Capping MaxMatch at the bytes left keeps a match from reading past U.
		    MaxMatch = U-T < 258 ? U-T : 258;
		    LongestMatch(hash,0);
		}
		InsertString (bmz [T], bmz [T + 1], bmz [T + 2], T);
		if(BestLength >= 3){
		    full =  Encoder.AddMatch (BestLength, T - MatchPosition);
		    int matchEnd=T+BestLength;T++;
		    while(T < matchEnd) {
			if(T < U-2){
			    InsertString(bmz[T],bmz[T+1],bmz[T+2],T);
			}
			T++;
		    }
		}
		else {
		    full=Encoder.AddLiteral(bmz[T++]&0xff);}
		if(full) {
		    return;
		}
	    } 
	    while(T < U){
		full=Encoder.AddLiteral(bmz[T++]&0xff);
		if(full){
		    return;
		}
	    }
	}
	private void FillWindow() {
	    int shift, count;
	    // When the data plus the remaining input would not fit, the data moves down so T lands at
	    // 32768, and all positions shift by the same amount.
	    if(U+s-C >= l) { 
		      shift=T-32768;  

	    BufferCopier.c(bmz, shift, bmz, 0, U-shift); 

		SlideHash(shift);
		T-=shift;
		U-=shift;
	    }
	    count=CryptoParameters.GetMinimum(l-U, s-C, 630, 617);
	    BufferCopier.c(bna, C, bmz, U, count);
	    U+=count;
	    C+=count;
	}

	public override int ProcessBuffer(byte[] buffer, int offset, int count) {
	    int result;
	    if(!bnc.Yd()){
		result=this.H(buffer, offset, count);
	    }
	    else{
		if(C < s)
		    FillWindow();
		if(T+y <= U && Compress(true)){
		    Encoder.WriteBlock(bnc,false);
		    Encoder.Reset();
		    result=H(buffer,offset,count);
		}
		else if(w == 1 || w == 3){
		    this.Compress(false);
		    // T short of U means Compress stopped on a full encoder, so the block is written with
		    // false and the rest waits for a later call.
		    if(T!=U){
			Encoder.WriteBlock(bnc,false);
			Encoder.Reset();
			result=H(buffer,offset,count);
		    } 
		    else {
			// The flag is true only when w is 1; w then moves from 1 to 2, or from 3 to 0.
			Encoder.WriteBlock(bnc,w == 1);
			Encoder.Reset();
			if(w==1)
			    bnc.YR();
			w = w == 1 ? 2 : 0;
			result=H(buffer,offset,count);
		    }
		}
		else if(w == 2){
		    result=H(buffer,offset,count);
		}
		else {
		    result = 0;
		}
	    }
	    return result;
	}
    }

}
