/*
 * Builds the tags that load YUI assets: the comma-separated item list is split, and each entry
 * becomes a script or stylesheet tag that points at the YUI CDN for a fixed version, chosen by the
 * type argument. For the clearbody and jquery types the item text is ignored and one fixed block
 * is written per item, so callers pass a single placeholder item.
 */
using System;
using System.Net.Mail;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using FormulaEngine;
using MelmeTro;
 
namespace MelmeTro.Formatters
{
	public class yuicore
	{
		public static string GetScripts(string items, string type)
		{
			string[] myitems = TextHelper.Split(items, ",");
			string content = Core.EMPTY;
			string yuiversion = "2.8.0r4";
			int pixelValue = -1;

			int iter = 0;
			while (iter < myitems.Length) {
				string filename = myitems[iter];

				if (pixelValue < 0) {
					// The type is compared in lowercase, so "clearBody" matches clearbody; an
					// unrecognised type adds nothing for any item.
					type = type.ToLower();
					if (type.Equals("javascript")) {
						content = content + "<script type='text/javascript' src='http://yui.yahooapis.com/" + yuiversion + filename + "'></script>\r\n";
					} else {
						if (type.Equals("css")) {
							content = content + "<link rel='stylesheet' type='text/css' href='http://yui.yahooapis.com/" + yuiversion + filename + "'/>\r\n";
						} else {
							if (type.Equals("clearbody")) {
								content += "<script>YAHOO.util.Event.onDOMReady(function(){  document.body.className = 'yui-skin-sam';});</script><style type='text/css'>   body {    margin:0;    padding:0;  }  .yui-dt table { width:100%;}</style>";
							} else {
								if (type.Equals("jquery")) {
									content += "<script type='text/javascript' src='http://ajax.googleapis.com/ajax/libs/jquery/1.4/jquery.min.js'></script>";
								}
							}
						}
					}
				}

				iter++;
			}
            System.String functionReturnValue = content;
            return functionReturnValue;
		}
	}
}
