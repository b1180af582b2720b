/*
 * An exception that carries an integer error code, kept in the Count of a MacData.MacState object
 * instead of a plain field. Every constructor creates that state and sets Count to -1. Only the
 * deserializing constructor then replaces it with the value stored under "code". The (message,
 * inner) constructor passes inner to the base unchanged and reads no code from it, so a
 * ResultCodeException built from a ConnectionException keeps -1.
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

namespace QuadeRix{using System.IO;using System.Runtime.Serialization;
internal partial class ResultCodeException:SystemException{private MacData.MacState state;protected ResultCodeException(
SerializationInfo info,StreamingContext context):base(info,context){state=new MacData.MacState();int initial=-1;state.Count=initial
;int code=(int)IsNumberFunction.A<string,Type,SerializationInfo>(info,"code",typeof(int),739,665);
// This overwrites the -1 set just above with the stored code.
state.Count=code;}[System.Security.Permissions.SecurityPermission(System.Security.Permissions.
SecurityAction.Demand,SerializationFormatter=true)]public override void 
GetObjectData(SerializationInfo info,StreamingContext context){base.GetObjectData(info,context);
// The code is stored under "code", the key the deserializing constructor reads back.
ProxyConnection3.g<SerializationInfo,string>(info,"code",state.Count,'\u0315',784);}static Exception UnwrapConnectionException(
Exception inner){while(inner!=null&&inner is ConnectionException){inner=ExceptionHelper.H<Exception>(inner,353,279);}Exception unwrapped=inner;
// The string-only constructor chains to (message, null), so it also starts with a fresh state and
// a code of -1.
return unwrapped;}public ResultCodeException(){state=new MacData.MacState();int initial=-1;state.Count=initial;}public ResultCodeException(string message):this
(message,null){}public ResultCodeException(string message,Exception inner):base(message,inner){state=new MacData.MacState();int initial=-1;state.Count=initial;}internal ResultCodeException(ConnectionException inner):this(inner.Describe(),inner){}public int ErrorCode{get{int code=state.Count;return code
;}}public int GetErrorCode(){int code=state.Count;return code;}}}
