using System;
using System.IO;

using MelmeTro;

namespace QuadeRix {
  /// <summary>
  /// The Logger class is used to send script messages
  /// to an event dispatcher.
  /// </summary>
  internal sealed class Logger {
    // The dispatcher to which messages are sent.
    private PgpClearSignProcessor.OutputState output;
	
    // Create a logger for the given dispatcher.
    internal Logger (EventDispatcher dispatcher) {
      output = new PgpClearSignProcessor.OutputState();
      output.Stream = null;
      output.Stream = dispatcher;
    }

    // Write a source error event.
    public void Write (string message, Exception error) {
      // Errors written without a script name are sent with an empty script field.
      WriteError("", message, error);
    }
    // Write a source error event.
    public void WriteError (string script, string message, Exception error) {
      string text = "";

      // Add the message.
      if (message != null) {
        text = text + message + " \n";
      }

      // Connection errors are dropped here, so no error event is sent for them.
      if (error is BrisaRoConnectException) {
        return;
      } else if (error is RsbScriptException) {
        RsbScriptException e = (RsbScriptException) error;
						
        // Script errors carry line information, which is appended after their type and message.
        text += e.GetCode() + ": " + e.GetMessage() + " \n" + e.GetDetails();
      } else if (error is MelmeTro.RSBException) {
        MelmeTro.RSBException e = (MelmeTro.RSBException) error;
        text = text + e.GetCode() + ": " + e.GetMessage();
      } else {
        text = text + ProtocolException.GetMessage(error);
      }
      Send(script, "error", text);
    }
    // Write a source message.
    public void WriteMessage (string type, string message) {
      Send("", type, message);
    }
    // Send a message of a recognized type.
    public void Send (string script, string type, string message) {
      // Empty or null messages are never sent, even when the type is "error".
      if (message != null && message.Length > 0) {
        // If we opened a local file, strip off the local file information.
        if (new FileInfoWrapper(script).Exists()) {
          script = RsbUtilities.ResolveAppPath(script);
          script = script.Replace("\\", "/");
          if (script.StartsWith("/")) {
            script = "~" + script;
          }	  
          if (!script.StartsWith("~")) {
            script = "~/" + script;
          }
        }

        ChannelInfo node = new ChannelInfo();
        node.AddAttribute("script", script);
        node.AddAttribute("type", type);
        node.AddAttribute("message", message);
        node.AddAttribute("timestamp", Timestamp());

        // A logger whose dispatcher was null discards every message.
        if (output.Stream != null) {
          output.Stream.Trigger(RsbConnection2.LogOperation, node, null);
        }
      }
    }
	
    // Return a textual representation of the current time.
    public static string Timestamp() {
      // Millisecond precision without a time zone, for example 2000-01-02T03:04:05.678.
      string format = "yyyy-MM-dd'T'HH:mm:ss.fff";
      string time = new FlexibleDateTime().FormatWith(format);
      return time;
    }

    public static string BuildName = MelmeTro.RSBEngine.BUILD_NAME;
  }
}
