/*
 * Session sink that answers duplicate-file queries through OnFlagsUpdated. Every other callback is
 * empty except OnPayloadReceived, which accepts payloads when IsLicensed is set. The check runs
 * only while IsDisabled is true. A name counts as a duplicate when a non-empty file of that name
 * exists under FilePath, or when it matches, ignoring case, an entry in a static list of recently
 * seen names shared by all instances. Entries whose DiffInterval age reaches MaxEntries are
 * removed during the scan, and a name with no match is added to the list.
 */
using System.IO;
using MelmeTro;

namespace QuadeRix
{
   internal sealed class DuplicateFileChecker : ISessionSink, IPublicEventNotifier
   {
      public bool IsLicensed;
      public string FilePath;
      public int MaxEntries;
      public void OnSessionStatus(int code, string message) {}
      public void OnStatusChanged(string name, string value) {}
      public void OnNotificationReceived(string name, string value) {}
      public void OnSessionMessage(int code, string message) {}
      public void OnErrorCode(int code) {}
      public void OnErrorReported(int code, string message) {}
      public void OnRecordUpdate(string name, string value) {}
      /// <summary>
      /// The single-element array works as an out flag and is left unchanged when the sink is not
      /// licensed.
      /// </summary>
      public void OnPayloadReceived(byte[] data, string name, string contentType, string path, bool[] accept)
      {
         if (IsLicensed)
            accept[0] = true;
      }
      public void OnDisconnected(string reason) {}
      public void OnQueryComplete(string first, string second, string third, string fourth, string fifth, bool flag) {}
      public void OnFlagsUpdated(string fileName, string value, bool[] isDuplicate)
      {
         // The flag is reset first, so every early exit and the disabled case report no duplicate.
         isDuplicate[0] = false;
         if (IsDisabled)
         {
            if (!FileUtils.IsNullOrEmpty(FilePath))
            {
               // From here on fileName is the combined path, so when FilePath is set the list
               // stores and compares full paths.
               fileName = FileUtils.CombineRelativePath(FilePath, fileName);
               // A zero-length file does not count as a duplicate.
               if (FileUtils.FileExists(fileName) && FileUtils.GetFileSizeSafe(fileName) > 0L)
               {
                  isDuplicate[0] = true;
                  return;
               }
            }
            try
            {
               entriesLock.AcquireReadLock();
               for (int i = 0; i < entries.CountItems(); i++)
               {
                  TrackedItem item = (TrackedItem)entries.PeekAt(i);
                  if (FlexibleDateTime.Create().DiffInterval(item.formatter, 2) >= MaxEntries)
                  {
                     // After a removal, i is stepped back so the element that shifted into this
                     // slot is still checked.
                     entries.RemoveIndex(i);
                     i--;
                  }
                  else if (TextCodec.EqualsIgnoreCase(fileName, item.FileName))
                  {
                     isDuplicate[0] = true;
                     return;
                  }
               }
            }
            catch (BusException)
            {
            }
            finally
            {
               entriesLock.ReleaseReadLock();
            }
            // This is reached only when no entry matched, so a repeat of this name is flagged next
            // time.
            TrackedItem entry = new TrackedItem();
            entry.FileName = fileName;
            entry.formatter = FlexibleDateTime.Create();
            try
            {
               entriesLock.AcquireWriteLock();
               entries.Add(entry);
            }
            finally
            {
               entriesLock.ReleaseWriteLock();
            }
         }
      }
      public void OnTopicPublished(string topic, string name, string value) {}
      public void OnMessageReceived(string name, string value) {}
      public void OnProgress(int percent) {}
      public void OnDataChunk(int index, long position, int length, byte[] data) {}
      public bool IsDisabled = false;
      /// <summary>
      /// The list is static, so every instance shares it, and each access goes through entriesLock.
      /// </summary>
      private static UntypedList entries = new UntypedList();
      private static SyncLock entriesLock = new SyncLock();
   }
}
