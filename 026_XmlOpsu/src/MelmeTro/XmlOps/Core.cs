/*
 * Turns the operation inputs into an RssXmlQuery over XML text taken from the text input, a local
 * file, or an HTTP response, and returns null when that text is blank. For HTTP,
 * paramname/paramvalue pairs become a query string for GET and DELETE or a payload for POST and
 * PUT. The request is signed with OAuth when the version input is 1.0 or 2.0. The static strings
 * are metadata fragments that each operation's Info concatenates. Callers run CreateUtilities
 * first, query the returned object, then hand the rows to Output.
 */
using System;
using System.Text;
using MelmeTro;
using XmlOpsu;
// the OAuth signer and its settings stand in 021 HttpOpsl
using OAuthSigner = HttpOpsl.AuthHeaderBuilder;
using OAuthRequest = HttpOpsl.OAuthSettings;

namespace MelmeTro.XmlOps
{

/**
 * @hidden
 * Core (Layer 1)
 *
 * Purpose: To provide a foundation for basic XMLOps functionality
 */
public class Core
{
	// declare global data element names
	public static String CONNECTOR_NAME = "pxml";
	/// <summary>
	/// Static initializers run in textual order, so CONNECTOR_NAME must stay above NS; declared
	/// later, it would still be null here and the concatenation would leave the prefix empty.
	/// </summary>
	public static String NS = "<ns prefix="+CONNECTOR_NAME+" name=http://www.xmlops.example/ns?XmlOps/v1/>";
	
    public static String DOC = "<input name=document desc='An XML document.  This may also be set to a URL or file path to a document.'/>";
    public static String TXT = "<input name=text desc='XML text.'/>";

    public static String DEF_PATH = "/";

    /// <summary>
    /// Each operation's Info places this shared block of timeout, proxy, firewall, header, log and
    /// config inputs right after NS.
    /// </summary>
    public static String COMMOM = ConnectorMetadata.TimeoutInput + ConnectorMetadata.ProxyInputs + ConnectorMetadata.FirewallInputs + ConnectorMetadata.CustomHeaderInputs + ConnectorMetadata.LogFileInput + ConnectorMetadata.InternalConfigInput;
   
    /// <summary>
    /// Of the version values, only "1.0" and "2.0" switch CreateUtilities to the signer's encoder
    /// and Authorization header; "Disabled" or blank leaves the request unsigned.
    /// </summary>
    public static String OAUTH_INPUTS = "<input name='version' values='Disabled,1.0,2.0' default='Disabled' desc='The OAUTH version. Use OAuth to authorize request, default is disabled.'/><input name='token' desc='The request token for OAUTH.'/><input name='token_secret' desc='The request token secret. Only available for OAUTH v1.0.'/><input name='sign_method' values='HMAC-SHA1,PLAINTEXT' default='HMAC-SHA1' desc='The signature method use to calculate signature for OAuth v1.0.' /><input name='client_id' desc='The client id. Only available for OAUTH v1.0.'/><input name='client_secret' desc='The client secret. Only available for OAUTH v1.0.'/><input name='other_options' desc='Other options to control behavior of OAuth.'/>";

	/**
  	* Utility functions to be shared across all XMLOps
  	*/
  	#region Utilities
  	// Helper method for common Initialization logic for all ops classes
  	protected internal RssXmlQuery CreateUtilities(RSBContext ctx)
  	{
    	String doc = ctx.GetInput("document");
    	String text = ctx.GetInput("text");
    	String currMethod = ctx.GetInput("method");
    	// Uppercasing lets "post" match the "POST" tests below; a blank method, or MERGE, matches
    	// neither branch, so no parameters go into the URL and no payload is set.
    	if (!ConnectorHelpers.IsBlank(currMethod))
    	{
    		currMethod = currMethod.ToUpper();
    	}
    	String version = ctx.GetInput("version");
    	if (ConnectorHelpers.IsBlank(doc) && ConnectorHelpers.IsBlank(text))
    	{
      		throw new RsbConnectorException("The 'document' or 'text' attribute must be specified.");
    	}
    	else
    	{
    		// if no document, check to see if url is present
    		if (!ConnectorHelpers.IsBlank(doc))
        	{
        		// The document is fetched over HTTP only when it parses as an absolute Uri with a
        		// host; a relative path such as "data/a.xml" makes the Uri constructor throw, and
        		// the catch sends it to the file branch.
        		bool isNotValidUrl = false;
        		try
		        {
		        	Uri uri = new Uri(doc);
		        	String host = uri.Host;
					if (host == null || host.Equals("")) {
						isNotValidUrl = true;
					} else {
						isNotValidUrl = false;
					}
				}
				catch (Exception)
		        {
		        	isNotValidUrl = true;
		        }
				
				if (isNotValidUrl) {
					// The bytes are decoded as UTF-8 whatever encoding the XML declares.
					byte[] body = ConnectorHelpers.ReadAllBytes(ctx, doc);
					text = Encoding.UTF8.GetString(body);
				} else {
		        	HttpConnection2 request = new HttpConnection2(ctx);
		        	request.SetUrl(doc);
		        	
		        	String contentType = ctx.GetInput("contenttype");
					
	        		// Nonblank data wins, and the paramname/paramvalue pairs are then never read.
	        		text = ctx.GetInput("data");
      				// Collects the query string for GET/DELETE or the body for POST/PUT; its
      				// length later decides whether OAuth signs a body.
      				TextBuilder credentials = new TextBuilder();
		        	// handle parameter=value&parameter=value...
		        	if (ConnectorHelpers.IsBlank(text)) {
						if (ctx.GetInputCount("paramname") > 0) {
							
							int paramNum = ctx.GetInputCount("paramname");
							int paramValueNum = ctx.GetInputCount("paramvalue");
							
							if (paramNum != paramValueNum) {
								throw new RsbConnectorException("Mismatch between paramname and paramvalue parameters");
							}

							for (int i = 0; i < paramNum; i++) {
								
								String paramName = ctx.GetInput("paramname", i);
								String paramValue = ctx.GetInput("paramvalue", i);
								
				      			// Names go in raw and only values are encoded, so names a and b
				      			// with values 1 and "x y" build "a=1&b=" followed by the encoded
				      			// "x y".
				      			if (i > 0) {
				        			credentials.AppendText("&");
				      			}
				      			
				      			credentials.AppendText(paramName);
				      			credentials.AppendText("=");
				      			
				      			if (!ConnectorHelpers.IsBlank(version) && (version.Equals("1.0") || version.Equals("2.0")))
				      			{
				      				credentials.AppendText(OAuthSigner.UrlEncode(paramValue));
				      			}
				      			else
				      			{
				      				credentials.AppendText(ConnectorHelpers.EncodeForUrl(paramValue));
				      			}
							}
						}
		        	}

					if ("GET".Equals(currMethod) || "DELETE".Equals(currMethod)) {
			      		if (credentials.GetLength() > 0) {	// only if not empty
			      			if (doc.IndexOf('?') > 0) {
				      			doc = doc + "&" + credentials.ToText();
				      		}
				      		else {
				      			doc = doc + "?" + credentials.ToText();
				      		}
		      			}
			      		// Needed because doc changed after the first SetUrl; the OAuth signature
			      		// below reads this final URL.
			      		request.SetUrl(doc);
		        	} else if ("POST".Equals(currMethod) || "PUT".Equals(currMethod)) {
                        //We set "application/x-www-form-urlencoded" as default content type which is used for given form params without content type.                   
                   	    if(ConnectorHelpers.IsBlank(contentType))                       
                       	contentType = "application/x-www-form-urlencoded";

                        // With data blank, credentials already holds the encoded pairs; otherwise
                        // data is URL-encoded whole for form posts and appended raw for any other
                        // content type.
                        if (!ConnectorHelpers.IsBlank(text))
                        {
							if (contentType.Equals("application/x-www-form-urlencoded")) {
				      			if (!ConnectorHelpers.IsBlank(version) && (version.Equals("1.0") || version.Equals("2.0"))) {
				      				credentials.AppendText(OAuthSigner.UrlEncode(text));
				      			}
				      			else {
				      				credentials.AppendText(ConnectorHelpers.EncodeForUrl(text));
				      			}
							}
							else {
								credentials.AppendText(text);
							}
						}
						request.SetPayload(credentials.ToText());	
					}
					
		        	request.SetContentType(contentType);
		        	
		        	try
		        	{
		        		if (!ConnectorHelpers.IsBlank(version) && (version.Equals("1.0") || version.Equals("2.0")))
		        		{
		        			OAuthRequest oauth_helper = OAuthRequest.FromContext(ctx);
		        			oauth_helper.setContentType(contentType);
		        			
		        			if (credentials.GetLength() > 0)
		        			{
		        				// The body enters the signature only when something was collected,
		        				// so a GET or an empty POST is signed without one.
		        				oauth_helper.setRequestMessage(request.BuildRequestBody());
		        			}
		        			
		        			request.AddHeader("Authorization", OAuthSigner.CreateSignedUrl(oauth_helper, currMethod, request.GetUrl()));
		        		}
		        		request.Invoke();
		        	}
		        	catch (Exception e) {
		        		// The server's response text, when present, becomes the error message;
		        		// otherwise the original exception is wrapped.
		        		if (request.ReadResponseText() == null || request.ReadResponseText().Equals("")){
							throw new RsbConnectorException(e);
						}
						throw new RsbConnectorException(request.ReadResponseText());
					}
		        	
		        	if (request.ReadResponseText() == null) {
		        		throw new RsbConnectorException("Unable to do a "+currMethod+" on "+ctx.GetInput("url"));
		      		}
		        	
		        	text = request.ReadResponseText();
		      	}
		    } else {
		      	doc = text;
		    }
    	}

    	// Blank or whitespace-only text gives null, and each operation's Exec then returns with no
    	// output.
    	if (ConnectorHelpers.IsBlank(text.Trim()))
    	{
    		return null;
    	}
    	RssXmlQuery query = new RssXmlQuery(ctx, text);
    	query.ApplyConfigEntry("DefaultOutputAll=true");
    	return query;
    }
    #endregion

	// Helper method for finding all specified element inputs
	protected internal String[] GetInputs(RSBContext ctx, String name)
  	{
  		// Returns null rather than an empty array when the input is absent, so callers test for
  		// both.
  		if (ctx.GetInputCount(name) > 0)
  		{
  			int len = ctx.GetInputCount(name);
  			String[] inputList = new String[len];
  			
  			for (int i = 0; i < len; i++)
  			{
  				inputList[i] = ctx.GetInput(name, i);
  			}
  			return inputList;
  		}
  		return null;
  	}

  	// Helper method for sending all result sets
  	protected internal void Output(RSBContext ctx, ObjectList2 results)
    {
    	// Each row is a PropertyTable: a String value becomes one output under its key, an
    	// ObjectList2 becomes one key# output per element, other value types are skipped, and
    	// PushItem closes the row. A row {title:"A", link:["x","y"]} sets title once and link#
    	// twice, then pushes one item.
    	for (int i = 0; i < results.GetSize(); i++)
    	{
    		PropertyTable row = (PropertyTable)results.GetItem(i);
	    	ItemCursor keys = row.GetKeyCursor();
	    	
	    	while (keys.HasMoreItems())
	    	{
				String tagName = (String)keys.NextItem();

				String curName = tagName;
		  		Object obj = row.GetValue(tagName);
		  		if (obj is String)
		  		{
		    		ctx.SetOutput( curName, (String)obj );
		  		}
		  		else if (obj is ObjectList2)
		  		{
		    		ObjectList2 items = (ObjectList2)row.GetValue(tagName);
		    		for (int j = 0; j < items.GetSize(); j++)
		    		{
		      			ctx.SetOutput( curName + "#", (String)items.FetchItem(j) );
		    		}
		  		}
	    	}
	    	
	    	ctx.PushItem();
    	}
    }
}
}
