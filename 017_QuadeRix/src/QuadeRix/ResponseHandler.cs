/*
 * Defines a base for callback receivers in which every notification method is an empty virtual, so
 * a subclass overrides only the events it needs and the rest are silently dropped.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Web.Services;
using System.Management;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace QuadeRix
{
  /// <summary>
  /// Being abstract, this class is used only through subclasses, and each method it declares does
  /// nothing unless a subclass overrides it.
  /// </summary>
  internal abstract class ResponseHandler : IBlobTransferSink
    {
      virtual public void OnStatus(int code, System.String message) { }

      virtual public void OnError(System.String source, int code, System.String message) { }

      virtual public void OnNotice(int code, System.String message) { }

      virtual public void OnProgress(int progress, System.String message) { }

      virtual public void OnMessage(System.String message) { }

      virtual public void OnBinaryData(System.String name, System.Byte[] data) { }

      virtual public void OnStart(System.String name) { }

      virtual public void OnEnd(System.String name) { }

      /// <summary>
      /// OnRecordData and OnRecordUpdate take table, key, data and flags in the same order, so one
      /// override body can serve both.
      /// </summary>
      virtual public void OnRecordData(System.String table, System.String key, System.Byte[] data, System.Boolean[] flags) { }

      virtual public void OnCancel(System.String name) { }

      virtual public void OnRecordUpdate(System.String table, System.String key, System.Byte[] data, System.Boolean[] flags) { }

      virtual public void OnFieldData(System.String table, System.String field, System.Byte[] data) { }

      virtual public void OnColumns(System.String[] columns) { }

      virtual public void OnTableDescribed(System.String catalog, System.String schema, System.String table, System.String[] columns, System.Boolean flag) { }

      /// <summary>
      /// Unlike OnRecordData, this takes the byte data first, so an override must follow this
      /// parameter order.
      /// </summary>
      virtual public void OnRowData(System.Byte[] data, System.String table, System.String key, System.Boolean[] flags) { }

      virtual public void OnDone(System.String name) { }
    }
}
