using EltaFen;
using System;
namespace EltaFen
{
	using Exception = System.Exception;
	using ISerializable = System.Runtime.Serialization.ISerializable;
	internal sealed class StoredInflater:Inflater
	{
		protected internal const int StateReady = 1;
		protected internal const int StateEnd = 14;
		private TreeDecoder treeDecoder;
		private KeyQuadSpec.CertificateEntry certificateEntry;
		public StoredInflater()
		{
			certificateEntry = new KeyQuadSpec.CertificateEntry();
			treeDecoder = null;
			certificateEntry.Certificate = null;
			certificateEntry.privateData = null;
		}
		protected internal override bool DecodeBlocks()
		{
			int b;
			bool n;
			
			try
			{
				switch (State)
				{
					
					case StepHeader: 
						
						// With no bytes buffered, return false so the caller adds input before the
						// wrapper is built.
						if (input.f() < 1)
						{
							n = false;
							break;
						}
						
						certificateEntry.privateData = new ProtocolWrapper(input, certificateEntry.Certificate);
						treeDecoder = new TreeDecoder(certificateEntry.privateData);
						treeDecoder.C();
						State = StateReady;
						goto case StateReady;
					
					
					case StateReady: 
						n = false;
						while (window.k() > 0)
						{
							b = treeDecoder.I();
							if (b == - 1)
							{
								State = StepFinished;
								// Returning true makes Inflate call once more and drain the
								// window.
								n = true;
								break;
							}
							window.L(b);
						}
						break;
					
					
					case StateEnd: 
						State = StepFinished;
						n = true;
						break;
					
					
					case StepFinished: 
						n = false;
						break;
					
					
					default: 
						throw new ArchiveException(199, "End of case statement!");
				}
			}
			catch (ArchiveException ex)
			{
				if (ex.E() == 130)
				{
					n = false;
				}
				else
				{
					// Throw the original exception again.
					throw ex;
				}
			}
			catch (Exception)
			{
				throw new ArchiveException(104, "Error decoding compressed data.");
			}
			return n;
		}
		public override void  OnStreamEnd()
		{
			// The next DecodeBlocks then sets StepFinished and returns true.
			State = StateEnd;
		}
		public void SetCertificate(Certificate certificate)
		{
			certificateEntry.Certificate = certificate;
		}
		internal sealed class ItemList
		{
			internal System.Collections.ArrayList Items;
		}
	}
}
