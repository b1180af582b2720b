/*
 * Declares two internal callback interfaces: ILogEvents takes a single log message, and IAs2Events
 * reports the posting steps (before, success, failure, MDN processing) for a qN sender and the
 * parse and MDN steps for a qq receiver.
 */
using System;
using System.Xml.XPath;


using MelmeTro;
using MelmeTro.As2profileOps;

namespace MelmeTro.As2Ops {
  internal interface ILogEvents {
    void Log(String msg);
  }
  
//=======================================================================  
  internal interface IAs2Events {
    void BeforePost(AS2Connector32g.qN sender, String message);
    void SuccessPost(AS2Connector32g.qN sender, String message);
    void FailPost(AS2Connector32g.qN sender, String message);
    void ProcessMDN(AS2Connector32g.qN sender, String message);
    void BeforeParse(AS2Connector32g.qq receiver, String message);
    void AfterParse(AS2Connector32g.qq receiver, String message);
    void AfterMDN(AS2Connector32g.qq receiver, String sendMessage,
                  String receiveMessage);
  }
}
