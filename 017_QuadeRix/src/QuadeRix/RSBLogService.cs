using System;
using MelmeTro;

namespace QuadeRix
{
    class RsbLogService : RSBLogService
    {
        ScriptContext m_conn;

        public RsbLogService(ScriptContext conn)
        {
            m_conn = conn;
        }

        public void LogError(Exception e)
        {
            this.Log("error", e.Message);
        }

        public void LogError(string msg)
        {
            this.Log("error", msg);
        }

        public void Log(string level, string msg)
        {
            m_conn.request.Send(m_conn.Format.Name == null ? "" : m_conn.Format.Name, level, msg);
        }
    }
}
