/*
 * Carries the settings of a single request as public fields, plus static getters for a web
 * request's content type and a database command's timeout.
 */
using System;
using System.Data.Common;
using System.Net;

namespace EltaFen
{
	internal sealed class RequestContext
	{
		public string Title;
		public IScriptLoader Parent;
		public string Location;
		public string Endpoint;
		public string Header;
		public string Body;
		public byte[] Payload;
		public bool IsSecure;
		public bool IsCached;
		public string Verb;
		public string Version;
		public bool IsEnabled;
		public string UserAgent;
		public bool IsRetryable;
		public bool IsRedirect;
		public string Accept;
		public string AcceptLanguage;
		public string Referer;
		public string Cookie;
		public string Authorization;
		public string Charset;
		public string Host;
		public string Protocol;
		public string Scheme;
		public string Group;
		public string Context;
		public string Path;
		public string Encoding;
		public string Owner;
		public bool IsDisabled;
		/// <summary>
		/// A new context starts valid and not busy.
		/// </summary>
		public bool IsBusy = false;
		/// <summary>
		/// Each instance gets its own Options, Settings and Cache collections, so they are not null
		/// until reassigned.
		/// </summary>
		public ValueStack Options = new ValueStack();
		public ArgumentTable Settings = new ArgumentTable();
		public ObjectList Cache = new ObjectList();
		public bool IsValid = true;

		public RequestContext()
		{
		}

		internal static string GetContentType<T0>(T0 request, char code, int flag) where T0 : WebRequest
		{
			return request.ContentType;
		}

		/// <summary>
		/// DbCommand reports this timeout in seconds.
		/// </summary>
		internal static int GetCommandTimeout<T0>(T0 command, short code, char flag) where T0 : DbCommand
		{
			return command.CommandTimeout;
		}
	}

}
