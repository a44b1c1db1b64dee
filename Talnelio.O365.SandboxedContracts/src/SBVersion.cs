/*
 * Contract version 5.1, kept as public static fields that are not readonly.
 */
using System;

namespace Talnelio.O365.SandboxedContracts
{
    public static class SBVersion
    {
        public static int Version = 5;
        public static int MinorVersion = 1;
    }
}
