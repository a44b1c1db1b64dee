/*
 * Thin logging helpers for the import step. Two wrappers send messages to Log.WriteLine under one
 * fixed category string. The three Log* methods built on them write a heading plus one Info line
 * per collected error, and write nothing when there is nothing to report.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using Talnelio.Common;

class LogHelper2
{
  internal static void LogWithLevel(LogLevel level, string format, params object[] args)
  {
    Log.WriteLine(level, ResourceStrings.zm(268), format, args);
  }

  internal static void LogInfo(string format, params object[] args)
  {
    Log.WriteLine(ResourceStrings.zm(268), format, args);
  }

  internal static void LogItemProperty(SPItem item, string lib, List<string> fileErrors)
  {
    // Null and empty error lists both return before the item field is read, so cleanly imported
    // items produce no log output.
    if (fileErrors == null)
      return;

    if (fileErrors.Count <= 0)
      return;

    var fileReference = item[ResourceStrings.zm(764)] as object;

    if (fileReference == null || String.IsNullOrEmpty(fileReference.ToString()))
      return;

    LogWithLevel(LogLevel.Info, "Errors when trying to import file: {0}, library: {1}", fileReference, lib);

    foreach (var error in fileErrors)
      LogWithLevel(LogLevel.Info, error);
  }

  internal static void LogFileDetails(SPFile file, string lib, string type, string path, List<string> itemErrors)
  {
    // Same early exit as LogItemProperty, so file is dereferenced only when there are errors to
    // report.
    if (itemErrors == null)
      return;

    if (itemErrors.Count <= 0)
      return;

    LogWithLevel(LogLevel.Info, "Errors when trying to import {0}: {1}, library: {2}, url: {3}", lib, type, file.Url, path);

    foreach (var error in itemErrors)
      LogWithLevel(LogLevel.Info, error);
  }

  /// <summary>
  /// Skips when metaReference is null or empty; otherwise writes a heading naming msg, then
  /// metaReference on its own line.
  /// </summary>
  internal static void LogNonEmptyValue(string metaReference, string msg)
  {
    if (String.IsNullOrEmpty(metaReference))
      return;

    LogWithLevel(LogLevel.Info, "Error when trying to set metadata to {0}", msg);
    LogWithLevel(LogLevel.Info, metaReference);
  }
}
