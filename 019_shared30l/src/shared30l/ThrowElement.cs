using System;
using System.Net;
using System.Security.Cryptography;
using shared30l;
using MelmeTro;

namespace shared30l
{
	/// <summary>
	/// Script element that raises a script error with a code, a message and details, each evaluated
	/// against the session when the element runs. The code attribute is required. Message and
	/// details default to empty text, and any other attribute fails the build.
	/// </summary>
	internal sealed class ThrowElement : IProcessor
	{
		private FormatString code;

		private FormatString details;

		private FormatString message;

		private XPathNode node;

		public ThrowElement(XPathNode node)
		{
			this.node = node;
			AttributeEnumerator enumerator = this.node.Attributes.nt();
			while (enumerator.nl())
			{
				PrefixedEntry attribute = (PrefixedEntry)enumerator.nU();
				string name = attribute.GetName();
				string attributeValue = attribute.GetValue();
				if (StringChecks.p(name, "code", 701, 734))
				{
					code = new FormatString(attributeValue, this.node);
				}
				else if (HmacHelper.StartsWithPrefix(name, "desc", 1008, 1021) || HmacHelper.StartsWithPrefix(name, "mes", 513, 524))
				{
					message = new FormatString(attributeValue, this.node);
				}
				else if (HmacHelper.StartsWithPrefix(name, "details", 947, 958))
				{
					details = new FormatString(attributeValue, this.node);
				}
				else
				{
					throw new RssScriptException("rsb:throw", RandomSource.JoinParts("Unknown attribute ", name, ".", 423, 466), this.node);
				}
			}
			if (code == null)
			{
				throw new RssScriptException("rsb:throw", "Attribute code must be specified.", this.node);
			}
			if (message == null)
			{
				message = new FormatString("", this.node);
			}
			if (details == null)
			{
				details = new FormatString("", this.node);
			}
		}

		/// <summary>
		/// Always ends by throwing; details are attached with PatternFilter.SetExceptionDetails
		/// before the throw.
		/// </summary>
		public void Process(QuerySession session)
		{
			session.InvokeErrorHandler();
			session.SetDepth(node.Depth);
			RssScriptException exception = new RssScriptException(code.EvaluateAtRuntime(session), message.EvaluateAtRuntime(session), node);
			PatternFilter.SetExceptionDetails(exception, details.EvaluateAtRuntime(session), 1023, 899);
			throw exception;
		}

		public string GetProcessName()
		{
			string result = "";
			return result;
		}

		/// <summary>
		/// Thin wrappers returning the key, the base directory, Random.Next(maxValue) and
		/// Dns.Resolve(host); their extra int parameters are not used.
		/// </summary>
		internal static byte[] GetKey(SymmetricAlgorithm algorithm, int b, int h)
		{
			return algorithm.Key;
		}

		internal static string GetBaseDirectory(AppDomain domain, int b, int h)
		{
			return domain.BaseDirectory;
		}

		internal static int NextRandom(Random random, int maxValue, int h, int m)
		{
			return random.Next(maxValue);
		}

		internal static IPHostEntry ResolveHost(string host, int b, int h)
		{
			return Dns.Resolve(host);
		}
	}
}
