/*
 * Holds several parts of a data and network layer: a guarded call into a security-context routine,
 * a license object that turns stored bytes into a key string, three Stream wrappers that each
 * forward every member to one inner stream, and a DbCommand that runs its text one statement at a
 * time through the ze routines. The command keeps its text, connection, prepared flag, visibility
 * and timeout in the shared ddx object, and its parameter collection in D. Execute prepares each
 * statement from the text still left, binds parameters when the connection's y is 3, steps it, and
 * hands the last one to a reader or reads its change count. The two state-loop methods switch on a
 * state variable until they reach their return state, and some next states come from lookup-table
 * entries.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;

namespace shared30q
{
    /// <summary>
    /// Wraps SSLSockFilter.InitalizeSecurityContext behind a state loop, so the routine runs only
    /// on the path where key and check pass the test in state 4.
    /// </summary>
    internal sealed class TUq
    {
        internal static System.Collections.Generic.Dictionary<string,int> switchMap1;
        internal static System.Collections.Generic.Dictionary<string,int> switchMap2;
        internal static System.Collections.Generic.Dictionary<string,int> switchMap3;
        internal static System.Collections.Generic.Dictionary<string,int> switchMap4;

        /// <summary>
        /// Starts in state 0, which clears pass and moves to the test in state 4. That test goes
        /// either to state 7, which makes the real call, or to state 5, which sets key as the
        /// result. The ref arguments pass straight through, so anything the callee writes to
        /// attributes, expiry, context and output reaches the caller. targetName is cast through
        /// object to string, so a non-null T0 of another type throws InvalidCastException.
        /// </summary>
        internal static int InitializeSecurityContext<T0, T1>(T1 credential, T0 targetName, uint requirements, ref uint attributes, ref ulong expiry, ref nsoftware.Sys.Internal.Public.SecHandle context, ref nsoftware.Sys.Internal.Public.SecBuffer output, int key, char check)
            where T0: class where T1: nsoftware.Sys.Internal.Public.SecHandle
        {
            // result stays 0 unless state 5 or state 7 assigns it, and state 6 returns it as is.
            int result = 0;
            // pass is cleared in states 0 and 3 and raised in states 2, 8 and 10. State 4 XORs it
            // into its test, so a later trip through the test needs a different key and check to
            // match.
            int pass = 0;
            int state = 0;
            // States 2, 5 and 9 get their next state by subtracting a fixed number from one entry
            // of these tables, so the path after those states depends on the table contents.
            System.Char[] table1 = ss.US;
            System.Char[] table2 = RW.UD;
            System.Char[] table3 = OU.A;
            System.Int32[] table4 = WJ.J;
            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 3:
                        // The entry state and the restart state both reset the counter before the
                        // test, so a fresh run always tests with pass at 0.
                        pass = 0;
                        state = 4;
                        break;
                    case 1:
                        state = 4;
                        break;
                    case 2:
                    case 8:
                    case 10:
                        pass++;
                        // After a counted pass, this chooses which of the two tables supplies the
                        // next state.
                        if (((check * check) + check) % 2 != 0)
                        {
                            state = table2[86] - 13878;
                        }
                        else
                        {
                            state = table3[106] - 45317;
                        }
                        break;
                    case 4:
                        if ((((key ^ check) - 45) ^ pass) == 0)
                        {
                            state = 7;
                        }
                        else
                        {
                            state = 5;
                        }
                        break;
                    case 5:
                        // On the failing path the result is key itself, not a status returned by
                        // the security routine.
                        result = key;
                        state = table1[273] - 52113;
                        break;
                    case 6:
                        return result;
                    case 7:
                        // The status returned by the routine becomes result, and state 10 then
                        // counts the pass.
                        result = nsoftware.Sys.Internal.Public.SSLSockFilter.InitalizeSecurityContext(credential, (string)(object)targetName, requirements, ref attributes, ref expiry, ref context, ref output);
                        state = 10;
                        break;
                    case 9:
                        state = table4[144] - 53347;
                        break;
                    // Any unknown state, including one produced by a table lookup, restarts at
                    // state 3, which clears pass again.
                    default:
                        state = 3;
                        break;
                }
            }
        }
    }
}

namespace shared30q
{
    /// <summary>
    /// Handler shape that takes the sender and a RowUpdatingEventArgs.
    /// </summary>
    internal delegate void TqT(object sender, RowUpdatingEventArgs e);
}

namespace shared30q
{
    internal sealed partial class k: System.ComponentModel.License
    {
        /// <summary>
        /// Stores the given array itself as y, without a copy. LicenseKey reads y again on every
        /// call, so later changes to the caller's array show up in the key.
        /// </summary>
        public k(byte[] keyData)
        {
            y = keyData;
        }

        ///<summary>
        ///Returns the key for this license.
        ///</summary>
        public override string LicenseKey
        {
            // Passes the whole of y, from offset 0 for y.Length bytes, to I.f on every read and
            // casts the result to string. After Dispose, or when the constructor got null, the
            // getter returns an empty string instead.
            get 
            {
                object key;
                if (((y != null)))
                {
                    key = shared30q.I.f(y,0,y.Length);
                }
                else
                {
                    key = "";
                }
                return (string)key;
            }
        }

        ///<summary>
        ///Disposes the resources used by this instance.
        ///</summary>
        public override void Dispose()
        {
            // Clearing y makes later LicenseKey reads return the empty string instead of calling
            // I.f.
            y = null;
        }

        /// <summary>
        /// Returns either DateTime.UtcNow, set in states 1, 9 and 10, or default(DateTime), set in
        /// state 8, depending on where the table lookups lead. The loop starts in state 6, which
        /// clears pass and goes to the test in state 3. That test is ((key ^ check) - 70) ^ pass ==
        /// 0. With pass 0 it holds when key ^ check is 70, for example key 'F' (70) and check 0,
        /// and each outcome picks a different entry of table1 as the next state.
        /// </summary>
        internal static System.DateTime GetCurrentTime(char key, short check)
        {
            System.DateTime result = default(System.DateTime);
            // parity is recomputed in state 2 as key * key + key, and state 7 uses it to choose
            // between two table entries.
            int parity = 0;
            int pass = 0;
            int state = 6;
            System.Char[] table1 = va.M;
            System.Byte[] table2 = Ih.UW;
            System.Int32[] table3 = MelmeTro.FeedOps.AsyncState.v;
            System.Char[] table4 = OU.A;
            while (true)
            {
                switch (state)
                {
                    case 0:
                    case 11:
                        state = table4[6] - 23256;
                        break;
                    case 1:
                    case 9:
                    case 10:
                        result = System.DateTime.UtcNow;
                        state = 2;
                        break;
                    case 2:
                        // Counts the pass after a value has been stored, so a later trip through
                        // state 3 tests against the new pass value.
                        pass++;
                        parity = (key * key);
                        parity = (key + parity);
                        state = 7;
                        break;
                    case 3:
                        if ((((key ^ check) - 70) ^ pass) == 0)
                        {
                            state = table1[275] - 32545;
                        }
                        else
                        {
                            state = table1[199] - 2793;
                        }
                        break;
                    case 5:
                        return result;
                    case 6:
                        pass = 0;
                        state = 3;
                        break;
                    case 7:
                        if ((parity % 2) != 0)
                        {
                            state = table3[246] - 16659;
                        }
                        else
                        {
                            state = table2[43] - table2[20];
                        }
                        break;
                    case 8:
                        // State 8 stores the zero DateTime and then joins the same counting step
                        // as the UtcNow path.
                        result = default(System.DateTime);
                        state = 2;
                        break;
                    // Unknown states restart at state 6, which clears pass before the test.
                    default:
                        state = 6;
                        break;
                }
            }
        }

        internal sealed class T
        {
            internal T()
            {
            }
        }
    }
}
namespace shared30q
{
    internal sealed partial class GO: MelmeTro.RSBFileService
    {
        private sealed partial class ry: Stream
        {
            /// <summary>
            /// Keeps the request in bvf.a and passes it, together with the text "POST", to vT.G. It
            /// then stores the IDisposable that vR.S returns for the request as the inner stream
            /// bvf.F. That value is hard-cast to Stream, so a result of another type throws
            /// InvalidCastException inside the constructor.
            /// </summary>
            public ry(System.Net.HttpWebRequest request)
            {
                bvf = new xs.A();
                System.Net.WebRequest webRequest = request;
                bvf.a = (object)webRequest as System.Net.HttpWebRequest;
                shared30q.vT.G<string, System.Net.WebRequest>((bvf.a),"POST",626,'ȫ');
                IDisposable requestStream = shared30q.vR.S<System.Net.WebRequest>((request),1001,940);
                bvf.F = (System.IO.Stream)(object)requestStream;
            }

            /// <summary>
            /// Acts only when disposing is true and bvf.F is still set. It passes bvf.F to fx.T and
            /// the request to BU.j, then clears bvf.F, so a second Dispose(true) does nothing. The
            /// finalizer path, with disposing false, leaves both objects alone.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && bvf.F != null)
                {
                    shared30q.fx.T<System.IO.Stream>((bvf.F),515,559);
                    shared30q.BU.j<System.Net.WebRequest>((bvf.a),45,'K');
                    GO.ry self = this;
                    object empty = null;
                    self.bvf.F = empty as System.IO.Stream;
                }
            }

            /// <summary>
            /// Each member from here on passes bvf.F and its own arguments to one helper and
            /// returns that helper's result unchanged. The wrapper adds no buffering, position
            /// tracking or argument checks of its own.
            /// </summary>
            public override int EndRead(System.IAsyncResult asyncResult)
            {
                int count = shared30q.CG.f<System.IAsyncResult,System.IO.Stream>((bvf.F),(asyncResult),348,'Ŋ');
                return count;
            }

            public override void EndWrite(System.IAsyncResult asyncResult)
            {
                shared30q.RC.p<System.IAsyncResult,System.IO.Stream>((bvf.F),(asyncResult),'Ġ',355);
            }

            public override void Flush()
            {
                shared30q.CO.y<System.IO.Stream>((bvf.F),'µ',189);
            }

            /// <summary>
            /// buffer, offset and count go through unchanged, so the range rules and the count
            /// returned are those of the helper and the inner stream.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = shared30q.Bs.o<System.IO.Stream>((bvf.F),(buffer),(offset),(count),955,935);
                return read;
            }

            public override int ReadByte()
            {
                int value = shared30q.hB.j<System.IO.Stream>((bvf.F),728,734);
                return value;
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                long position = shared30q.ey.T<System.IO.Stream>((bvf.F),(offset),(origin),'´',169);
                return position;
            }

            public override void SetLength(long length)
            {
                shared30q.fO.t<System.IO.Stream>((bvf.F),(length),739,663);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                shared30q.zf.t<System.IO.Stream>((bvf.F),(buffer),(offset),(count),129,180);
            }

            public override void WriteByte(byte value)
            {
                shared30q.zR.u<System.IO.Stream>((bvf.F),(byte)value,'ϣ',951);
            }

            /// <summary>
            /// CanRead and CanSeek call the same fU.a helper on bvf.F and differ only in the two
            /// extra numeric arguments.
            /// </summary>
            public override bool CanRead
            {
                get 
                {
                    bool result = shared30q.fU.a<System.IO.Stream>((bvf.F),410,'Ƭ');
                    return result;
                }
            }

            public override bool CanSeek
            {
                get 
                {
                    bool result = shared30q.fU.a<System.IO.Stream>((bvf.F),300,'ę');
                    return result;
                }
            }

            /// <summary>
            /// CanWrite goes through MelmeTro.FileOps.Copy.S instead of fU.a.
            /// </summary>
            public override bool CanWrite
            {
                get 
                {
                    bool result = MelmeTro.FileOps.Copy.S<System.IO.Stream>((bvf.F),292,296);
                    return result;
                }
            }

            public override long Length
            {
                get 
                {
                    long length = shared30q.Rz.F<System.IO.Stream>((bvf.F),419,506);
                    return length;
                }
            }

            /// <summary>
            /// The getter and setter use different helpers, Rl.H and zM.j. The setter widens the
            /// value to long before passing it on.
            /// </summary>
            public override long Position
            {
                get 
                {
                    long position = shared30q.Rl.H<System.IO.Stream>((bvf.F),520,619);
                    return position;
                }
                set 
                {
                    shared30q.zM.j<System.IO.Stream>((bvf.F),(long)(value),1022,'ϳ');
                }
            }
        }
    }
}
namespace shared30q
{
    internal sealed partial class GM: MelmeTro.RSBFileService
    {
        private sealed partial class rC: Stream
        {
            /// <summary>
            /// Builds a GM.rO from source and uses the stream returned by P.s() as the inner stream
            /// E. P is kept for the lifetime of the wrapper so that Dispose can call P.y() after
            /// releasing E.
            /// </summary>
            public rC(GM.rQ source)
            {
                P = new GM.rO(source);
                E = P.s();
            }

            /// <summary>
            /// The order is fixed: E goes to FeedOps.Diff.t before P.y() runs, and E is cleared
            /// last. A repeated Dispose(true) therefore finds E null and skips both calls.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && E != null)
                {
                    MelmeTro.FeedOps.Diff.t<System.IO.Stream>((E),'˭','ˮ');
                    P.y();
                    E = null;
                }
            }

            /// <summary>
            /// Every member below passes E and its arguments to the same helper family that GO.ry
            /// uses, each with its own numeric arguments, and returns the result unchanged.
            /// </summary>
            public override int EndRead(System.IAsyncResult asyncResult)
            {
                int count = shared30q.CG.f<System.IAsyncResult,System.IO.Stream>((E),(asyncResult),874,'ͼ');
                return count;
            }

            public override void EndWrite(System.IAsyncResult asyncResult)
            {
                shared30q.RC.p<System.IAsyncResult,System.IO.Stream>((E),(asyncResult),'˟',668);
            }

            public override void Flush()
            {
                shared30q.CO.y<System.IO.Stream>((E),'½',181);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = shared30q.Bs.o<System.IO.Stream>((E),(buffer),(offset),(count),504,484);
                return read;
            }

            public override int ReadByte()
            {
                int value = shared30q.hB.j<System.IO.Stream>((E),304,310);
                return value;
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                long position = shared30q.ey.T<System.IO.Stream>((E),(offset),(origin),'P',77);
                return position;
            }

            public override void SetLength(long length)
            {
                shared30q.fO.t<System.IO.Stream>((E),(length),509,393);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                shared30q.zf.t<System.IO.Stream>((E),(buffer),(offset),(count),739,726);
            }

            public override void WriteByte(byte value)
            {
                shared30q.zR.u<System.IO.Stream>((E),(byte)value,'ɪ',574);
            }

            public override bool CanRead
            {
                get 
                {
                    bool result = shared30q.fU.a<System.IO.Stream>((E),395,'ƽ');
                    return result;
                }
            }

            public override bool CanSeek
            {
                get 
                {
                    bool result = shared30q.fU.a<System.IO.Stream>((E),349,'Ũ');
                    return result;
                }
            }

            public override bool CanWrite
            {
                get 
                {
                    bool result = MelmeTro.FileOps.Copy.S<System.IO.Stream>((E),82,94);
                    return result;
                }
            }

            public override long Length
            {
                get 
                {
                    long length = shared30q.Rz.F<System.IO.Stream>((E),524,597);
                    return length;
                }
            }

            /// <summary>
            /// Reads and writes of Position both go to the inner stream, so this wrapper keeps no
            /// position of its own.
            /// </summary>
            public override long Position
            {
                get 
                {
                    long position = shared30q.Rl.H<System.IO.Stream>((E),680,715);
                    return position;
                }
                set 
                {
                    shared30q.zM.j<System.IO.Stream>((E),(long)(value),436,'ƹ');
                }
            }
        }
    }
}
namespace shared30q
{
    internal sealed partial class Gy: MelmeTro.RSBFileService
    {
        private sealed partial class ra: Stream
        {
            /// <summary>
            /// Builds a Gy.rW from source and uses the stream returned by B.f() as the inner stream
            /// bwa. B is kept so that Dispose can call B.oV() after releasing bwa.
            /// </summary>
            public ra(Gy.rE source)
            {
                B = new Gy.rW(source);
                bwa = B.f();
            }

            /// <summary>
            /// bwa goes to FeedOps.Diff.t before B.oV() runs, and bwa is cleared last, so only the
            /// first Dispose(true) makes these calls.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && bwa != null)
                {
                    MelmeTro.FeedOps.Diff.t<System.IO.Stream>((bwa),'̌','̏');
                    B.oV();
                    bwa = null;
                }
            }

            /// <summary>
            /// Like the other two wrappers, each member below forwards bwa and its arguments to a
            /// helper and returns the result as is.
            /// </summary>
            public override int EndRead(System.IAsyncResult asyncResult)
            {
                int count = shared30q.CG.f<System.IAsyncResult,System.IO.Stream>((bwa),(asyncResult),454,'ǐ');
                return count;
            }

            public override void EndWrite(System.IAsyncResult asyncResult)
            {
                shared30q.RC.p<System.IAsyncResult,System.IO.Stream>((bwa),(asyncResult),'\r',78);
            }

            public override void Flush()
            {
                shared30q.CO.y<System.IO.Stream>((bwa),'ǵ',509);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = shared30q.Bs.o<System.IO.Stream>((bwa),(buffer),(offset),(count),522,534);
                return read;
            }

            public override int ReadByte()
            {
                int value = shared30q.hB.j<System.IO.Stream>((bwa),178,180);
                return value;
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                long position = shared30q.ey.T<System.IO.Stream>((bwa),(offset),(origin),'ʚ',647);
                return position;
            }

            public override void SetLength(long length)
            {
                shared30q.fO.t<System.IO.Stream>((bwa),(length),875,799);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                shared30q.zf.t<System.IO.Stream>((bwa),(buffer),(offset),(count),985,1004);
            }

            public override void WriteByte(byte value)
            {
                shared30q.zR.u<System.IO.Stream>((bwa),(byte)value,'Ŕ',256);
            }

            public override bool CanRead
            {
                get 
                {
                    bool result = shared30q.fU.a<System.IO.Stream>((bwa),256,'Ķ');
                    return result;
                }
            }

            public override bool CanSeek
            {
                get 
                {
                    bool result = shared30q.fU.a<System.IO.Stream>((bwa),358,'œ');
                    return result;
                }
            }

            public override bool CanWrite
            {
                get 
                {
                    bool result = MelmeTro.FileOps.Copy.S<System.IO.Stream>((bwa),777,773);
                    return result;
                }
            }

            public override long Length
            {
                get 
                {
                    long length = shared30q.Rz.F<System.IO.Stream>((bwa),256,345);
                    return length;
                }
            }

            public override long Position
            {
                get 
                {
                    long position = shared30q.Rl.H<System.IO.Stream>((bwa),115,16);
                    return position;
                }
                set 
                {
                    shared30q.zM.j<System.IO.Stream>((bwa),(long)(value),192,'Í');
                }
            }
        }
    }
}
namespace shared30q
{
    [ToolboxItem(false)]
    internal partial class zW: DbCommand,ICloneable
    {
        /// <summary>
        /// Each constructor creates a new ddx and marks it not prepared and visible at design time.
        /// This one sets the command text to an empty string and leaves the connection and
        /// transaction unset.
        /// </summary>
        public zW()
        {
            ddx = new MelmeTro.SchedulerOps.ListTasks.P();
            bool prepared = false;
            ddx.c = prepared;
            bool visible = true;
            ddx.e = visible;
            System.Collections.IEnumerable text = "";
            ddx.a = (string)(object)(text);
        }

        /// <summary>
        /// Keeps commandText exactly as given, null included, and sets no connection.
        /// </summary>
        public zW(string commandText)
        {
            ddx = new MelmeTro.SchedulerOps.ListTasks.P();
            bool prepared = false;
            ddx.c = prepared;
            bool visible = true;
            ddx.e = visible;
            System.Collections.Generic.IEnumerable<char> text = (System.Collections.Generic.IEnumerable<char>)commandText;
            ddx.a = (string)(object)(text);
        }

        /// <summary>
        /// Also stores connection in ddx.j. The DbConnection cast only widens the type, so a null
        /// connection stays null.
        /// </summary>
        public zW(string commandText, zB connection)
        {
            ddx = new MelmeTro.SchedulerOps.ListTasks.P();
            bool prepared = false;
            ddx.c = prepared;
            bool visible = true;
            ddx.e = visible;
            System.IComparable<string> text = (System.IComparable<string>)commandText;
            ddx.a = (string)(object)(text);
            System.Data.Common.DbConnection dbConnection = (System.Data.Common.DbConnection)connection;
            ddx.j = (zB)(object)dbConnection;
        }

        /// <summary>
        /// This is the only constructor that sets a transaction, and Clone uses it. A clone
        /// therefore gets the same text, connection and transaction, no parameters, and whatever a
        /// new object holds for CommandType, UpdatedRowSource and the timeout.
        /// </summary>
        public zW(string commandText, zB connection, TqU transaction)
        {
            ddx = new MelmeTro.SchedulerOps.ListTasks.P();
            bool prepared = false;
            ddx.c = prepared;
            bool visible = true;
            ddx.e = visible;
            System.ICloneable text = (System.ICloneable)commandText;
            ddx.a = (object)(text) as string;
            System.ICloneable dbConnection = (System.ICloneable)connection;
            ddx.j = (zB)(object)(dbConnection);
            ddw = transaction;
        }

        public override string CommandText
        {
            get 
            {
                System.ICloneable text = ddx.a;
                return (string)(object)(text);
            }
            // Changing the text clears ddx.c, so the command counts as not prepared until Prepare
            // runs again.
            set 
            {
                zW command = this;
                object text = value;
                command.ddx.a = (string)(text);
                zW self = this;
                bool prepared = false;
                self.ddx.c = prepared;
            }
        }

        public override int CommandTimeout
        {
            get 
            {
                int timeout = ddx.bwt;
                return timeout;
            }
            set 
            {
                zW command = this;
                int timeout = value;
                command.ddx.bwt = timeout;
            }
        }

        public override System.Data.CommandType CommandType
        {
            get 
            {
                System.Data.CommandType type = E;
                return type;
            }
            set 
            {
                E = value;
            }
        }

        protected override System.Data.Common.DbConnection DbConnection
        {
            get 
            {
                System.ComponentModel.Component connection = ddx.j;
                return (System.Data.Common.DbConnection)(object)(connection);
            }
            set 
            {
                zW command = this;
                // The value is hard-cast to zB. A DbConnection of another type throws
                // InvalidCastException, and null clears the connection.
                System.Data.Common.DbConnection connection = (zB)(object)value;
                command.ddx.j = (zB)(object)(connection);
            }
        }

        public new zB Connection
        {
            get 
            {
                System.ICloneable connection = ddx.j;
                return (zB)(object)(connection);
            }
            set 
            {
                zW command = this;
                System.ICloneable connection = (ICloneable)value;
                command.ddx.j = (object)(connection) as zB;
            }
        }

        /// <summary>
        /// The collection is created on first read and kept in D. BindParameters returns early
        /// while D is still null, so placeholders are never bound for a command whose Parameters
        /// was never read.
        /// </summary>
        public new zy Parameters
        {
            get 
            {
                System.Data.Common.DbParameterCollection parameters;
                if (((D==null)))
                {
                    D = new zy();
                }
                parameters = D;
                return (object)(parameters) as zy;
            }
        }

        protected override System.Data.Common.DbParameterCollection DbParameterCollection
        {
            get 
            {
                object parameters = Parameters;
                return parameters as System.Data.Common.DbParameterCollection;
            }
        }

        protected override System.Data.Common.DbTransaction DbTransaction
        {
            get 
            {
                System.Data.IDbTransaction transaction = ddw;
                return (object)(transaction) as System.Data.Common.DbTransaction;
            }
            set 
            {
                // Hard cast to TqU: null clears the transaction, and a transaction of another type
                // throws InvalidCastException.
                ddw = (TqU)(object)(value);
            }
        }

        public override bool DesignTimeVisible
        {
            get 
            {
                bool visible = ddx.e;
                return visible;
            }
            set 
            {
                zW command = this;
                bool visible = value;
                command.ddx.e = visible;
            }
        }

        public override System.Data.UpdateRowSource UpdatedRowSource
        {
            get 
            {
                System.Data.UpdateRowSource source = F;
                return source;
            }
            set 
            {
                F = value;
            }
        }

        /// <summary>
        /// Reads the count through ze.vI on the connection's G. Execute calls this only after
        /// stepping the last statement, so the count belongs to that statement.
        /// </summary>
        internal int GetChangeCount()
        {
            int changes = ze.vI(ddx.j.G);
            return changes;
        }

        /// <summary>
        /// Handles each placeholder of the statement, numbered from 1 through ze.lt(statement). It
        /// returns at once when D was never created or when Ml.v on D gives 0. Each bind result
        /// must equal zJ.D, and a value type that matches no branch throws ApplicationException, so
        /// one bad parameter stops binding partway.
        /// </summary>
        private void BindParameters(ze.EZ statement)
        {
            if (D == null)
            {
                return;
            }
            if (shared30q.Ml.v<System.Data.Common.DbParameterCollection>(D, 716, 'ʻ') == 0)
            {
                return;
            }
            int count = ze.lt(statement);
            for (int index = 1; index <= count; index++)
            {
                // TqB.R on the placeholder name decides the lookup: when it returns false the
                // parameter is found by that name, and when true it is found by position.
                System.IConvertible name = ze.aD(statement, index);
                zG parameter;
                if (!TqB.R<string>((object)name as string, 67, 22))
                {
                    parameter = (object)MelmeTro.FeedOps.HttpProxySettings.X<string, System.Data.Common.DbParameterCollection>(D, (string)(object)name, 'Ő', 341) as zG;
                }
                else
                {
                    // Placeholders count from 1 and the collection counts from 0, so placeholder
                    // index 1 uses item 0.
                    parameter = (object)shared30q.Ul.h<System.Data.Common.DbParameterCollection>(D, index - 1, 'ǧ', 393) as zG;
                }

                // When ArgConverter.O on the parameter gives null, the index goes to ze.al and the
                // loop moves on without running the type checks.
                if (MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 153, 243) == null)
                {
                    ze.al(statement, index);
                    continue;
                }

                zJ result;
                object valueType = shared30q.RC.b<object>(MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 866, 776), 'Ϗ', 1012);
                if (MelmeTro.Formatters.SingleValueNotNullFormatter.q<System.Type>((System.Type)valueType, 1009, 1008))
                {
                    valueType = yq.h<System.Type>((System.Type)valueType, 934, 912);
                }

                // The branches are tried in order and the first type match wins. bool, byte, char,
                // short, int, sbyte and ushort go through ze.LR; double and float go through
                // ze.LH; uint and long go through ze.LK; text forms go through ze.Ky.
                if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(string), 889, 783))
                {
                    string text = (string)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 150, 252);
                    // Strings are passed with a length of -1 instead of a counted length.
                    result = (zJ)ze.Ky(statement, index, text, -1, null);
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(System.DBNull), 390, 496))
                {
                    result = (zJ)ze.al(statement, index);
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(bool), 905, 1023))
                {
                    bool flag = (bool)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 384, 490);
                    // true binds as 1 and false as 0.
                    result = (zJ)ze.LR(statement, index, flag ? 1 : 0);
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(byte), 272, 358))
                {
                    result = (zJ)ze.LR(statement, index, (byte)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 955, 977));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>(valueType as System.Type, typeof(char), 554, 604))
                {
                    result = (zJ)ze.LR(statement, index, (char)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 215, 189));
                }
                else if (MelmeTro.Formatters.SingleValueNotNullFormatter.q<System.Type>(valueType as System.Type, 780, 781))
                {
                    result = (zJ)ze.LR(statement, index, (int)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 985, 947));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(short), 650, 764))
                {
                    result = (zJ)ze.LR(statement, index, (short)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 961, 939));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(int), 964, 946))
                {
                    result = (zJ)ze.LR(statement, index, (int)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 608, 522));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>(valueType as System.Type, typeof(sbyte), 80, 38))
                {
                    result = (zJ)ze.LR(statement, index, (sbyte)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 483, 393));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>(valueType as System.Type, typeof(ushort), 142, 248))
                {
                    result = (zJ)ze.LR(statement, index, (ushort)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 731, 689));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>(valueType as System.Type, typeof(System.DateTime), 795, 877))
                {
                    System.DateTime date = (System.DateTime)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 1006, 900);
                    // The DateTime is passed with the pattern yyyy-MM-dd HH:mm:ss.fff to
                    // FeedOps.Random.j, and the text it returns is bound with length -1.
                    result = (zJ)ze.Ky(statement, index, MelmeTro.FeedOps.Random.j<string>(ref date, "yyyy-MM-dd HH:mm:ss.fff", 'ϑ', 963), -1, null);
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>(valueType as System.Type, typeof(decimal), 828, 842))
                {
                    // The format provider comes from MelmeTro.FileOps.Write.I. The decimal is bound
                    // as that text and not as a floating-point number, with its length from lf.F.
                    System.IComparable number = ((decimal)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 202, 160)).ToString((System.IFormatProvider)MelmeTro.FileOps.Write.I(814, 'ͽ'));
                    result = (zJ)ze.Ky(statement, index, (object)number as string, lf.F<string>((object)number as string, 'ɳ', 'ɓ'), null);
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(double), 666, 748))
                {
                    result = (zJ)ze.LH(statement, index, (double)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 202, 160));
                }
                else if (MelmeTro.Formatters.SingleValueFormatter.F<System.Type, System.Type>((System.Type)valueType, typeof(float), 281, 367))
                {
                    result = (zJ)ze.LH(statement, index, (float)MelmeTro.RSBTemplatePanel.ArgConverter.O<System.Data.Common.DbParameter>(parameter, 28, 118));
                }
                else if ((valueType as System.Type).Equals(typeof(uint)))
                {
                    // uint and long values are read straight from parameter.Value, and both reach
                    // the same ze.LK call.
                    result = (zJ)ze.LK(statement, index, (uint)parameter.Value);
                }
                else if (((System.Type)valueType).Equals(typeof(long)))
                {
                    result = (zJ)ze.LK(statement, index, (long)parameter.Value);
                }
                else if ((valueType as System.Type).Equals(typeof(byte[])))
                {
                    // A byte array is bound with its own Length, so an empty array is bound with
                    // length 0.
                    result = (zJ)ze.Kq(statement, index, (byte[])parameter.Value, ((byte[])parameter.Value).Length, null);
                }
                else if ((valueType as System.Type).Equals(typeof(System.Guid)))
                {
                    // A Guid is bound as its ToString text with that text's length, which is 36
                    // characters for the default Guid format.
                    result = (zJ)ze.Ky(statement, index, parameter.Value.ToString(), parameter.Value.ToString().Length, null);
                }
                else
                {
                    throw new System.ApplicationException("Unkown Parameter Type");
                }

                // Any bind result other than zJ.D aborts binding. The exception message appends
                // the zJ value that came back.
                if (result != zJ.D)
                {
                    throw new System.ApplicationException("Sqlite error in bind " + result);
                }
            }
        }

        /// <summary>
        /// Passes sql and lf.F of sql to ze.hN with the connection's G. ze.hN fills statement and
        /// remaining through ref, and Execute uses remaining as the input for its next pass. Any
        /// result other than zJ.D throws zl with ddx.j.G.r and the current error text.
        /// </summary>
        private void PrepareStatement(string sql, ref string remaining, ref ze.EZ statement)
        {
            zJ result = (zJ)ze.hN(ddx.j.G, sql, lf.F<string>(sql, 'Ϥ', 'τ'), ref statement, ref remaining);
            if (result != zJ.D)
            {
                throw new zl(ddx.j.G.r, LastErrorMessage());
            }
        }

        /// <summary>
        /// Drops Step's return value and out values, so only the exceptions Step throws have an
        /// effect here. The statement is stepped exactly once whatever it returns.
        /// </summary>
        private void StepStatement(ze.EZ statement)
        {
            int columnCount;
            System.IntPtr first, second;
            Step(statement, out columnCount, out first, out second);
        }

        /// <summary>
        /// Calls ze.lw once. zJ.I or zJ.F throws za with ddx.j.G.r and a message made from the
        /// error text, a newline and statement.X. zJ.T throws zM, and zJ.E throws za with no
        /// arguments. Any other result returns normally, and the method returns true only for
        /// zJ.II. On every path that returns, both pointers are zero and columnCount comes from
        /// ze.lA.
        /// </summary>
        internal bool Step(ze.EZ statement, out int columnCount, out System.IntPtr first, out System.IntPtr second)
        {
            zJ result = (zJ)ze.lw(statement);
            if (result == zJ.I || result == zJ.F)
            {
                throw new za(ddx.j.G.r, Tqx.D<string, string, string>(LastErrorMessage(), "\n", statement.X, 374, 'Ă'));
            }
            first = System.IntPtr.Zero;
            second = System.IntPtr.Zero;
            columnCount = ze.lA(statement);
            if (result == zJ.T)
            {
                throw new zM();
            }
            if (result == zJ.E)
            {
                throw new za();
            }
            return result == zJ.II;
        }

        /// <summary>
        /// Copies only the text, connection and transaction, through the three-argument
        /// constructor, so the prepared flag starts false in the copy.
        /// </summary>
        object System.ICloneable.Clone()
        {
            object copy = new zW(ddx.a, ddx.j, ddw);
            return copy;
        }

        public override void Cancel()
        {
        }

        /// <summary>
        /// Only sets the prepared flag in ddx.c. Nothing is compiled or checked at this point.
        /// </summary>
        public override void Prepare()
        {
            if (!ddx.c)
            {
                zW command = this;
                bool prepared = true;
                command.ddx.c = prepared;
            }
        }

        /// <summary>
        /// Parameters are created as zG, the type that BindParameters casts collection items to.
        /// </summary>
        protected override System.Data.Common.DbParameter CreateDbParameter()
        {
            System.MarshalByRefObject parameter = new zG();
            return (System.Data.Common.DbParameter)(object)parameter;
        }

        /// <summary>
        /// Runs every statement without a reader and returns the change count of the last statement
        /// only.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            int changes;
            Execute(System.Data.CommandBehavior.Default, false, out changes);
            int result = changes;
            return result;
        }

        /// <summary>
        /// Runs the command through ExecuteReader. When the reader is a zR and Union.rD.h on it
        /// returns true, column 0 is read with Ms.D and la.D is called on the reader before that
        /// value is returned. In every other case the result is null.
        /// </summary>
        public override object ExecuteScalar()
        {
            System.Data.IDataReader reader = ExecuteReader();
            object result;
            if (reader is zR && MelmeTro.FeedOps.Union.rD.h<System.Data.Common.DbDataReader>((zR)reader, 'ǽ', 'ǝ'))
            {
                object value = Ms.D<System.Data.Common.DbDataReader>((zR)reader, 0, 290, 'đ');
                la.D<System.Data.Common.DbDataReader>((zR)reader, 1019, 949);
                result = value;
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Asks Execute for a reader and discards the change count.
        /// </summary>
        public new zR ExecuteReader(System.Data.CommandBehavior behavior)
        {
            int changes;
            System.IDisposable reader = Execute(behavior, true, out changes);
            return (zR)(object)reader;
        }

        public new zR ExecuteReader()
        {
            System.Data.IDataRecord reader = ExecuteReader(System.Data.CommandBehavior.Default);
            return (object)reader as zR;
        }

        protected override System.Data.Common.DbDataReader ExecuteDbDataReader(System.Data.CommandBehavior behavior)
        {
            System.Collections.IEnumerable reader = ExecuteReader(behavior);
            return (System.Data.Common.DbDataReader)(object)reader;
        }

        /// <summary>
        /// First passes this command to fJ.H, then runs ddx.a through FeedOps.Common.s to get the
        /// text still to run. ddx.j.t() is called before the loop and ddx.j.J() in the outer
        /// finally, so J runs even when preparing, binding or stepping throws. Each pass prepares
        /// one statement from remaining, and that statement is the last when lf.F of the new
        /// remaining is 0. The last statement either becomes a new zR, when returnReader is set, or
        /// is stepped and its change count read. Earlier statements are stepped once and their
        /// changes are not counted.
        /// </summary>
        public zR Execute(System.Data.CommandBehavior behavior, bool returnReader, out int changes)
        {
            fJ.H<System.Data.Common.DbCommand>(this, 571, 519);
            string remaining = MelmeTro.FeedOps.Common.s<string>(ddx.a, 898, 949);
            ddx.j.t();
            changes = 0;
            try
            {
                while (true)
                {
                    ze.EZ statement = null;
                    string current = remaining;
                    PrepareStatement(current, ref remaining, ref statement);
                    // A prepare that reports success but gives no statement throws a plain
                    // Exception, which ends the whole run.
                    if (statement == null)
                    {
                        throw new System.Exception();
                    }
                    bool isLast = lf.F<string>(remaining, 'ƿ', 'Ɵ') == 0;
                    try
                    {
                        // Parameters are bound only when the connection's y is 3, and then
                        // separately for each statement in the text.
                        if (ddx.j.y == 3)
                        {
                            BindParameters(statement);
                        }
                        if (isLast && returnReader)
                        {
                            return new zR(this, statement, ddx.j.y);
                        }
                        StepStatement(statement);
                        if (isLast)
                        {
                            changes = GetChangeCount();
                        }
                    }
                    finally
                    {
                        // Each statement goes to ze.ul after its turn, also when binding or
                        // stepping throws.
                        ze.ul(statement);
                    }
                    // Returns null for the last statement when no reader was asked for; otherwise
                    // the loop goes on with the next statement from remaining.
                    if (isLast)
                    {
                        return null;
                    }
                }
            }
            finally
            {
                ddx.j.J();
            }
        }

        /// <summary>
        /// Returns the connection's u field as it stands, without querying the connection.
        /// </summary>
        public int GetConnectionStatus()
        {
            int status = ddx.j.u;
            return status;
        }

        /// <summary>
        /// Reads the message for the connection's G through ze.Rc. LastErrorMessage makes the same
        /// call for the exceptions thrown inside this class.
        /// </summary>
        public string GetErrorMessage()
        {
            string message = ze.Rc(ddx.j.G);
            return message;
        }

        private string LastErrorMessage()
        {
            string message = ze.Rc(ddx.j.G);
            return message;
        }
    }
}
