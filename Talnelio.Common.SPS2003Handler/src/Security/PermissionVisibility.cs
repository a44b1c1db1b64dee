/*
 * Flags for where a permission shows; All sets every bit, so it covers Site and List.
 */
using System;

namespace Talnelio.Common.SPS2003Handler.Security
{
  [Flags]
  public enum PermissionVisibility : uint
  {
    None = 0,
    Site = 1,
    List = 2,
    All = 0xFFFFFFFF
  }
}
