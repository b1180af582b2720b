using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	internal sealed class TraceWriter : TraceWriterBase
	{
		public TraceWriter(RfcConnection2 sink, object context)
			: base(null, context)
		{
			Sink = sink;
			// Set so the base engine routes trace calls to this writer.
			hasListener = true;
		}

		public override void OnDataBlock(int direction, long length, byte[] data)
		{
			// Trace output is written only when the sink's GetTimeout returns true; otherwise the
			// data is dropped.
			if (Sink.GetTimeout())
			{
				string text = "";
				// Direction 0 is labelled as sent data; every other value is labelled as received.
				if (direction == 0)
				{
					text = "Send\t";
				}
				else
				{
					text = "Receive\t";
				}
				text = PathAndCryptoSupport.JoinPaths(text, EncodingHelper.DecodeBytesToText(data), 555, 524);
				Sink.WriteLog(text);
			}
		}

		public override void OnMessage(string message)
		{
			Sink.SetName(message);
		}

		public override void OnReceive(byte[] data, string name, string contentType, string value, bool[] flags)
		{
			Sink.SendBuffer(data, name, contentType, value, flags);
		}

		// The SOAP client RfcConnection2 runs its SOAP path on: the call (method, its namespace and
		// action, the parameters) is sent as a SOAP 1.1 envelope over the HTTP engine, and the reply
		// is read as XML: its return values, its fault, and any element by path.
		private string soapAction = "";
		private string methodUri = "";
		private string method = "";
		private readonly System.Collections.ArrayList soapParameters = new System.Collections.ArrayList();
		private ElementList returnValues = new ElementList();
		private string faultCode = "";
		private string faultString = "";
		private System.Xml.XmlDocument reply;
		private System.Xml.XmlElement current;

		/// <summary>Clears the call and the reply.</summary>
		public void ResetCall()
		{
			soapAction = "";
			methodUri = "";
			method = "";
			soapParameters.Clear();
			SetRequestPostData(null);
			ClearReply();
		}

		private void ClearReply()
		{
			returnValues = new ElementList();
			faultCode = "";
			faultString = "";
			reply = null;
			current = null;
		}

		/// <summary>The SOAPAction header.</summary>
		public new void SetSoapAction(string value)
		{
			soapAction = EncodingHelper.NullToEmptyString(value);
		}

		/// <summary>The namespace of the method element.</summary>
		public new void SetMethodUri(string value)
		{
			methodUri = EncodingHelper.NullToEmptyString(value);
		}

		/// <summary>The method called.</summary>
		public new void SetMethod(string value)
		{
			method = EncodingHelper.NullToEmptyString(value);
		}

		/// <summary>The method called.</summary>
		public new string GetMethod()
		{
			return method;
		}

		/// <summary>Adds a parameter; the value is XML content (text already escaped, or elements).</summary>
		public new void AddParameter(string name, string value)
		{
			soapParameters.Add(new string[] { name, value });
		}

		/// <summary>The HTTP authentication scheme (0 basic).</summary>
		public void SetAuthScheme(int scheme)
		{
			SetRequestAuthScheme(scheme);
		}

		/// <summary>A proxy or firewall setting of the HTTP engine.</summary>
		public string ApplyOption(OptionSet option)
		{
			return ApplyConfigProperty(option);
		}

		/// <summary>Builds the request envelope from the method and the parameters.</summary>
		public void BuildRequest()
		{
			System.Text.StringBuilder body = new System.Text.StringBuilder();
			body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			body.Append("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>");
			body.Append("<m:").Append(method).Append(" xmlns:m=\"").Append(System.Security.SecurityElement.Escape(methodUri)).Append("\">");
			foreach (string[] parameter in soapParameters)
			{
				body.Append('<').Append(parameter[0]).Append('>').Append(parameter[1]).Append("</").Append(parameter[0]).Append('>');
			}
			body.Append("</m:").Append(method).Append("></SOAP-ENV:Body></SOAP-ENV:Envelope>");
			SetRequestPostData(System.Text.Encoding.UTF8.GetBytes(body.ToString()));
		}

		/// <summary>
		/// Posts the envelope and reads the reply. A SOAP fault raises error 173 (its code and
		/// string in GetFaultCode and GetFaultString); an HTTP error without a fault keeps its own error.
		/// </summary>
		public new void PostRequest()
		{
			ClearReply();
			Qd("text/xml; charset=utf-8");
			SetExtraHeaders("SOAPAction: \"" + soapAction + "\"");
			ConnectionException httpError = null;
			try
			{
				RunRequestAction(ActionPost);
			}
			catch (ConnectionException ex)
			{
				httpError = ex;
			}
			byte[] data = GetReceivedBytes();
			if (data != null && data.Length > 0)
			{
				try
				{
					System.Xml.XmlDocument document = new System.Xml.XmlDocument();
					document.PreserveWhitespace = true;
					document.Load(new System.IO.MemoryStream(data));
					reply = document;
				}
				catch (System.Xml.XmlException)
				{
					reply = null;
				}
			}
			System.Xml.XmlElement response = reply == null ? null : Select("/Envelope/Body/[1]");
			if (response != null && response.LocalName == "Fault")
			{
				faultCode = ChildText(response, "faultcode");
				faultString = ChildText(response, "faultstring");
				throw new ConnectionException(173, "SOAP fault: " + faultCode + ": " + faultString);
			}
			if (httpError != null)
			{
				throw httpError;
			}
			if (response == null)
			{
				throw new ConnectionException(174, "The reply is not a SOAP envelope.");
			}
			foreach (System.Xml.XmlNode child in response.ChildNodes)
			{
				if (child is System.Xml.XmlElement)
				{
					returnValues.AddItem(new SmsMessage(child.LocalName, HasElements(child) ? child.InnerXml : child.InnerText));
				}
			}
		}

		/// <summary>The fault code of the last reply.</summary>
		public string GetFaultCode()
		{
			return faultCode;
		}

		/// <summary>The fault string of the last reply.</summary>
		public string GetFaultString()
		{
			return faultString;
		}

		/// <summary>The number of return values.</summary>
		public int GetReturnValueCount()
		{
			return returnValues.GetCount();
		}

		/// <summary>The return values (SmsMessage: name and value) of the last reply.</summary>
		public new ElementList GetReturnValues()
		{
			return returnValues;
		}

		/// <summary>Whether the reply has an element at the path.</summary>
		public bool HasElement(string path)
		{
			return Select(path) != null;
		}

		/// <summary>Selects the element at the path (see Select) for GetChildCount, GetElementName and GetElementText.</summary>
		public new void SelectElement(string path)
		{
			System.Xml.XmlElement element = Select(path);
			if (element == null)
			{
				throw new ConnectionException(175, "XPath not found: " + path);
			}
			current = element;
		}

		/// <summary>The number of child elements of the selected element.</summary>
		public int GetChildCount()
		{
			int count = 0;
			foreach (System.Xml.XmlNode child in Selected().ChildNodes)
			{
				if (child is System.Xml.XmlElement) count++;
			}
			return count;
		}

		/// <summary>The name (without prefix) of the selected element.</summary>
		public string GetElementName()
		{
			return Selected().LocalName;
		}

		/// <summary>The text of the selected element.</summary>
		public string GetElementText()
		{
			return Selected().InnerText;
		}

		/// <summary>The return value element of that name, or null.</summary>
		internal System.Xml.XmlElement ReturnElement(string name)
		{
			System.Xml.XmlElement response = reply == null ? null : Select("/Envelope/Body/[1]");
			return response == null ? null : FindChild(response, name, 1);
		}

		private System.Xml.XmlElement Selected()
		{
			if (current == null)
			{
				throw new ConnectionException(175, "No XPath selected.");
			}
			return current;
		}

		/// <summary>
		/// The element at an absolute path of the reply: steps by name (prefixes ignored), "[n]"
		/// for the n-th child element, or "name[n]" for the n-th child of that name. Null if none.
		/// </summary>
		private System.Xml.XmlElement Select(string path)
		{
			if (reply == null)
			{
				return null;
			}
			System.Xml.XmlNode node = reply;
			foreach (string step in path.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
			{
				string name = step;
				int index = 1;
				int open = step.IndexOf('[');
				if (open >= 0 && step.EndsWith("]"))
				{
					name = step.Substring(0, open);
					if (!int.TryParse(step.Substring(open + 1, step.Length - open - 2), out index))
					{
						return null;
					}
				}
				node = FindChild(node, name, index);
				if (node == null)
				{
					return null;
				}
			}
			return node as System.Xml.XmlElement;
		}

		private static System.Xml.XmlElement FindChild(System.Xml.XmlNode parent, string name, int index)
		{
			foreach (System.Xml.XmlNode child in parent.ChildNodes)
			{
				if (child is System.Xml.XmlElement && (name.Length == 0 || child.LocalName == name) && --index == 0)
				{
					return (System.Xml.XmlElement)child;
				}
			}
			return null;
		}

		private static string ChildText(System.Xml.XmlElement parent, string name)
		{
			System.Xml.XmlElement child = FindChild(parent, name, 1);
			return child == null ? "" : child.InnerText;
		}

		internal static bool HasElements(System.Xml.XmlNode node)
		{
			foreach (System.Xml.XmlNode child in node.ChildNodes)
			{
				if (child is System.Xml.XmlElement) return true;
			}
			return false;
		}
	}
}
