/*
 * An exception that carries an integer error code, which stays -1 unless it is set from a
 * ConnectionException or from serialization data. A (message, inner) constructor given a
 * ConnectionException copies that exception's ReadErrorCode result, and the ConnectionException
 * constructor also takes its message from Describe. The inner exception handed to the base class
 * is first passed through a loop that keeps replacing it while it is a ConnectionException. The
 * code is saved under the "code" key and restored under it. ErrorCode and GetErrorCode both return
 * the same field.
 */
using System.Web;
using System.Windows.Forms;
using System.Drawing.Design;
using System;
using System.Web.Caching;
using MelmeTro;
using System.Security.Principal;
using System.Data.Common;
using Microsoft.Win32;

namespace QuadeRix{using System.IO;using System.Runtime.Serialization;internal
class ErrorCodeException:SystemException{int errorCode=-1;protected ErrorCodeException(SerializationInfo info,StreamingContext context)
:base(info,context){errorCode=(int)IsNumberFunction.A<string,Type,SerializationInfo>(info,"code",typeof(int),180,206);
}[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction
.Demand,SerializationFormatter=true)]public override void GetObjectData(
SerializationInfo info,StreamingContext context){base.GetObjectData(info,context);ProxyConnection3.g<
SerializationInfo,string>(info,"code",errorCode,'\u000C',9);}static Exception UnwrapConnectionException(Exception inner){
while(inner!=null&&inner is ConnectionException){inner=ExceptionHelper.H<Exception>(inner,936,990);}Exception unwrapped=inner;return unwrapped;
}public ErrorCodeException(){}public ErrorCodeException(string message):this(message,null){}internal ErrorCodeException(
ConnectionException inner):this(inner.Describe(),inner){}public ErrorCodeException(string message,Exception inner):base(message,UnwrapConnectionException(inner)){if(inner!=null&&
inner is ConnectionException)errorCode=((ConnectionException)inner).ReadErrorCode();}public int ErrorCode{get{int code=errorCode;return code;}}public int GetErrorCode(){int code
=errorCode;return code;}internal static string BuildMessage(int code,short key,int check){IConvertible message=null;
// The message is formatted only when check XOR key, minus 83, is zero; any other pair leaves it
// null.
if(((check^key)-83)==0){message=nsoftware.Sys.Internal.Public.NSSystem.FormatMessage(code);}
// The `as string` cast yields null when no message was formatted.
return (object)message as string;}}}
