using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
namespace QuadeRix {
/// <summary>An exception that carries an error code.</summary> 
[Serializable()]
internal class ErrorCodeException2 : System.SystemException
{
	/// <summary>
	/// Stays -1 unless built from a ConnectionException or restored from serialized data.
	/// </summary>
	private int I=-1;

	/// <summary>Contains the error code associated with the exception.</summary> 
	public int ErrorCode{get{return I;}}

#region Constructors
	protected ErrorCodeException2(System.Runtime.Serialization.SerializationInfo a, System.Runtime.Serialization.StreamingContext b) : base(a,b){
		// Reads back the "code" entry written by GetObjectData; both must use the same key.
		I=((int)(a.GetValue("code",typeof(int))));
	}

    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo a, System.Runtime.Serialization.StreamingContext b) {
            base.GetObjectData(a,b);
            a.AddValue("code",I);
	}
	
	private static System.Exception P(System.Exception a){
		// Walks down the inner-exception chain past every ConnectionException, so the stored cause
		// is the first non-connection failure, or null if the chain holds only connection
		// failures.
		while(a!=null && a is ConnectionException){
			a=a.InnerException;
		}
		
		System.Exception b=a;
		return b;
	}

	/// <summary>Initialize a new instance of ErrorCodeException2.</summary> 
	public ErrorCodeException2(){}
	
	/// <summary>Initialize a new instance of ErrorCodeException2.</summary> 
	public ErrorCodeException2(string a):this(a,null){}

	/// <summary>
	/// Takes over the connection failure's message and code through the general constructor.
	/// </summary>
	internal ErrorCodeException2(ConnectionException a):this(a.Describe(),a){}

	/// <summary>Initialize a new instance of ErrorCodeException2.</summary> 
	public ErrorCodeException2(string a,System.Exception b):base(a,P(b)){
		// Only a ConnectionException supplies a code; any other inner exception leaves it at -1.
		if(b!=null && b is ConnectionException){
			I=((ConnectionException)b).ReadErrorCode();
		}
	}
#endregion
	/// <summary>Returns the error code associated with the exception.</summary> 
	public int GetErrorCode(){
		return I;
	}
}
}
