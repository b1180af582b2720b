using System.Data.Common;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web;
using System.Xml.XPath;
using MelmeTro;
using RSSBus.Web;
