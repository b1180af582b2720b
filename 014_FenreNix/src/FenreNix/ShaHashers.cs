using System;

namespace FenreNix
{
  /// <summary>
  /// Calcula el hash SHA-1
  /// </summary>
  internal sealed class Sha1Hasher : System.Security.Cryptography.HashAlgorithm
  {
    // La longitud de la funcion en bytes (sha1 es de 20 bytes)
    private const int HASH_SIZE = 20;
    // buffer para guardar los datos que se han retenido desde el ultimo bloque
    private byte[] _buffer;
    // numero de bits procesados divididos entre 2^32
    private uint totalBytes_high;
    // numero de bits procesados modulo 2^32
    private uint totalBytes_low;
    // bandera de finalizacion
    private bool _EndOfBuffer;
    // indica si se ha desbordado el contador de bits
    private bool _IsComplete;

    private FirewallSettings.KeyState hs;

    /// <summary>
    /// The state buffer is given 20 words but only the first five are read or written by
    /// Initialize, ProcessBlock and HashFinal.
    /// </summary>
    public Sha1Hasher() : base()
    {
      this.hs	= new FirewallSettings.KeyState();

      this.hs.Words = new uint[HASH_SIZE];
      this.hs.Rounds = 0;

      _buffer		= new byte[64];
      this.totalBytes_high		= 0;
      this.totalBytes_low	= 0;
      this._EndOfBuffer		= false;
      this._IsComplete	= false;

      // The message schedule holds 80 words: 16 loaded from the block plus 64 expanded ones, one
      // for each round.
      this.hs.Schedule = new uint[80];

      // 160 bits, which equals HASH_SIZE (20 bytes) times 8.
      HashSizeValue = 160;

      try{
        PpmdEncoderStream.ResetAlgorithm<System.Security.Cryptography.HashAlgorithm>(this, 0, 0);
      }
      catch(Exception)
      {
      }
    }

    /// <summary>
    /// Inicializa una nueva llave identica a la que fue previamente creada
    /// </summary>
    public override void Initialize()
    {
      // Inicializa los miembros de la funcion _HashValue.
      totalBytes_low		= 0;
      totalBytes_high		= 0;
      this.hs.Rounds		= 0;
      this.hs.Words[0] = 0x67452301;
      this.hs.Words[1] = 0xEFCDAB89;
      this.hs.Words[2] = 0x98BADCFE;
      this.hs.Words[3] = 0x10325476;
      this.hs.Words[4] = 0xC3D2E1F0;
      _EndOfBuffer	= false;
      _IsComplete	= false;
    }

    /// <summary>
    /// After the first call, _EndOfBuffer stops a second call from padding again; it only
    /// re-serialises the same state until Initialize clears the flag.
    /// </summary>
    protected override byte[] HashFinal()
    {
      // El fin del buffer no se ha escrito en los bloques todavia
      if(!_EndOfBuffer)
      {
        // Padding has to run before the buffer is zeroed, because PadMessage still needs the
        // buffered tail bytes and the bit count.
        this.PadMessage();
                
        // Inicializa todo el buffer a cero
        for(uint i = 0; i < 64; i++)
          _buffer[i] = 0;

        // Reinicializa los miembros de la funcion _HashValue.
        totalBytes_low = 0;
        totalBytes_high = 0;
        _EndOfBuffer = true;
      }

      HashValue = new byte[HASH_SIZE];
      for (int i = 0; i < HASH_SIZE; i++)
        HashValue[i] = (byte)(this.hs.Words[i >> 2] >> 8 * (3 - (i & 0x03)));
      return HashValue;
    }

    protected override void HashCore(byte[] rgb, int start, int size)
    {
      if (rgb == null)
      {
        throw new ArgumentNullException("data");
      }
			
      // After the 64-bit bit counter wraps, _IsComplete makes every later byte be ignored without
      // an error.
      while (size > 0 && !_IsComplete)
      {
        size--;

        // Añade el siguiente byte en el buffer
        _buffer[this.hs.Rounds++] = rgb[start++];
				
        // Actualiza el total
        totalBytes_low += 8;
        // The low word wraps to zero only after it passes 2^32-8. The carry then goes into the
        // high word, so the pair acts as a 64-bit bit count.
        if (totalBytes_low == 0)
        {
          totalBytes_high++;
          if(totalBytes_high == 0)
          {
            _IsComplete = true;
          }
        }
				
        // Verifica si rellenamos todo el buffer
        if(this.hs.Rounds == 64)
          ProcessBlock(); // tratamos el bloque
      }
		
      return;
    }

    /// <summary>
    /// The length field takes bytes 56..63. With 55 or fewer bytes buffered, the 0x80 marker and
    /// the length fit in this block. With 56..63 bytes buffered, an extra block is needed. For
    /// example, 60 bytes become marker+3 zeros, then a block of 56 zeros plus the length.
    /// </summary>
    void PadMessage()
    {
      // Hay espacio suficiente para el bit de paridad y la longitud?
      if (this.hs.Rounds <= 55)
			{
				// todavia hay espacio en el buffer. Solo añadimos el bit de paridad y la longitud
				_buffer[this.hs.Rounds++] = 0x80;
				while (this.hs.Rounds < 56)
					_buffer[this.hs.Rounds++] = 0;
			}
			else
			{
				_buffer[this.hs.Rounds++] = 0x80;
				while(this.hs.Rounds < 64)
					_buffer[this.hs.Rounds++] = 0;
				
				// Procesamos el buffer
				ProcessBlock();
				
				// y preparamos la ultima lamina
				while(this.hs.Rounds < 56)
					_buffer[this.hs.Rounds++] = 0;
			}

			// Añade el total
			_buffer[56] = (byte)(totalBytes_high >> 24);
			_buffer[57] = (byte)(totalBytes_high >> 16);
			_buffer[58] = (byte)(totalBytes_high >> 8);
			_buffer[59] = (byte)(totalBytes_high);
			_buffer[60] = (byte)(totalBytes_low >> 24);
			_buffer[61] = (byte)(totalBytes_low >> 16);
			_buffer[62] = (byte)(totalBytes_low >> 8);
			_buffer[63] = (byte)(totalBytes_low);
			
			// Procesamos el bloque
			ProcessBlock();
    }

    // Procesa el buffer.     
    void ProcessBlock()
    {
      /* divide el buffer en 16 words iguales. Interpreta cada word
        * como un 32-bit big-endian number. Mezcla los words para
        * obtener 64 mas 32-bit words
        */
      for (int i = 0; i < 16; i++)
        this.hs.Schedule[i] = (((uint)(_buffer[i * 4])) << 24) & 0xFF000000;
			// Each byte is OR-ed into the word that the loop above started, so that loop must run
			// first to set the word.
			for (int i = 0; i < 16; i++)
				this.hs.Schedule[i] |= ((uint)(_buffer[i * 4 + 1]) << 16) & 0x00FF0000;
			for (int i = 0; i < 16; i++)
				this.hs.Schedule[i] |= ((uint)(_buffer[i * 4 + 2]) << 8) & 0x0000FF00;
			for (int i = 0; i < 16; i++)
				this.hs.Schedule[i] |= _buffer[i * 4 + 3] & 0x000000FFu;

			for (int i = 16; i < 80; i++)
			{
				uint temp = this.hs.Schedule[i - 3] ^ this.hs.Schedule[i - 8] ^ this.hs.Schedule[i - 14] ^ this.hs.Schedule[i - 16];
				// Rotating left by 1 is what separates SHA-1 from SHA-0; without the rotation the
				// digest changes.
				this.hs.Schedule[i] = (temp << 1) | (temp >> 31);
			}

			// variables temporales
			uint rota	= this.hs.Words[0];
			uint roti	= this.hs.Words[1];
			uint nori	= this.hs.Words[2];
			uint hoi	= this.hs.Words[3];
			uint kori	= this.hs.Words[4];

			// hash functions
			for (int i = 0; i < 20; i++)
			{
				uint temp = ((rota << 5) | (rota >> 27)) + ((roti & nori) | (~roti & hoi)) + kori + this.hs.Schedule[i] + RoundConstants[0];
				kori = hoi;
				hoi = nori;
				nori = (roti << 30) | (roti >> 2);
				roti = rota;
				rota = temp;
			}
			for (int i = 20; i < 40; i++)
			{
				uint temp = ((rota << 5) | (rota >> 27)) + (roti ^ nori ^ hoi) + kori + this.hs.Schedule[i] + RoundConstants[1];
				kori = hoi;
				hoi = nori;
				nori = (roti << 30) | (roti >> 2);
				roti = rota;
				rota = temp;
			}
			for (int i = 40; i < 60; i++)
			{
				uint temp = ((rota << 5) | (rota >> 27)) + ((roti & nori) | (roti & hoi) | (nori & hoi)) + kori + this.hs.Schedule[i] + RoundConstants[2];
				kori = hoi;
				hoi = nori;
				nori = (roti << 30) | (roti >> 2);
				roti = rota;
				rota = temp;
			}
			for (int i = 60; i < 80; i++)
			{
				uint temp = ((rota << 5) | (rota >> 27)) + (roti ^ nori ^ hoi) + kori + this.hs.Schedule[i] + RoundConstants[3];
				kori = hoi;
				hoi = nori;
				nori = (roti << 30) | (roti >> 2);
				roti = rota;
				rota = temp;
			}

			// The Davies-Meyer feed-forward: the round result is added to the chaining state mod
			// 2^32, not assigned.
			this.hs.Words[0] += rota;
			this.hs.Words[1] += roti;
			this.hs.Words[2] += nori;
			this.hs.Words[3] += hoi;
			this.hs.Words[4] += kori;

			// Resetting the fill index here is what lets HashCore and PadMessage reuse the 64-byte
			// buffer.
			this.hs.Rounds = 0;
    }
	
    // Constantes de las cuatro rondas de SHA-1
    static uint[] RoundConstants = { 0x5a827999, 0x6ed9eba1, 0x8f1bbcdc, 0xca62c1d6 };
  }

  /// <summary>
  /// Encripta usando SHA-256
  /// </summary>
  internal sealed class Sha256Hasher : System.Security.Cryptography.HashAlgorithm
  {
    // Numero de words del estado
    private const int STATE_LENGTH = 8;

    // Longitud de cada bloque en bytes.
    private const int BLOCK_SIZE_BYTES = 64;

    // buffer para guardar los datos que se han retenido desde el ultimo bloque
    private byte[] _buffer;

    // numero de bits procesados dividido entre 2^32
    private uint totalBytes_high;

    // numero de bits procesados modulo 2^32
    private uint _totalBytes_low;
    
    // bandera de finalizacion
    private bool _EndOfBuffer;
    
    // indica si se ha desbordado el contador de bits
    private bool _IsComplete;

    SignerInfoHandler.UintBuffer hs;
		
    public Sha256Hasher() : base()
    {
      this.hs	= new SignerInfoHandler.UintBuffer();
      this.hs.Values = new uint[STATE_LENGTH];
      this.hs.Length = 0;
      _buffer		= new byte[BLOCK_SIZE_BYTES];
      totalBytes_high	= 0;
      _totalBytes_low	= 0;
      _EndOfBuffer		= false;
      _IsComplete	= false;

      HashSizeValue = 256;

      try{ 
        // Any exception from this call is swallowed, so construction never fails because of it.
        PpmdEncoderStream.ResetAlgorithm<System.Security.Cryptography.HashAlgorithm>(this, 537, 537);
      }
      catch(Exception)
      {
      }
    }
		
    public override void Initialize()
    {
      // Reiniciamos los miembros de la clase
      _totalBytes_low		= 0;
      totalBytes_high	= 0;
      this.hs.Length		= 0;

      this.hs.Values[0] = 0x6A09E667;
      this.hs.Values[1] = 0xBB67AE85;
      this.hs.Values[2] = 0x3C6EF372;
      this.hs.Values[3] = 0xA54FF53A;
      this.hs.Values[4] = 0x510E527F;
      this.hs.Values[5] = 0x9B05688C;
      this.hs.Values[6] = 0x1F83D9AB;
      this.hs.Values[7] = 0x5BE0CD19;

      _EndOfBuffer		= false;
      _IsComplete	= false;
    }

    private uint Rotr(uint temp, int p)
    {
      // This is only correct for p in 1..31. Every caller here passes a constant in that range.
      uint gdkF = (temp >> p) | (temp << (32 - p));
      return gdkF;
    }

    //-------------------------------------------------------------------
    protected override byte[] HashFinal()
    {
      // Si el final del buffer no se ha escrito todavia en un bloque:
      if(!_EndOfBuffer)
      {
        // Padding runs before the buffer is cleared, for the same reason as in the SHA-1 version.
        PadMessage();
                
        // Inicializamos todo el buffer a 0
        for(int i = 0; i < _buffer.Length; i++)
          _buffer[i] = 0;

        // Reiniciamos los miembros de la clase.
        _totalBytes_low = 0;
        totalBytes_high = 0;
        _EndOfBuffer = true;
      }

      HashValue = new byte[32];

      for (int i = 0; i < HashValue.Length; i++)
        HashValue[i] = (byte)(hs.Values[i >> 2] >> ((3 - i & 3) << 3) );

      return HashValue;
    }

    //-------------------------------------------------------------------
    protected override void HashCore(byte[] rgb, int start, int size)
    {
      if (rgb == null)
      {
        throw new ArgumentNullException("data");
      }

      // When the 64-bit counter overflows, input is dropped without an error. Same rule as
      // Sha1Hasher.
      while (size > 0 && !_IsComplete)
      {
        size--;

        // Añadimos el byte en el buffer.
        _buffer[hs.Length++] = rgb[start++];
				
        // Actualizamos el total de bits
        _totalBytes_low += 8;
        if (_totalBytes_low == 0)
        {
          totalBytes_high++;
          if(totalBytes_high == 0)
          {
            _IsComplete = true;
          }
        }
				
        // Verificamos si el buffer esta lleno
        if(hs.Length == BLOCK_SIZE_BYTES)
          ProcessBlock();
      }
    }

    //-------------------------------------------------------------------
    // Procesamos el ultimo buffer
    private void ProcessBlock()
    {
      // M = Mensaje
      uint[] M	= new uint[64];
      uint t = 0;

      /* divide el buffer en 16 words iguales. Interpreta cada word
        * como un 32-bit big-endian number. Mezcla los words para
        * obtener 64 mas 32-bit words
        */
      for (; t < 16; t++)
        M[t] = (((uint)(_buffer[t * 4])) << 24) & 0xFF000000;
      for (t = 0; t < 16; t++)
        M[t] |= ((uint)(_buffer[t * 4 + 1]) << 16) & 0x00FF0000;
			for (t = 0; t < 16; t++)
        M[t] |= ((uint)(_buffer[t * 4 + 2]) << 8) & 65280;
			for (t = 0; t < 16; t++)
        M[t] |= _buffer[t * 4 + 3] & 255u;

			// The schedule extension uses σ0 = ROTR7^ROTR18^SHR3 and σ1 = ROTR17^ROTR19^SHR10; the
			// hex shift values are 18, 17 and 19.
			for (t = 16; t < 64; t++)
			{
				uint t1 = Rotr(M[t - 15], 7) ^ Rotr(M[t - 15], 0x12) ^ (M[t - 15] >> 3);
				uint t2 = Rotr(M[t - 2], 0x11) ^ Rotr(M[t - 2], 0x13) ^ (M[t - 2] >> 10);
				M[t] = M[t - 16] + t1 + M[t - 7] + t2;
      }

			// variables temporales
			uint a = hs.Values[0];
			uint b = hs.Values[1];
			uint c = hs.Values[2];
			uint d = hs.Values[3];
			uint e = hs.Values[4];
			uint f = hs.Values[5];
			uint g = hs.Values[6];
			uint h = hs.Values[7];

			// hash functions
			for (t = 0; t < 64; t++)
			{				
				uint S0 = Rotr(a, 2) ^ Rotr(a, 13) ^ Rotr(a, 22);
				uint Maj = (a & b) ^ (a & c) ^ (b & c);

				uint T1 = S0 + Maj;

				uint S1 = Rotr(e, 6) ^ Rotr(e, 0xb) ^ Rotr(e, 0x19);
				uint CH = (e & f) ^ (~e & g);

				uint T2 = h + S1 + CH + RoundConstants[t] + M[t];

				h = g;
				g = f;
				f = e;
				e = d + T2;
				d = c;
				c = b;
				b = a;
				// T1 and T2 here are the reverse of the usual naming. a = T2 + T1 and e = d + T2
				// still match the standard round.
				a = T2 + T1;
			}

			hs.Values[0] += a;
			hs.Values[1] += b;
			hs.Values[2] += c;
			hs.Values[3] += d;
			hs.Values[4] += e;
			hs.Values[5] += f;
			hs.Values[6] += g;
			hs.Values[7] += h;
			
      // Reseteamos el buffer
			hs.Length = 0;
    }

    //--------------------------------------------
    private void PadMessage()
    {
      // Verificamos si hay espacio suficiente para el bit de paridad y la longitud
      if (hs.Length <= 55)
      {
        // Todavia hay espacio disponible en el buffer. Solo añadimos el bit de paridad y la longitud
        _buffer[hs.Length++] = 0x80;
        while (hs.Length < 56)
          _buffer[hs.Length++] = 0;
      }
      else
      {
        _buffer[hs.Length++] = 0x80;
        while(hs.Length < 64)
          _buffer[hs.Length++] = 0;

        // Procesamos el buffer
        ProcessBlock();

        // Preparamos para la ultima lamina
        while(hs.Length < 56)
          _buffer[hs.Length++] = 0;
      }

      // Añadimos el total
      _buffer[56] = (byte)(totalBytes_high >> 24);
      _buffer[57] = (byte)(totalBytes_high >> 16);
      _buffer[58] = (byte)(totalBytes_high >> 8);
      _buffer[59] = (byte)(totalBytes_high);
      _buffer[60] = (byte)(_totalBytes_low >> 24);
      _buffer[61] = (byte)(_totalBytes_low >> 16);
      _buffer[62] = (byte)(_totalBytes_low >> 8);
      _buffer[63] = (byte)(_totalBytes_low);

      // Procesamos el bloque
      ProcessBlock();
    }

    // Array con k constante
    public static uint[] RoundConstants  = 
    { 
      0x428a2f98,0x71374491,0xb5c0fbcf,0xe9b5dba5,
      0x3956c25b,0x59f111f1,0x923f82a4,0xab1c5ed5,
      0xd807aa98,0x12835b01,0x243185be,0x550c7dc3,
      0x72be5d74,0x80deb1fe,0x9bdc06a7,0xc19bf174,
      0xe49b69c1,0xefbe4786,0x0fc19dc6,0x240ca1cc,
      0x2de92c6f,0x4a7484aa,0x5cb0a9dc,0x76f988da,
      0x983e5152,0xa831c66d,0xb00327c8,0xbf597fc7,
      0xc6e00bf3,0xd5a79147,0x06ca6351,0x14292967,
      0x27b70a85,0x2e1b2138,0x4d2c6dfc,0x53380d13,
      0x650a7354,0x766a0abb,0x81c2c92e,0x92722c85,
      0xa2bfe8a1,0xa81a664b,0xc24b8b70,0xc76c51a3,
      0xd192e819,0xd6990624,0xf40e3585,0x106aa070,
      0x19a4c116,0x1e376c08,0x2748774c,0x34b0bcb5,
      0x391c0cb3,0x4ed8aa4a,0x5b9cca4f,0x682e6ff3,
      0x748f82ee,0x78a5636f,0x84c87814,0x8cc70208,
      0x90befffa,0xa4506ceb,0xbef9a3f7,0xc67178f2 
    };
  }
} /* FenreNix */
