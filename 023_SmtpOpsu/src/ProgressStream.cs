/*
 * Passes reads through to an inner stream and counts the bytes. It reports progress to a
 * MimeMessage as a stage number scaled between startStage and endStage. The stage range, the
 * message and the lock object are kept in an EcCurve.CurveBuilder as size, cofactor, cache and
 * payload.
 */
using System.Reflection;

namespace SmtpOpsu
{
	internal sealed class ProgressStream : StreamWrapper2
	{
		private StreamWrapper2 inner;

		private long reportInterval;

		private long bytesRead = 0L;

		private long lastReported = 0L;

		private EcCurve.CurveBuilder progress = new EcCurve.CurveBuilder();

		internal ProgressStream(StreamWrapper2 source, long totalLength, int startStage, int endStage, MimeMessage message, object syncRoot)
		{
			this.inner = source;
			TotalLength = totalLength;
			progress.size = startStage;
			progress.cofactor = endStage;
			progress.cache = message;
			progress.payload = syncRoot;
			// Aims at roughly one report per stage step: a total of 1000 over stages 10 to 20
			// gives 100 bytes; an empty or reversed range uses 1000000.
			reportInterval = endStage > startStage ? TotalLength / (endStage - startStage) : 1000000L;
		}

		private void UpdateProgress(int count)
		{
			bytesRead += count;
			if (bytesRead - lastReported > reportInterval)
			{
				object syncRoot;
				LockGuard.EnterLock(syncRoot = progress.payload, 72, 56);
				try
				{
					if (TotalLength != 0)
					{
						// Scales linearly: 250 of 1000 bytes over stages 10 to 20 gives 10 +
						// 250*10/1000 = 12. With TotalLength 0 no notice is sent, but lastReported
						// still advances.
						progress.cache.NotifyStage(progress.size + (int)(bytesRead * (progress.cofactor - progress.size) / TotalLength));
					}
					lastReported = bytesRead;
				}
				finally
				{
					Pkcs12CertificateStore.ReleaseResources(syncRoot, 432, 492);
				}
			}
		}

		public override int ReadByte()
		{
			int result = this.inner.ReadByte();
			UpdateProgress(1);
			return result;
		}

		public override int Read(byte[] buffer)
		{
			int count = this.inner.Read(buffer);
			UpdateProgress(count);
			return count;
		}

		public override int ReadRange(byte[] buffer, int offset, int count)
		{
			int read = this.inner.ReadRange(buffer, offset, count);
			UpdateProgress(read);
			return read;
		}

		public override long Seek(long offset)
		{
			long result = this.inner.Seek(offset);
			// Skipped bytes count toward progress but trigger no report.
			bytesRead += offset;
			return result;
		}

		public override void Flush()
		{
			this.inner.Flush();
		}

		internal static object InvokeMethod<T0, T1>(T1 method, T0 target, object[] args, int guard1, char guard2) where T1 : MethodBase
		{
			// The method is invoked only when the two guard values pass this check; otherwise the
			// result is null.
			if ((guard2 ^ guard1) - 88 != 0)
			{
				return null;
			}
			return method.Invoke(target, args);
		}
	}
}
