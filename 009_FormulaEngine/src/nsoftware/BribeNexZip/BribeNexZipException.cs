using System;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32;

using FormulaEngine;
namespace nsoftware.BribeNexZip {
   #if !MONOCF
   [System.Serializable]
   #endif

   internal class BribeNexZipException : System.SystemException {
     #if !MONOCF
     [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
     public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
       base.GetObjectData(info, context);
       info.AddValue("code", errorCode);
     }
     #endif
     private int errorCode = -1;

     public BribeNexZipException() : base() {
     }

     internal BribeNexZipException(ProcessingException e) : this(e.GetMessage(),e) {
     }

     public BribeNexZipException(string message, System.Exception inner) : base(message, MakeRootException(inner)) {
       if(inner != null && inner is ProcessingException){
         errorCode = ((ProcessingException) inner).GetErrorCode();
       }
     }

     private static System.Exception MakeRootException(System.Exception inner) {
       while(inner != null && inner is ProcessingException) {
         inner = inner.InnerException;
       }
       return inner;
     }

   }
}
