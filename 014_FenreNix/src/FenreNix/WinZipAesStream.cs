/*
 * Wraps a ByteSink holding an encrypted entry and serves its decrypted bytes through Read and
 * ReadByte. The constructor parses a little-endian header (IV, header size, flags, an encrypted
 * random block, validation data), derives a header key from the password, decrypts the random
 * block with it, and derives the payload key from that decrypted block. Reading then pulls
 * ciphertext from the source in 64 KiB chunks, decrypts each with the CBC cipher, and hands the
 * result out byte by byte from an internal buffer.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace FenreNix {
    internal sealed class WinZipAesStream: ByteSink
    {
        private ByteSink source;
        private SymmetricAlgorithm cipher=null;
        private ICryptoTransform decryptor=null;
        /// <summary>
        /// Ciphertext bytes expected after the header; FillBuffer compares its running total i
        /// against it to find the last chunk.
        /// </summary>
        private long remaining=0;
        private long i;
        /// <summary>
        /// Read position within buffer; ReadByte refills when it reaches bufferLength.
        /// </summary>
        private SequenceOptionalCodec.VersionBox position= new SequenceOptionalCodec.VersionBox();
        private int bufferLength=0;
        private byte[] buffer;

        public WinZipAesStream(ByteSink input,byte[] password,long length)
        {
            i=0;
            try {
                source=input;
                remaining=length;

                int ivLength=ReadUInt16();
                byte[] iv=new byte[ivLength];
                input.Read(iv,0,iv.Length);
                int headerSize=ReadUInt32();
                // The 6 counts the 2-byte IV length and the 4-byte header size fields, so the
                // comparison in FillBuffer refers only to the bytes after the IV and headerSize
                // bytes.
                remaining-=(6 + ivLength + headerSize);
                int format=ReadUInt16();
                int algorithm=ReadUInt16();
                int keyBits=ReadUInt16();
                int flags=ReadUInt16();
                // Only headers with flag bit 0 set are handled; other values raise code 702 inside
                // the try.
                if ((flags & 1) != 1) {
                    throw new CodecException(702,"Not implemented.");
                }
                int randomLength=ReadUInt16();
                byte[] randomData=new byte[randomLength];
                input.Read(randomData,0,randomData.Length);
                byte[] reserved=new byte[4];
                input.Read(reserved,0,reserved.Length);
                int validationLength=ReadUInt16();
                byte[] validationData=new byte[validationLength];
                input.Read(validationData,0,validationData.Length);

                //Create an AES key
                cipher=CryptoHelper.CreateAlgorithm("aes");
                CryptoHelper.SetMode(cipher,CipherMode.CBC);

                //Create the header key
                HashAlgorithm hash=new Sha1Hasher();
                PpmdEncoderStream.ResetAlgorithm<HashAlgorithm>(hash,64,64);
                CertificateHelper.HashBlock<HashAlgorithm>(hash,password,0,password.Length,902,972);
                byte[] digest=(byte[]) DigestPacket.ComputeHash<HashAlgorithm>(hash,'\u0324','\u0312');
                // keyBits / 8 is the key length in bytes, taken from the front of DeriveKey's
                // output; keyBits 256 takes the first 32 bytes.
                byte[] headerKey=(byte[]) PemConverter.SafeSubArray(DeriveKey(digest),0,keyBits / 8);

                //Create the header decryption key
                decryptor=MelmeTro.core.CHTTPContextWrapper.j<SymmetricAlgorithm>(cipher,headerKey,iv,761,'\u02BA');

                //Decrypt the frame header
                byte[] header=decryptor.TransformFinalBlock(randomData,0,randomData.Length);

                //Create the payload key
                PpmdEncoderStream.ResetAlgorithm<HashAlgorithm>(hash,433,433);
                BufferedTransform.TransformSegment<HashAlgorithm>(hash,iv,0,iv.Length,iv,0,'\u03F9',991);
                // The last 16 bytes of the decrypted header do not enter the payload key; a header
                // shorter than 16 bytes makes the count negative and fails.
                CertificateHelper.HashBlock<HashAlgorithm>(hash,header,0,header.Length - 16,628,574);
                digest=(byte[]) DigestPacket.ComputeHash<HashAlgorithm>(hash,'\u02CD','\u02FB');
                byte[] payloadKey=(byte[]) PemConverter.SafeSubArray(DeriveKey(digest),0,keyBits / 8);

                //Create the payload decryption key
                decryptor=cipher.CreateDecryptor(payloadKey,iv);

                //Decrypt the validation data
                decryptor.TransformBlock(validationData,0,validationData.Length,validationData,0);
            } catch (System.Exception) {
                // Every failure above, including IOException from a short header and the 702 flag
                // error, surfaces as this one code.
                throw new CodecException(199,"Error creating keys.");
            }
        }

        /// <summary>
        /// Builds a key twice the digest length: the digest XORed into 64 bytes of 0x36 is hashed
        /// into the first half, and XORed into 64 bytes of 0x5C into the second. For a 20-byte
        /// digest the result is 40 bytes, enough for keys up to 320 bits.
        /// </summary>
        private byte[] DeriveKey(byte[] digest)
        {
            byte[] result=new byte[digest.Length * 2];
            try {
                byte[] pad=new byte[64];
                for (int index=0; index<pad.Length; index++) {
                    pad[index]=(byte) 0x36;
                    if (index < digest.Length) {
                        pad[index] ^= digest[index];
                    }
                }
                Sha1Hasher hasher=new Sha1Hasher();
                byte[] first=(byte[]) PacketBuffer.ComputeHash<HashAlgorithm>(hasher,pad,908,937);
                ByteHelper.CopyArray(first,0,result,0,first.Length);

                //Fill the second 64-byte block
                pad=new byte[64];
                for (int index=0; index<pad.Length; index++) {
                    pad[index]=(byte) 0x5C;
                    if (index < digest.Length) {
                        pad[index] ^= digest[index];
                    }
                }

                byte[] second=(byte[]) PacketBuffer.ComputeHash<HashAlgorithm>(hasher,pad,877,840);
                ByteHelper.CopyArray(second,0,result,first.Length,second.Length);
            } catch (System.Exception) {
                throw new CodecException(199,"Error creating keys.");
            }

            return result;
        }

        private int ReadUInt16()
        {
            int value=ReadLittleEndian(2);
            return value;
        }

        private int ReadUInt32()
        {
            int value=ReadLittleEndian(4);
            return value;
        }

        /// <summary>
        /// Reads exactly count bytes one at a time and throws IOException if the source ends early,
        /// so no header field is filled partly.
        /// </summary>
        private int ReadLittleEndian(int count)
        {
            byte[] data=new byte[count];
            for (int index=0; index<count; index++) {
                int value=source.ReadByte();
                if (value==-1) {
                    throw new System.IO.IOException("Could not read from underlying input stream.");
                }
                data[index]=(byte) value;
            }
            return ToLittleEndianInt(data,0,count);
        }
        /// <summary>
        /// The first byte is least significant: for 34 12 the loop takes 12 then 34, giving 0x1234.
        /// Four bytes with the top bit set give a negative int.
        /// </summary>
        private int ToLittleEndianInt(byte[] data,int offset,int count)
        {
            int value=0;
            for (int index=count-1; index >= 0; index--) {
                value=((value << 8) + (data[offset + index] & 0xff));
            }
            return value;
        }

        /// <summary>
        /// Returns fewer than count bytes only when ReadByte reports the end, and 0 once the end is
        /// already reached.
        /// </summary>
        public override int Read(byte[] data,int offset,int count)
        {
            int read=0;
            for (; read<count; read++) {
                int value=ReadByte();
                if (value==-1) {
                    break;
                }
                data[offset + read]=(byte) value;
            }
            return read;
        }

        public override int ReadByte()
        {
            // bufferLength starts at 0, so the first call fills; position is reset first because
            // each fill replaces buffer.
            if (position.Value >= bufferLength) {
                position.Value=0;
                if (FillBuffer()==false) {
                    return -1;
                }
            }

            return buffer[position.Value++] & 0xff;
        }

        /// <summary>
        /// Reads up to 64 KiB of ciphertext and decrypts it into buffer. The chunk that brings the
        /// total to exactly remaining goes through TransformFinalBlock, which ends the CBC stream;
        /// other chunks use TransformBlock, whose output length becomes bufferLength.
        /// </summary>
        private bool FillBuffer()
        {
            byte[] data=new byte[65536];
            int count=source.Read(data,0,data.Length);
            if (count < 0) {
                return false;
            }
            i+=count;
            if (i==remaining) {
                try {
                    buffer=decryptor.TransformFinalBlock(data,0,count);
                } catch (System.Exception) {
                    throw new CodecException(199,"Error decrypting data.");
                }
                bufferLength=buffer.Length;
            } else {
                // The 16 bytes past the chunk size leave room for one more AES block than the
                // chunk holds.
                buffer=new byte[65536 + 16];
                try {
                    bufferLength=decryptor.TransformBlock(data,0,count,buffer,0);
                } catch (System.Exception) {
                    throw new CodecException(199,"Error decrypting data.");
                }
            }
            return true;
        }

        internal static IEnumerator EnumerateItems<T0>(T0 list,short check1,char check2) where T0:ArrayList
        {
            return list.GetEnumerator();
        }
    }
}
