/*
 * Computes a digest with the SHA-512 block structure. HashCore moves input bytes one at a time
 * into a 128-byte buffer, and ProcessBlock compresses each full buffer into eight 64-bit WordState
 * words. HashFinal pads once, appends a 128-bit bit count and writes WordState big-endian. Both
 * the bit count and the buffer live in TransformState. CopyStateTo and the protected WordState let
 * Hash384Algorithm reuse all of this with other starting words, and Initialize must run before
 * hashing.
 */
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal class Hash512Algorithm : HashAlgorithm
	{
		/// <summary>
		/// Set once HashFinal has padded; it stops a repeated HashFinal from padding again.
		/// </summary>
		private bool hashFinalized;

		private TransformState state;

		/// <summary>
		/// Position is the fill level, 0 to 128. High holds the lower 64 bits of the bit count and
		/// Low the upper 64. IsFinal marks that the count overflowed, which stops HashCore.
		/// </summary>
		private sealed class TransformState { internal int Position; internal byte[] Buffer; internal ulong High; internal ulong Low; internal bool IsFinal; }

		protected ulong[] WordState;

		public Hash512Algorithm()
		{
			this.state = new TransformState();
			this.WordState = new ulong[8];
			this.state.Position = 0;
			this.state.Buffer = new byte[128];
			this.state.Low = 0uL;
			this.state.High = 0uL;
			this.hashFinalized = false;
			this.state.IsFinal = false;
			base.HashSizeValue = 512;
			try
			{
				SetOfEncoder.InitializeHash<HashAlgorithm>(this, 309, 272);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Copies every field element by element into target's own buffer and word arrays, so both
		/// objects can continue independently.
		/// </summary>
		protected void CopyStateTo(Hash512Algorithm target)
		{
			for (int i = 0; i < this.WordState.Length; i++)
			{
				target.WordState[i] = this.WordState[i];
			}
			target.state.Position = this.state.Position;
			for (int i = 0; i < this.state.Buffer.Length; i++)
			{
				target.state.Buffer[i] = this.state.Buffer[i];
			}
			target.state.Low = this.state.Low;
			target.state.High = this.state.High;
			target.hashFinalized = this.hashFinalized;
			target.state.IsFinal = this.state.IsFinal;
		}

		public virtual object CloneHash()
		{
			HashAlgorithm hashAlgorithm = new Hash512Algorithm();
			this.CopyStateTo((Hash512Algorithm)hashAlgorithm);
			return hashAlgorithm as Hash512Algorithm;
		}

		/// <summary>
		/// Clears both count words, the fill level and both flags, and loads the eight starting
		/// words.
		/// </summary>
		public override void Initialize()
		{
			this.state.High = 0uL;
			this.state.Low = 0uL;
			this.state.Position = 0;
			this.WordState[0] = 7640891576956012808uL;
			this.WordState[1] = 13503953896175478587uL;
			this.WordState[2] = 4354685564936845355uL;
			this.WordState[3] = 11912009170470909681uL;
			this.WordState[4] = 5840696475078001361uL;
			this.WordState[5] = 11170449401992604703uL;
			this.WordState[6] = 2270897969802886507uL;
			this.WordState[7] = 6620516959819538809uL;
			this.hashFinalized = false;
			this.state.IsFinal = false;
		}

		private ulong RotateRight(ulong value, int count)
		{
			// Rotates right by count; the calls below use counts from 1 to 61.
			ulong result = value >> count | value << 64 - count;
			return result;
		}

		protected override byte[] HashFinal()
		{
			byte[] result;
			if (!this.hashFinalized)
			{
				this.PadMessage();
				// After the final blocks the pending bytes and count are wiped; WordState alone
				// carries the result.
				for (int i = 0; i < this.state.Buffer.Length; i++)
				{
					this.state.Buffer[i] = 0;
				}
				this.state.High = 0uL;
				this.state.Low = 0uL;
				this.hashFinalized = true;
			}
			this.HashValue = new byte[this.HashSizeValue / 8];
			for (int i = 0; i < this.HashValue.Length; i++)
			{
				// Byte i comes from word i>>3, shifted by 8*(7-(i&7)). For i = 9 that is word 1
				// shifted right 48, its second-highest byte.
				this.HashValue[i] = (byte)(this.WordState[i >> 3] >> ((7 - (i & 7)) << 3));
			}
			result = this.HashValue;
			return result;
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			if (array == null)
			{
				throw new ArgumentNullException("data");
			}
			// Once IsFinal is set, remaining input is ignored.
			while (count > 0 && !this.state.IsFinal)
			{
				count--;
				this.state.Buffer[this.state.Position++] = array[offset++];
				// Each byte adds 8 bits to the lower count word; a wrap to 0 carries 1 into Low,
				// and a wrap of Low sets IsFinal.
				this.state.High += 8uL;
				if (this.state.High == 0uL)
				{
					this.state.Low += 1uL;
					if (this.state.Low == 0uL)
					{
						this.state.IsFinal = true;
					}
				}
				if (this.state.Position == 128)
				{
					this.ProcessBlock();
				}
			}
		}

		private void ProcessBlock()
		{
			ulong[] array = new ulong[80];
			// Each group of 8 buffered bytes becomes one big-endian 64-bit word, giving 16 words.
			for (int i = 0; i <= 15; i++)
			{
				array[i] = (ulong)this.state.Buffer[i * 8 + 0] << 56 & 18374686479671623680uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 1] << 48 & 71776119061217280uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 2] << 40 & 280375465082880uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 3] << 32 & 1095216660480uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 4] << 24 & 4278190080uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 5] << 16 & 16711680uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 6] << 8 & 65280uL;
				array[i] |= (ulong)this.state.Buffer[i * 8 + 7] & 255uL;
			}
			// Schedule words 16 to 79 combine the words 16 and 7 back with two mixes of the words
			// 15 and 2 back, each built from two rotations and a shift.
			for (int i = 16; i <= 79; i++)
			{
				ulong a = this.RotateRight(array[i - 15], 1) ^ this.RotateRight(array[i - 15], 8) ^ array[i - 15] >> 7;
				ulong a2 = this.RotateRight(array[i - 2], 19) ^ this.RotateRight(array[i - 2], 61) ^ array[i - 2] >> 6;
				array[i] = array[i - 16] + a + array[i - 7] + a2;
			}
			ulong num = this.WordState[0];
			ulong num2 = this.WordState[1];
			ulong num3 = this.WordState[2];
			ulong num4 = this.WordState[3];
			ulong num5 = this.WordState[4];
			ulong num6 = this.WordState[5];
			ulong num7 = this.WordState[6];
			ulong num8 = this.WordState[7];
			// 80 rounds, each adding one RoundConstants512 entry and one schedule word; the
			// working words shift down one place per round.
			for (int i = 0; i <= 79; i++)
			{
				ulong a = this.RotateRight(num, 28) ^ this.RotateRight(num, 34) ^ this.RotateRight(num, 39);
				ulong num9 = (num & num2) ^ (num & num3) ^ (num2 & num3);
				ulong num10 = a + num9;
				ulong a2 = this.RotateRight(num5, 14) ^ this.RotateRight(num5, 18) ^ this.RotateRight(num5, 41);
				ulong num11 = (num5 & num6) ^ (~num5 & num7);
				ulong num12 = num8 + a2 + num11 + Hash512Algorithm.RoundConstants512[i] + array[i];
				num8 = num7;
				num7 = num6;
				num6 = num5;
				num5 = num4 + num12;
				num4 = num3;
				num3 = num2;
				num2 = num;
				num = num12 + num10;
			}
			// The feed-forward adds the round results into WordState, and the buffer is marked
			// empty.
			this.WordState[0] += num;
			this.WordState[1] += num2;
			this.WordState[2] += num3;
			this.WordState[3] += num4;
			this.WordState[4] += num5;
			this.WordState[5] += num6;
			this.WordState[6] += num7;
			this.WordState[7] += num8;
			this.state.Position = 0;
		}

		private void PadMessage()
		{
			// The length field takes 16 bytes, so up to 111 pending bytes fit in one block. For
			// example, 100 bytes put the marker at 100 and zeros at 101 to 111.
			if (this.state.Position <= 111)
			{
				this.state.Buffer[this.state.Position++] = 128;
				while (this.state.Position < 112)
				{
					this.state.Buffer[this.state.Position++] = 0;
				}
			}
			else
			{
				// With 112 to 127 pending, this block is finished and compressed, and a fresh
				// block of zeros plus the length follows.
				this.state.Buffer[this.state.Position++] = 128;
				while (this.state.Position < 128)
				{
					this.state.Buffer[this.state.Position++] = 0;
				}
				this.ProcessBlock();
				while (this.state.Position < 112)
				{
					this.state.Buffer[this.state.Position++] = 0;
				}
			}
			// Bytes 112 to 119 take Low, the upper count word, and bytes 120 to 127 take High,
			// both big-endian. One input byte gives 8 in byte 127.
			this.state.Buffer[112] = (byte)(this.state.Low >> 56);
			this.state.Buffer[113] = (byte)(this.state.Low >> 48);
			this.state.Buffer[114] = (byte)(this.state.Low >> 40);
			this.state.Buffer[115] = (byte)(this.state.Low >> 32);
			this.state.Buffer[116] = (byte)(this.state.Low >> 24);
			this.state.Buffer[117] = (byte)(this.state.Low >> 16);
			this.state.Buffer[118] = (byte)(this.state.Low >> 8);
			this.state.Buffer[119] = (byte)this.state.Low;
			this.state.Buffer[120] = (byte)(this.state.High >> 56);
			this.state.Buffer[121] = (byte)(this.state.High >> 48);
			this.state.Buffer[122] = (byte)(this.state.High >> 40);
			this.state.Buffer[123] = (byte)(this.state.High >> 32);
			this.state.Buffer[124] = (byte)(this.state.High >> 24);
			this.state.Buffer[125] = (byte)(this.state.High >> 16);
			this.state.Buffer[126] = (byte)(this.state.High >> 8);
			this.state.Buffer[127] = (byte)this.state.High;
			this.ProcessBlock();
		}

		/// <summary>
		/// One additive constant for each of the 80 compression rounds, indexed by the round
		/// number.
		/// </summary>
		public static ulong[] RoundConstants512 = new ulong[80]
		{
			4794697086780616226uL,
			8158064640168781261uL,
			13096744586834688815uL,
			16840607885511220156uL,
			4131703408338449720uL,
			6480981068601479193uL,
			10538285296894168987uL,
			12329834152419229976uL,
			15566598209576043074uL,
			1334009975649890238uL,
			2608012711638119052uL,
			6128411473006802146uL,
			8268148722764581231uL,
			9286055187155687089uL,
			11230858885718282805uL,
			13951009754708518548uL,
			16472876342353939154uL,
			17275323862435702243uL,
			1135362057144423861uL,
			2597628984639134821uL,
			3308224258029322869uL,
			5365058923640841347uL,
			6679025012923562964uL,
			8573033837759648693uL,
			10970295158949994411uL,
			12119686244451234320uL,
			12683024718118986047uL,
			13788192230050041572uL,
			14330467153632333762uL,
			15395433587784984357uL,
			489312712824947311uL,
			1452737877330783856uL,
			2861767655752347644uL,
			3322285676063803686uL,
			5560940570517711597uL,
			5996557281743188959uL,
			7280758554555802590uL,
			8532644243296465576uL,
			9350256976987008742uL,
			10552545826968843579uL,
			11727347734174303076uL,
			12113106623233404929uL,
			14000437183269869457uL,
			14369950271660146224uL,
			15101387698204529176uL,
			15463397548674623760uL,
			17586052441742319658uL,
			1182934255886127544uL,
			1847814050463011016uL,
			2177327727835720531uL,
			2830643537854262169uL,
			3796741975233480872uL,
			4115178125766777443uL,
			5681478168544905931uL,
			6601373596472566643uL,
			7507060721942968483uL,
			8399075790359081724uL,
			8693463985226723168uL,
			9568029438360202098uL,
			10144078919501101548uL,
			10430055236837252648uL,
			11840083180663258601uL,
			13761210420658862357uL,
			14299343276471374635uL,
			14566680578165727644uL,
			15097957966210449927uL,
			16922976911328602910uL,
			17689382322260857208uL,
			500013540394364858uL,
			748580250866718886uL,
			1242879168328830382uL,
			1977374033974150939uL,
			2944078676154940804uL,
			3659926193048069267uL,
			4368137639120453308uL,
			4836135668995329356uL,
			5532061633213252278uL,
			6448918945643986474uL,
			6902733635092675308uL,
			7801388544844847127uL
		};
	}
}
