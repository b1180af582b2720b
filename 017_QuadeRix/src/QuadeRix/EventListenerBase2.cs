using MelmeTro;
using System.Data.Common;

namespace QuadeRix
{
  internal abstract class EventListenerBase2 : ICommandBuilder
  {
		  public virtual void OnCode(int reason)
		  {
		  }

		  public virtual void OnCodeText(int reason, string message)
		  {
		  }

		  public virtual void OnTextCodeText(string responder, int port, string request)
		  {
		  }

		  public virtual void OnCodeData(int reason, string message)
		  {
		  }

		  public virtual void OnCodeDataFlag(int reason, string message, string realm, bool MD5)
		  {
		  }

		  public virtual void OnCodeInfo(int reason, string message)
		  {
		  }

		  public virtual void OnMessageBase(string iqID, string nameSpace, string elementXML, string attributes, bool[] TCPSend)
		  {
		  }

		  public virtual void OnMessageFull(string owner, string iqID, string elementXML, string attributes, int jidCount, string JIDs0, string JIDs1, string JIDs2, string JIDs3, string JIDs4)
		  {
		  }

		  public virtual void OnCodeDetail(int reason, string message)
		  {
		  }

		  public virtual void OnPresenceDetail(string iqID, string elementXML, string attributes, int traceCount, string details)
		  {
		  }

		  public virtual void OnStart()
		  {
		  }

		  public virtual void OnFullEvent(int reason, string message, string messageXML, string subject, string thread, string[] traceInfo, string responder, long responderPort, bool[] Done)
		  {
		  }

		  public virtual void OnFlags(string iqID, string messageXML, bool[] TCPSend)
		  {
		  }

		  public virtual void OnEnd()
		  {
		  }

		  public virtual void OnBinaryEvent(int reason, string message, string messageXML, long responderPort, int length, byte[] responderAgent, bool[] Done)
		  {
		  }

		  protected EventListenerBase2()
		  {
		  }

      internal static object LoadAssembly(string path, int key1, int key2)
      {
          return System.Reflection.Assembly.LoadFrom(path);
      }
  }
}
