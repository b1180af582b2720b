/*
 * Locates a stored message file for a port and reports its headers, optionally writing the message
 * body to a temporary file. Exec resolves the port, maps the direction, and asks ResolveFilePath
 * for a path. ResolveFilePath rejects parent-directory segments and searches a fixed order of
 * folders for that direction. The loaded message's headers are then written through OutputHeader,
 * one pushed item per requested header or, with no request, per header in the message.
 */
namespace MelmeTro.PortOps
{
    using MelmeTro;
    using QuadeRix;
    using System;
    
    
    public class GetMessageInfo : RSBOperation
    {
        
        public string Info()
        {
            string result = 
                "<rsb:info desc=\'Sets the transaction log.\'>" + 
                "<input name=\'PortId\'    desc=\'The id of the partner.\' required=\'true\'/>" + 
                "<input name=\'MessageId\' desc=\'The message Id.\' required=\'true\'/>" + 
                "<input name=\'Filename\'  desc=\'The filename.\' required=\'true\'/>" + 
                "<input name=\'Direction\' desc=\'The direction of the file transaction.\' values=\'Send,Receive\' required=\'true\'/>" + 
                "<input name=\'UnpackContent\'   desc=\'Is unpack content to a temp file.\' def=\'false\'/>" + 
                "<input name=\'Headers\'   desc=\'The headers for processing.\'/>" + 
                "</rsb:info>";
            return result;
        }
        
        public void Exec(RSBContext c)
        {
            Port2 port = (Port2)Port2.GetPort(DbHelper.ReadDataPath(c), c.GetInput("portid"));
            string messageid = c.GetInput("messageid");
            string filename = c.GetInput("filename");
            string direction = c.GetInput("direction");
            // An inactive port is looked up in the send folders even when Receive is requested.
            if (FileUtils.EqualsIgnoreCase(direction, "Receive") && !port.IsActive())
            {
                direction = "Send";
            }
            string fullFileName = GetMessageInfo.ResolveFilePath(port, messageid, filename, direction);
            // ResolveFilePath may return a fallback path that does not exist, so existence is
            // checked here.
            if ((FileUtils.IsNullOrEmpty(fullFileName) || (FileUtils.FileExists(fullFileName) == false)))
            {
                throw new RSBException("GetMessageInfo", "No message file found.");
            }
            MimeMessage3 mime = MimeMessage3.LoadMessage(port.GetPortId(), fullFileName);
            // The body goes to a new temporary file whose path is returned as contentfile; the
            // file is not removed here, and any failure becomes an RSBException carrying the
            // original message.
            if (FileUtils.ParseBool(c.GetInput("UnpackContent"), false))
            {
                try
                {
                    FileInfoWrapper tempFile = FileInfoWrapper.CreateTempFile("MELMETRO", null);
                    FileUtils.WriteAllBytes(c, mime.GetBodyBytes(), tempFile.GetPath());
                    c.SetOutput("contentfile", tempFile.GetPath());
                }
                catch (Exception e)
                {
                    throw new RSBException("GetMessageInfo", FileUtils.ExceptionMessage(e));
                }
            }
            TypedTable<string, TypedList<string>> headers = mime.GetHeaders() as TypedTable<string, TypedList<string>>;
            // The headers input is a comma-separated list, and each name is output in list order.
            string[] parseOption = FileUtils.SplitByString(c.GetInput("headers"), true, ",");
            if ((parseOption != null) && (parseOption.Length > 0))
            {
                for (int i = 0; i < parseOption.Length; i = (i + 1))
                {
                    string h = parseOption[i];
                    // Six known header names are matched case-insensitively and rewritten to one
                    // fixed spelling before the lookup; other names are looked up exactly as
                    // given.
                    if ((FileUtils.EqualsIgnoreCase(h, "Message-Id") == true))
                    {
                        h = "Message-Id";
                    }
                    if ((FileUtils.EqualsIgnoreCase(h, "Filename") == true))
                    {
                        h = "Filename";
                    }
                    if ((FileUtils.EqualsIgnoreCase(h, "Content-Type") == true))
                    {
                        h = "Content-Type";
                    }
                    if ((FileUtils.EqualsIgnoreCase(h, "MIME-Version") == true))
                    {
                        h = "MIME-Version";
                    }
                    if ((FileUtils.EqualsIgnoreCase(h, "Processed") == true))
                    {
                        h = "Processed";
                    }
                    if ((FileUtils.EqualsIgnoreCase(h, "Content-Location") == true))
                    {
                        h = "Content-Location";
                    }
                    this.OutputHeader(c, headers, h);
                    // An item is pushed for each requested name even when OutputHeader found no
                    // value and set no output.
                    c.PushItem();
                }
            }
            else
            {
                // With no header list, every key from the message's header table is output.
                ListCursor keys = FileUtils.CopyMap<string, TypedList<string>>(headers);
                while (keys.HasNext())
                {
                    this.OutputHeader(c, headers, (string)keys.Next());
                    c.PushItem();
                }
            }
        }
        
        /// <summary>
        /// Sets name and value only when the header maps to a non-empty list; multiple values are
        /// joined with CRLF, so values "a" and "b" give "a\r\nb".
        /// </summary>
        private void OutputHeader(RSBContext c, TypedTable<string, TypedList<string>> headers, string name)
        {
            object rtnItem = headers.Get(name);
            if (((rtnItem is TypedList<string>) && (((TypedList<string>)(rtnItem)).CountItems() > 0)))
            {
                c.SetOutput("name", name);
                string[] rtnStr = new string[((TypedList<string>)(rtnItem)).CountItems()];
                for (int i = 0; i < ((TypedList<string>)(rtnItem)).CountItems(); i = (i + 1))
                {
                    rtnStr[i] = ((TypedList<string>)(rtnItem)).PeekAt(i);
                }
                c.SetOutput("value", FileUtils.JoinWithSeparator("\r\n", rtnStr));
            }
        }
        
        /// <summary>
        /// Lookup from a message id alone; fileName is derived from messageId when that is
        /// non-empty.
        /// </summary>
        public static string ResolveMessagePath(Port2 port, string messageId, string direction)
        {
            return GetMessageInfo.ResolveFilePath(port, messageId, null, direction);
        }
        
        /// <summary>
        /// The parent-segment check runs before any path is built, so neither argument can step out
        /// of the port folders through "..".
        /// </summary>
        public static string ResolveFilePath(Port2 port, string messageId, string fileName, string direction)
        {
            string fullFilename = null;
            if (GetMessageInfo.HasParentSegment(messageId) || GetMessageInfo.HasParentSegment(fileName))
            {
                throw new RSBException("GetMessageInfo", "Invalid message path.");
            }
            bool xc = !(FileUtils.IsNullOrEmpty(messageId));
            // A non-empty messageId overrides any given fileName with a name built from messageId
            // and ".eml".
            if (xc)
            {
                fileName = PathAndCryptoSupport.JoinPaths<string, string>(messageId, ".eml", 141, 170);
            }
            // Direction is compared case-insensitively; anything other than Send, including null,
            // takes the receive branch.
            if (FileUtils.EqualsIgnoreCase(direction, "Send"))
            {
                // Send lookup order is the message's folder under the sent subfolder, then the
                // send folder, then the pending folder; the pending path is returned without an
                // existence check.
                fullFilename = FileUtils.CombineRelativePath(FileUtils.CombineRelativePath(port.GetSentSubfolder(), messageId), fileName);
                if (!(FileUtils.FileExists(fullFilename)))
                {
                    fullFilename = FileUtils.CombineRelativePath(port.GetSendFolder(), fileName);
                    if (!(FileUtils.FileExists(fullFilename)))
                    {
                        fullFilename = FileUtils.CombineRelativePath(port.GetPendingFolder(), fileName);
                    }
                }
            }
            else
            {
                // Receive lookup order is the message's folder under the received subfolder, then
                // the receive folder, which is returned whether or not it exists.
                fullFilename = FileUtils.CombineRelativePath(FileUtils.CombineRelativePath(port.GetReceivedSubfolder(), messageId), fileName);
                if (!(FileUtils.FileExists(fullFilename)))
                {
                    fullFilename = FileUtils.CombineRelativePath(port.GetReceiveFolder(), fileName);
                }
            }
            return fullFilename;
        }

        /// <summary>
        /// True when any segment, split on forward or back slash and trimmed, is exactly "..": "a/
        /// ../b" has the segment " ..", which trims to "..". Null gives false, and names such as
        /// "..x" do not match.
        /// </summary>
        private static bool HasParentSegment(string value)
        {
            if (value == null)
            {
                return false;
            }
            foreach (string part in value.Split('/', '\\'))
            {
                if (part.Trim() == "..")
                {
                    return true;
                }
            }
            return false;
        }

        internal sealed class StateHolder
        {
            internal ServiceAction processState;
            
            internal StateHolder()
            {
            }
        }
    }
}
