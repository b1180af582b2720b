/*
 * Declares logging of exceptions, error messages and typed messages.
 */
using System;

namespace MelmeTro {
public interface RSBLogService {
  void LogError(Exception exception);
  void LogError(String message);
  void Log(String type, String message);
}
}
