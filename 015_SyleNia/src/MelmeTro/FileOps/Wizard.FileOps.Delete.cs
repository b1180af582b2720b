/*
 * Deletes a single file, or a directory together with everything under it. Exec maps and decodes
 * the path, checks that it exists, and reads its type. A file is deleted directly. A directory is
 * first emptied by DeleteDirectory, which deletes files, recurses into subdirectories and then
 * deletes those subdirectories, and only then is the directory itself removed. Every deleted entry
 * sets the file output and pushes an item, so the output ends on the last path deleted.
 */
using System;
using System.IO;
using shared30f;

namespace MelmeTro.FileOps
{
  public class Delete : RSBOperation
  {
    internal RSBContext ctx;

	// Display input and output fields.
	public string Info()
	{
      return 
      "<rsb:info desc='Deletes a file or directory.'>" +
          "<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>" +
          "<input name=file desc='The name of the file or directory to be deleted.' required=true/>" +
          "<output name=file desc='The name of the deleted file or directory.'/>" +
          "</rsb:info>";
	}

    // Entry point.
    public void Exec(RSBContext ctx) 
    {
      this.ctx = ctx;
      // A direct cast, so a service that is not an RSBFileService2 throws InvalidCastException.
      RSBFileService2 file = (RSBFileService2) ctx.GetService("file.service");
      string dest;
      
      try 
      {
       dest = RSBUtil.Decode(ctx.MapPath(ctx.GetInput("file")), "utf-8");
      } 
      catch (Exception e) 
      {
          throw new RSBException("file:delete", RSBUtil.GetError(e));
      }

      string info = "";
      
      try 
      {
        // The RSBException thrown by Error is not caught by the IOException handler and passes
        // straight out.
        if (! file.Exists(dest, ""))
          RSBUtil.Error("The specified file or directory \"" + dest + "\" could not be found."); 
        
        info = file.GetType(dest, "");
      } 
      catch (IOException e) 
      {
        throw new RSBException("file:delete", RSBUtil.GetError(e));
      }
      
      // A type other than "file" or "dir" deletes nothing and sets no output.
      if (info == "file") 
      {
        try 
        {
          file.Delete(dest, "");
          ctx.SetOutput("file", dest);
          ctx.PushItem("File delete.", "Deleted file \"" + dest + "\".");
        }
        catch (IOException) 
        {
          RSBUtil.Error("The specified file \"" + dest + "\" could not be deleted.");
        }
      } 
      else if (info == "dir") 
      {
        // The directory has to be emptied before the delete below can remove it.
        DeleteDirectory(dest);
        
        try 
        {
          file.Delete(dest, "");
          ctx.SetOutput("file", dest);
          ctx.PushItem("Directory delete", "Deleted directory \"" + dest + "\".");
        }
        catch (IOException) 
        {
          RSBUtil.Error("The specified directory \"" + dest + "\" could not be deleted.");
        }
      }
    }

    // Delete files and subdirectories.
    private void DeleteDirectory(string dir) 
    {
      // The service is fetched again from the stored ctx, which Exec must have set.
      RSBFileService2 file = (RSBFileService2) ctx.GetService("file.service");    

      try 
      {
        // Order matters: this level's files go first, then each subdirectory is emptied
        // recursively, then the now-empty subdirectories are deleted.
        DeleteFiles(file.GetEntries(dir, "*", "file"));

        RSBEntry[] dirs = file.GetEntries(dir, "*", "dir");
        
        for (int i = 0; i < dirs.Length; i++) 
        {
          DeleteDirectory(dirs[i].name);
        }

        DeleteFiles(file.GetEntries(dir, "*", "dir"));
      } 
      catch (IOException e) 
      {
        throw new RSBException("file:delete", RSBUtil.GetError(e));
      }
    }
    
    // Delete all entries in the specified path.
    private void DeleteFiles(RSBEntry [] entries) 
    {
      RSBFileService2 file = (RSBFileService2) ctx.GetService("file.service");

      for (int i = 0; i < entries.Length; i++) 
      {
        RSBEntry entry = entries[i];
        // The entry type only chooses the wording of the pushed message.
        bool isdir = entry.type == "dir";
        
        try 
        {
          file.Delete(entry.name, "");
          
          ctx.SetOutput("file", entry.name);
          ctx.PushItem(entry.name, "Deleted " + (isdir ? "directory \"" : "file \"") + entry.name + "\".");
        } 
        catch (IOException) 
        {
          RSBUtil.Error("The specified directory \"" + entry.name + "\" could not be deleted.");
        }
      }
    }
  }
}
