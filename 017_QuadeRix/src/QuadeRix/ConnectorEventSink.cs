/*
 * Provides a base for handling IMessageDispatchSink callbacks in which every callback is a virtual
 * method with an empty body. A subclass overrides only the notifications it needs, and any it
 * doesn't override are silently ignored. The class holds no state, and the shown code requires no
 * order of calls.
 */
using System;
using System.Web;
using System.Data.Common;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.ComponentModel.Design;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Resources;
using System.Management;

namespace QuadeRix {
abstract class ConnectorEventSink
 : IMessageDispatchSink {
    #region Methods
    public virtual void OnMessage(int Status, string ErrorMessage) 
    {
    }
    
    public virtual void OnError(string FieldName, int Scale, string Value) 
    {
    }
    
    public virtual void OnWarning(int Code, string Identity) 
    {
    }
    
    public virtual void OnStateChanged(int Total) 
    {
    }
    
    public virtual void OnRowRead(int Index, string UserId) 
    {
    }
    
    public virtual void OnHeaderReceived(string Column, string Value) 
    {
    }
    
    public virtual void OnListValueReceived(string Column, string[] Value) 
    {
    }
    
    public virtual void OnFlagsReceived(string Column, bool[] value) 
    {
    }
    
    public virtual void OnRecordReceived(string Column, string Value, string[] arrIndex, string[] Data) 
    {
    }
    
    public virtual void OnDocumentReceived(string Column, string FileName, string ContentType, string Id, string Key, bool LiveStream) 
    {
    }
    
    /// <summary>
    /// The base body never writes to CancelValue, so whatever the caller placed in that array stays
    /// as it was unless an override changes it.
    /// </summary>
    public virtual void OnBinaryDataReceived(byte[] Data, string Column, string FileName, string ContentType, bool[] CancelValue) 
    {
    }
    
    public virtual void OnInfo(string Id) 
    {
    }
    
    public virtual void OnCodeReceived(int RowNumber) 
    {
    }
    
    public virtual void OnNotificationReceived(string FileSource, int Size, string Key) 
    {
    }
    
    public virtual void OnChunkReceived(int HandleId, long Offset, int NumInts, byte[] Data) 
    {
    }
    #endregion

    /// <summary>
    /// The constructor is protected and the class is abstract, so instances exist only through
    /// derived types.
    /// </summary>
    protected ConnectorEventSink() 
    {
    }
}
}
