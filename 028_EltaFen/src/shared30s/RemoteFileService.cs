using System;
using System.Net;

namespace shared30s{
	
	internal sealed partial class RemoteFileService : MelmeTro.RSBFileService
	{
		private sealed partial class RequestBodyStream : System.IO.Stream{
			public RequestBodyStream(HttpWebRequest request){
				G=new MY.t();
				bwb=request;
				MelmeTro.BeldeVio.OpDetails.d <string,System.Net.WebRequest>(bwb,("POST"),840,790);
				MarshalByRefObject requestStream= tX.i <System.Net.WebRequest>(request,584,'Ȓ');
				G.L=(requestStream as System.IO.Stream);
			}
			protected override void Dispose(bool disposing){
				if(disposing && G.L!=null){
					ct.e <System.IO.Stream> (G.L,'˽',710);
					Vg.U <System.Net.WebRequest> (bwb,28,'\t');
					G.L=null;
				}
			}
			public override int EndRead(System.IAsyncResult asyncResult){
				int result= nY.g <System.IO.Stream,System.IAsyncResult> (G.L,asyncResult,877,820);
				return result;
			}

			public override void EndWrite(System.IAsyncResult asyncResult){
				MelmeTro.FeedOps.Filter.e <System.IAsyncResult,System.IO.Stream> (G.L,asyncResult,'ͮ','̖');
			}

			public override void Flush(){
				Ag.T <System.IO.Stream> (G.L,489,447);
			}

			public override int Read(byte[] buffer,int offset,int count){
				int result= jg.x <System.IO.Stream> (G.L,buffer,offset,count,'̼',880);
				return result;
			}

			public override int ReadByte(){
				int result=KK.A <System.IO.Stream> (G.L,'ͧ',816);
				return result;
			}

			public override long Seek(long offset, System.IO.SeekOrigin origin){
				long result= Mu.N <System.IO.Stream> (G.L,offset,origin,249,212);
				return result;
			}

			public override void SetLength(long value){
				BO.F <System.IO.Stream> (G.L,value,769,839);
			}

			public override void Write(byte[] buffer, int offset, int count){
				hY.u <System.IO.Stream> (G.L,buffer,offset,count,646,'˰');
			}

			public override void WriteByte(byte value){
				sh.f <System.IO.Stream> (G.L,value,'ƃ',500);	
			}

			public override bool CanRead{
				get{
					bool result= OQ.b <System.IO.Stream> (G.L,633,549);
					return result;
				}
			}

			public override bool CanSeek{
				get{
					bool result= OA.B <System.IO.Stream> (G.L,939,'ψ');
					return result;	
				}
			}

			public override bool CanWrite{
				get{
					bool result= MelmeTro.FileOps.Write.h <System.IO.Stream> (G.L,'Λ',932);
					return result;	
				}
			}

			public override long Length{
				get{
					long result= lh.v <System.IO.Stream> (G.L,'̑',801);
					return result;	
				}
			}

			public override long Position{
				set{
					tK.a <System.IO.Stream> (G.L,value,771,780);
				}
				get{
					long result= sc.o <System.IO.Stream> (G.L,'?',122);
					return result;	
				}
			}
		}

	}

}
