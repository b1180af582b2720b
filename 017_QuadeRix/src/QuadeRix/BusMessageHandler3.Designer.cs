using System.Windows.Forms;
namespace QuadeRix

{
    abstract class BusMessageHandler3 : IRecordReader
    {
        public virtual void NotifyStatus(int code, string message) { }
        public virtual void WriteRecord(string name, int index, string value) { }
        public virtual void NotifyError(int code, string message) { }
        public virtual void ReportProgress(int percent, string message) { }
        public virtual void ReceiveName(string name) { }
        public virtual void ReceiveData(string name, byte[] data) { }
        public virtual void RemoveItem(string name) { }
        public virtual void DeleteItem(string name) { }
        public virtual void ConfigureConnection(string host, string user, string password, System.Int32 port, string path, System.Int32 timeout, bool[] options) { }
        public virtual void SelectFolder(string folder) { }
        public virtual void SendFile(string source, string target, byte[] data) { }
        public virtual void ReceiveNames(string[] names) { }
        public virtual void SubmitRequest(string url, string method, string body, string[] headers, bool flag) { }
        public virtual void StoreBytes(byte[] data, string name, string type, bool[] options) { }
        public virtual void ProcessCommand(string command) { }
        internal static void SetControlText<T0, T1>(T0 control, T1 text, System.Int32 first, System.Int32 second) where T0 : System.Windows.Forms.Control where T1 : class
        {
            if ((first ^ second) == 81)
            {
                control.Text = (string)(object)text;
            }
        }
    }
}
