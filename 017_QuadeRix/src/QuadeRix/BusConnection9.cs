/*
 * Holds a connection's address, alias, path and transport token; shorter constructors fill missing
 * values with empty strings or Token.Empty, and Clone copies them.
 */
using System.Data.Common;
using MelmeTro;
namespace QuadeRix{
public class BusConnection9{
public string Address;
public string Alias;
public string Path;
public Token Transport;
public BusConnection9(string alias):
	this(alias,"") {
}
public BusConnection9(string alias,string path):
	this(alias,path,Token.Empty) {
}
public BusConnection9(string alias,string path,Token transport):
	this("",alias,path,transport) {
}
public TraceLevel Security=TraceLevel.Level0;
public Token DefaultTransport=Token.Empty;
/// <summary>
/// Every shorter constructor chains here, so fields are assigned only in this body.
/// </summary>
public BusConnection9(string address,string alias,string path,Token transport) {
	Security=TraceLevel.Level0;
	Address=address;
	Alias=alias;
	Path=path;
	Transport=transport;
}
/// <summary>
/// The copy takes over Security, while DefaultTransport stays Token.Empty.
/// </summary>
public virtual BusConnection9 Clone(){
	object ret=new BusConnection9(Address,Alias,Path,Transport);
	(ret as BusConnection9).Security=Security;
	object ret2=(BusConnection9)ret;
	return ret2 as BusConnection9;
}
}
}
