/*
 * Implements an ADO.NET DbCommand that runs its command text one statement at a time through the
 * IQX calls. Execute trims the text, brackets the run with g.IN() and g.Ie(), and on each pass
 * compiles the next statement with Compile, which hands back the unparsed tail. Each compiled
 * statement gets BindParameters when g.N is 3, then is either wrapped in an IQf reader (last
 * statement, reader wanted) or run by ExecuteStatement through Step. The other Execute* methods
 * all funnel into Execute, and the properties mostly pass through to the fields G, g and H.
 */
namespace shared30f {
    [System.ComponentModel.ToolboxItem(false)]
    internal partial class IQe : System.Data.Common.DbCommand, System.ICloneable {
        /// <summary>
        /// Every constructor starts with cxl false and cxm true, so DesignTimeVisible begins true;
        /// only the text, connection and transaction differ between overloads.
        /// </summary>
        public IQe() {
            G = new TI.Y();
            cxl = false;
            cxm = true;
            G.y = "";
        }
        public IQe(string valueOf) {
            G = new TI.Y();
            cxl = false;
            cxm = true;
            G.y = valueOf;
        }
        public IQe(string c, IQG connection) {
            G = new TI.Y();
            cxl = false;
            cxm = true;
            G.y = c;
            g = connection;
        }
        public IQe(string valueOf, IQG connection, Inr transaction) {
            G = new TI.Y();
            cxl = false;
            cxm = true;
            G.y = valueOf;
            g = connection;
            H = transaction;
        }
        public override string CommandText {
            get {
                return G.y;
            }
            // Changing the text clears cxl again, so a later Prepare has to set it anew.
            set {
                G.y = value;
                cxl = false;
            }
        }
        public override int CommandTimeout {
            get {
                return cxk;
            }
            set {
                cxk = value;
            }
        }
        public override System.Data.CommandType CommandType {
            get {
                return D;
            }
            set {
                D = value;
            }
        }
        protected override System.Data.Common.DbConnection DbConnection {
            get {
                return g;
            }
            // Casts to IQG, so assigning any other DbConnection type throws InvalidCastException.
            set {
                g = (IQG) value;
            }
        }
        public new IQG Connection {
            get {
                return g;
            }
            set {
                g = value;
            }
        }
        /// <summary>
        /// Created on first read, so G.L stays null until someone asks for Parameters;
        /// BindParameters relies on that null to skip binding.
        /// </summary>
        public new InI Parameters {
            get {
                if (G.L == null) {
                    G.L = new InI();
                }
                return G.L;
            }
        }
        protected override System.Data.Common.DbParameterCollection DbParameterCollection {
            get {
                return Parameters;
            }
        }
        protected override System.Data.Common.DbTransaction DbTransaction {
            get {
                return H;
            }
            // Same cast rule as DbConnection: only Inr transactions are accepted.
            set {
                H = (Inr) value;
            }
        }
        public override bool DesignTimeVisible {
            get {
                return cxm;
            }
            set {
                cxm = value;
            }
        }
        public override System.Data.UpdateRowSource UpdatedRowSource {
            get {
                return G.p;
            }
            set {
                G.p = value;
            }
        }
        internal int NumChanges() {
            return IQX.jy(g.r);
        }
        /// <summary>
        /// Walks placeholders 1..IQX.XG(d) and picks each value by name, or by position when the
        /// placeholder has no name, then binds it by its runtime type.
        /// </summary>
        private void BindParameters(IQX.FN d) {
            if (G.L == null) {
                return;
            }
            if (G.L.Count == 0) {
                return;
            }
            int i = IQX.XG(d);
            for (int j = 1; j <= i; j++) {
                string name = (string) IQX.nj(d, j);
                Inl parameter;
                // Placeholder numbers are 1-based while the collection is 0-based, so placeholder
                // 2 reads G.L[1].
                if (string.IsNullOrEmpty(name)) {
                    parameter = G.L[j - 1] as Inl;
                } else {
                    parameter = G.L[name] as Inl;
                }
                // A null Value goes to IQX.nQ, the same call DBNull uses below, and its return
                // code is not checked.
                if (parameter.Value == null) {
                    IQX.nQ(d, j);
                } else {
                    object value = parameter.Value;
                    System.Type type = value.GetType();
                    // Enums are swapped for their underlying type first, so an int-backed enum
                    // takes the int branch.
                    if (type.IsEnum) {
                        type = System.Enum.GetUnderlyingType(type);
                    }
                    IQP code;
                    if (type == typeof (string)) {
                        // Strings pass -1 as the length argument, whereas decimal and Guid pass an
                        // explicit character count.
                        code = (IQP) IQX.hQ(d, j, (string) value, -1, null);
                    } else if (type == typeof (System.DBNull)) {
                        code = (IQP) IQX.nQ(d, j);
                    } else if (type == typeof (bool)) {
                        bool flag = (bool) value;
                        // Booleans are bound as integers: true becomes 1, false becomes 0.
                        code = (IQP) IQX.tn(d, j, flag ? 1 : 0);
                    } else if (type == typeof (byte)) {
                        code = (IQP) IQX.tn(d, j, (byte) value);
                    } else if (type == typeof (char)) {
                        code = (IQP) IQX.tn(d, j, (char) value);
                    } else if (type.IsEnum) {
                        code = (IQP) IQX.tn(d, j, (int) value);
                    } else if (type == typeof (short)) {
                        code = (IQP) IQX.tn(d, j, (short) value);
                    } else if (type == typeof (int)) {
                        code = (IQP) IQX.tn(d, j, (int) value);
                    } else if (type == typeof (sbyte)) {
                        code = (IQP) IQX.tn(d, j, (sbyte) value);
                    } else if (type == typeof (ushort)) {
                        code = (IQP) IQX.tn(d, j, (ushort) value);
                    } else if (type == typeof (System.DateTime)) {
                        // Formatted with the invariant culture to a fixed pattern with
                        // milliseconds, so a time of 2:05 pm ends in "14:05:00.000" whatever the
                        // machine's culture.
                        System.DateTime change = (System.DateTime) value;
                        code = (IQP) IQX.hQ(d, j, change.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), -1, null);
                    } else if (type == typeof (decimal)) {
                        // en-US formatting keeps '.' as the decimal separator; 1234.5m becomes
                        // "1234.5", and its length 6 is passed along.
                        string text = ((decimal) value).ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                        code = (IQP) IQX.hQ(d, j, text, text.Length, null);
                    } else if (type == typeof (double)) {
                        code = (IQP) IQX.tw(d, j, (double) value);
                    } else if (type == typeof (float)) {
                        code = (IQP) IQX.tw(d, j, (float) value);
                    } else if (type.Equals(typeof (uint))) {
                        code = (IQP) IQX.tp(d, j, (uint) value);
                    } else if (type.Equals(typeof (long))) {
                        code = (IQP) IQX.tp(d, j, (long) value);
                    } else if (type.Equals(typeof (byte[]))) {
                        code = (IQP) IQX.hx(d, j, (byte[]) value, ((byte[]) value).Length, null);
                    } else if (type.Equals(typeof (System.Guid))) {
                        // Guid.ToString() gives the 36-character hyphenated form, and that length
                        // is passed.
                        code = (IQP) IQX.hQ(d, j, value.ToString(), value.ToString().Length, null);
                    } else {
                        // Any type not listed above, such as a custom class, stops binding with
                        // this exception.
                        throw new System.ApplicationException("Unkown Parameter Type");
                    }
                    // Every bind call except the null-Value one must return IQP.D; any other code
                    // aborts with the code in the message.
                    if (code != IQP.D) {
                        throw new System.ApplicationException("Sqlite error in bind " + code);
                    }
                }
            }
        }
        /// <summary>
        /// Compiles the start of a and writes the unparsed tail of a into b, which drives the
        /// statement loop in Execute; a non-D result throws IQK carrying g.r.crq and the last error
        /// text.
        /// </summary>
        private void Compile(string a, ref string b, ref IQX.FN c) {
            IQP d = (IQP) IQX.Bc(g.r, a, a.Length, ref c, ref b);
            if (d != IQP.D) {
                throw new IQK(g.r.crq, ErrorMessage());
            }
        }
        /// <summary>
        /// Runs a statement purely for its side effects; the column count, pointers and row flag
        /// from Step are discarded.
        /// </summary>
        private void ExecuteStatement(IQX.FN step42) {
            int d355;
            System.IntPtr F464;
            System.IntPtr D465;
            Step(step42, out d355, out F464, out D465);
        }
        /// <summary>
        /// Returns true only when IQX.Xn gives IQP.RR. R and h throw IQB with the error text and
        /// step.X, q throws IQz and i throws a bare IQB. flags and numMax always come back as zero.
        /// </summary>
        internal bool Step(IQX.FN step, out int nbColumn, out System.IntPtr flags, out System.IntPtr numMax) {
            IQP code = (IQP) IQX.Xn(step);
            if (code == IQP.R || code == IQP.h) {
                throw new IQB(g.r.crq, this.ErrorMessage() + "\n" + step.X);
            }
            flags = System.IntPtr.Zero;
            numMax = System.IntPtr.Zero;
            nbColumn = IQX.Xy(step);
            if (code == IQP.q) {
                throw new IQz();
            }
            if (code == IQP.i) {
                throw new IQB();
            }
            return code == IQP.RR;
        }
        /// <summary>
        /// The clone copies only text, connection and transaction; parameters, timeout and command
        /// type start fresh.
        /// </summary>
        object System.ICloneable.Clone() {
            return new IQe(G.y, g, H);
        }
        public override void Cancel() {
        }
        public override void Prepare() {
            if (!cxl) {
                cxl = true;
            }
        }
        protected override System.Data.Common.DbParameter CreateDbParameter() {
            return new Inl();
        }
        public override int ExecuteNonQuery() {
            int d387;
            Execute(System.Data.CommandBehavior.Default, false, out d387);
            return d387;
        }
        /// <summary>
        /// Returns the first column of the first row, or null when there is no reader or no row.
        /// </summary>
        public override object ExecuteScalar() {
            IQf reader = ExecuteReader();
            if (reader != null && reader.Read()) {
                object bc = reader[0];
                reader.Close();
                return bc;
            }
            return null;
        }
        /// <summary>Execute a query and return the data read</summary>
        public new IQf ExecuteReader(System.Data.CommandBehavior mode) {
            int d383;
            return Execute(mode, true, out d383);
        }
        /// <summary>Execute a query and return the data read</summary>
        public new IQf ExecuteReader() {
            return ExecuteReader(System.Data.CommandBehavior.Default);
        }
        /// <summary>Execute a query and return the data read</summary>
        protected override System.Data.Common.DbDataReader ExecuteDbDataReader(System.Data.CommandBehavior mode) {
            return ExecuteReader(mode);
        }
        /// <summary>Execute a query and return the data read</summary>
        public IQf Execute(System.Data.CommandBehavior mode, bool bind, out int nbColumn) {
            Prepare();
            string remaining = G.y.Trim();
            // The outer finally guarantees g.Ie() follows g.IN() even when compiling, binding or
            // stepping throws.
            g.IN();
            nbColumn = 0;
            try {
                while (true) {
                    IQX.FN instruction = null;
                    string current = remaining;
                    Compile(current, ref remaining, ref instruction);
                    if (instruction == null) {
                        throw new System.Exception();
                    }
                    // The loop ends when Compile leaves no text; with "A;B" the first pass runs A
                    // and releases it, and the second pass handles B as the last.
                    bool last = remaining.Length == 0;
                    try {
                        if (g.N == 3) {
                            BindParameters(instruction);
                        }
                        // Only the last statement can become a reader; earlier ones are always
                        // executed immediately even when bind is true.
                        if (last && bind) {
                            return new IQf(this, instruction, g.N);
                        }
                        ExecuteStatement(instruction);
                        if (last) {
                            nbColumn = NumChanges();
                        }
                    } finally {
                        // Every compiled statement is released here before the next one is
                        // compiled.
                        IQX.RF(instruction);
                    }
                    if (last) {
                        break;
                    }
                }
                return null;
            } finally {
                g.Ie();
            }
        }
        public int GetConnectionNumber() {
            return g.y;
        }
        public string LastError() {
            return IQX.jk(g.r);
        }
        /// <summary>
        /// Same call as LastError, used when building exception messages.
        /// </summary>
        private string ErrorMessage() {
            return IQX.jk(g.r);
        }
        /// <summary>
        /// Returns null unless dictionary XOR item equals 125 (for example 120 ^ 5); otherwise
        /// splits length, read as a string, on capacity with delimiters as the count limit.
        /// </summary>
        internal static string[] Split<T0>(T0 length, char[] capacity, int delimiters, char dictionary, int item) where T0 : class {
            if (((dictionary ^ item) - 125) != 0) {
                return null;
            }
            return (length as string).Split(capacity, delimiters);
        }
        /// <summary>
        /// Assigns the image only when weight XOR qty equals 82, for example 80 ^ 2; otherwise the
        /// item is left untouched.
        /// </summary>
        internal static void SetImage<T0, T1>(T0 item, T1 image, short qty, int weight) where T0 : System.Windows.Forms.ToolStripItem where T1 : System.Drawing.Image {
            if (((weight ^ qty) - 82) == 0) {
                item.Image = image;
            }
        }
    }
}
