/*
 * Declares file access by path: opening streams, moving, deleting, creating folders, taking the
 * file name and reading the last-modified time as a long.
 */
using System;
using System.IO;

namespace MelmeTro {
public interface RSBFileService {
  Stream Open(String path, String access, bool truncate);
  Stream OpenWrite(String path, String access, bool truncate);
  void Move(String sourcePath, String targetPath);
  void Delete(String path);
  void CreateDir(String path);
  String GetFileName(String path);
  long GetLastModified(String path);
}
}
