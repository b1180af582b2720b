using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MelmeTro;
using System.IO;
using System.Threading;
using System.Net.Sockets;
namespace AS2Connector34y {

    internal sealed class SettingsMatcher : IPolicyChecker {
        private MelmeTro.As2connectorOps.AppLock.AppLockSettings settings = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();
        internal SettingsMatcher(string a) {
            this.settings.f = a;
        }
        /// <summary>
        /// Only the name is checked; the ManagedFile argument is ignored.
        /// </summary>
        public bool IsAllowed(ManagedFile a, string b) {
            return this.Matches(b);
        }
        private bool Matches(string a) {
            return As2Message.EndsWithToken<string, string>(a, this.settings.f, 720, 641);
        }
        internal static void SetLastWriteTime<T0>(T0 a, DateTime b, char d, int e) where T0 : System.IO.FileSystemInfo {
            a.LastWriteTime = b;
        }
        internal sealed class ScanState {
            internal char Letter;
            internal int Start;

            internal int End;
        }
    }

    /// <summary>
    /// The queue is static, so every pool shares it, and constructing a new pool replaces the queue
    /// the earlier workers read from.
    /// </summary>
    public class WorkerPool {
        private static Queue queue;
        private BearerAuthBuilder.WorkerState state;
        public WorkerPool(int a) {
            this.state.Count = a;
            queue = new Queue();
            this.state.Threads = new Thread[a];
            for (int b = 0; b < a; b++) {
                WorkerPool.Worker worker = new WorkerPool.Worker();
                this.state.Threads[b] = new Thread(new ThreadStart(worker.Run));
                ThreadStarter.M<Thread>(this.state.Threads[b], 559, 'ɾ');
            }
        }
        /// <summary>
        /// The item is added and waiters are pulsed while the queue's monitor is held; the finally
        /// block releases that monitor even if the add throws.
        /// </summary>
        public void Enqueue(object a) {
            Queue h = queue;
            object lockObject = h;
            DsaReaderKey.DisposeLocked<object>(h, 71, 31);
            try {
                QueueAdder.q<object, Queue>(queue, a, 953, 955);
                QueueHelper.PulseQueue(queue);
            } finally {
                System.Threading.Monitor.Exit(lockObject);
            }
        }
        /// <summary>
        /// One stop sentinel is queued per thread, because each worker consumes exactly one
        /// sentinel before it returns.
        /// </summary>
        public void Shutdown() {
            for (int a = 0; a < this.state.Threads.Length; a++)
                this.Enqueue(StopSentinel);
        }
        /// <summary>
        /// While any thread is still running, the result is false; if the queue is also empty at
        /// that point, another sentinel is queued so a worker left waiting can still wake and exit.
        /// </summary>
        public bool AllWorkersStopped() {
            for (int a = 0; a < this.state.Threads.Length; a++) {
                if (EndOfSequenceException.b<Thread>(this.state.Threads[a], 592, 590)) {
                    if (CertificateStore2.BuildLookup<Queue>(queue, 789, 886) == 0) this.Enqueue(StopSentinel);
                    return false;
                }
            }
            return true;
        }
        public static object StopSentinel = new object();
        sealed class Worker {
            public void Run() {
                object item = null;
                // The lock is held only to take an item; the item is processed after the lock is
                // released so other workers can dequeue meanwhile.
                while (true) {
                    Queue lockedQueue = WorkerPool.queue;
                    DsaReaderKey.DisposeLocked<object>(lockedQueue, 279, 335);
                    try {
                        // The wait uses a 100 ms timeout and the count is checked again after
                        // every wake, so a missed pulse costs at most one timeout.
                        while (CertificateStore2.BuildLookup<Queue>(WorkerPool.queue, 144, 243) == 0) {
                            try {
                                QueueHelper.WaitForQueue(WorkerPool.queue, 100);
                            } catch (Exception) {
                            }
                        }
                        // This test reads the item taken on the previous pass, so a sentinel takes
                        // effect one loop later, right after the next wake.
                        if (item == WorkerPool.StopSentinel) return;
                        if (CertificateStore2.BuildLookup<Queue>(WorkerPool.queue, 225, 130) > 0)
                            item = PartnerContext.DequeueItem<Queue>(WorkerPool.queue, 283, 'Č');
                    } finally {
                        CipherUtilities.ReleaseMonitor<object>(lockedQueue, 'Ĥ', 351);
                    }
                    try {
                        // Only Cleanable items are acted on, and any exception from SendAll is
                        // dropped so the worker thread keeps running.
                        if (item is Cleanable) ((Cleanable)item).SendAll();
                    } catch (Exception) {
                    }
                }
            }
        }
    }

    sealed class QueueHelper {
        public static void PulseQueue(object a) {
            MelmeTro.As2connectorOps.CreateCert.PulseWaiters<object>(a, 403, 401);
        }
        public static void WaitForQueue(object a, int d) {
            XxteaCipher.WaitOnLock<object>(a, d, '½', '«');
        }
        internal sealed class Buffers2 {
            internal uint[] values;
            internal byte[] bytes;
            internal int count;
        }
    }

    public class PartnerContext {
        internal RecordList Owner;
        public void SetDataDirectory(string a) {
            this.DataDirectory = a;
        }
        public string DataDirectory = "";
        internal static int GetCodePage<T0>(T0 a, int b, char d) where T0 : System.Text.Encoding {
            return a.CodePage;
        }
        internal static void CloseStream<T0>(T0 a, char b, char d) where T0 : System.IO.Stream {
            a.Close();
        }
        internal static object DequeueItem<T0>(T0 a, int b, char d) where T0 : System.Collections.Queue {
            return a.Dequeue();
        }
        internal sealed class Pair {
            internal IntegerEncoder first;
            internal IntegerEncoder second;
            internal bool isEnabled;
        }
    }

    public class DeletePartnerOperation : PartnerContext, RSBOperation {

        public string Info() {
return "<rsb:info desc='Delete specified trading partner'><ns prefix='a2p' name='http://www.vendor.example/ns?As2profileOps/v1/'/>"+
"<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>"+
"<input name='conn' desc='The connection string' />"+
"<input name='app' desc='The app name of settings.' req='true'/>"+
"<input name='orgname' desc='The organization Name.' required='true'/>"+
"<input name='dbonly' desc='Only delete the partner from the database.' />"+
"<output name='success' desc='If true is success. Otherwise false.'/>"+
"</rsb:info>";
        }
        /// <summary>
        /// When DataDirectory was never set, it is resolved from the "datadir" input mapped to a
        /// physical path.
        /// </summary>
        public void Exec(RSBContext a) {try {
                if(DataDirectory == null || HashDeriveBytes.GetStringLength<string>(DataDirectory, '\u0070', '\u0063')==0) {DataDirectory=a.MapPath(a.GetInput("datadir"));}
string orgName=(string)(a.GetInput("orgname"));string app=(string)(a.GetInput("app"));string conn=(string)(a.GetInput("conn"));string provider=(string)(a.GetInput("provider"));
RSBItem item=(RSBItem)a.CreateItem();
item.SetAttr("paramname","group",0);
// Single quotes in the name are doubled before it is bound as @group.
item.SetAttr("paramvalue",MatchReader.JoinOrReplace<string, string, string>(orgName, "'", "''", 328, 265),0);
item.SetAttr("paramname","app",1);
item.SetAttr("paramvalue",MatchReader.JoinOrReplace<string, string, string>(app, "'", "''", 627, 562),1);
// Properties are deleted before their groups because this statement finds its rows through
// cdata_groups; reversing the two would leave the properties orphaned.
string sqlText ="DELETE FROM cdata_properties WHERE group_id IN (SELECT cdata_groups.id AS group_id FROM cdata_groups, cdata_apps WHERE cdata_groups.group_name=@group AND cdata_apps.app_name=@app AND cdata_groups.app_id=cdata_apps.id)";
SqliteQueryBuilder.ExecuteQuery(a,provider,conn,sqlText,"",item);
sqlText = "DELETE FROM cdata_groups WHERE group_name=@group AND app_id=(SELECT cdata_apps.id FROM cdata_apps WHERE cdata_apps.app_name=@app)";
SqliteQueryBuilder.ExecuteQuery(a,provider,conn,sqlText,"",item);
object dbonly =a.GetInput("dbonly");
// Profile data is removed unless dbonly is non-empty and something other than "false",
// case-insensitive; note "success" is set only on this branch.
if(FileHelper.RY((string)dbonly) || StringUtil.EqualsIgnoreCase((string) dbonly, "false"))
{
As2ConfigClient t2p = new As2ConfigClient();
t2p.SetCertificate(DataDirectory);
t2p.SetEncryption((string)orgName);
a.SetOutput("success","True");
}
}catch(Exception ex){a.SetOutput("success","False");throw MiscHelpers.CreateProtocolException("DeletePartner",FileHelper.RA(ex));}finally{a.PushItem();}
        }
        internal static void SetSocketOption<T0,T1>(T1 a, System.Net.Sockets.SocketOptionLevel b, System.Net.Sockets.SocketOptionName d, T0 e, short h, int i) where T1 : System.Net.Sockets.Socket {
a.SetSocketOption(b, d, (object)e);
        }
        internal sealed class ValueTable {
            internal uint[] values;
        }
    }

}
