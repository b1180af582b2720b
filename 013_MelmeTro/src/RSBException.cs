/*
 * An exception that carries a string code and a details text besides its message. Unless given
 * explicitly, details start as "code -- message". For example, code rsb:StrFormat with message "x"
 * gives "rsb:StrFormat -- x". AddStackTrace appends a newline and a trace to the details.
 */
using System;

namespace MelmeTro {

public class RSBException : Exception {
    private String code;
    private String details;

    public RSBException(String code, String msg) : base(msg) {
        this.code = code;
        this.details = code + " -- " + msg;
    }

    public RSBException(String code, String msg, Exception cause) : base(msg, cause) {
        this.code = code;
        this.details = code + " -- " + msg;
    }

   /// <summary>
   /// Here details are taken as given and not built from the code and the message.
   /// </summary>
   public RSBException(String code, String msg, String details) : base(msg) {
       this.code = code;
       this.details = details;
   }

  public String GetMessage() {
    return this.Message;
  }

   public String GetDetails() {
       return details;
   }


   public void SetDetails(String details) {
       this.details = details;
   }

   public void AddStackTrace(String trace) {
       this.details = this.details + "\n" + trace;
   }

   public String GetCode() {
       return code;
   }
}
}
