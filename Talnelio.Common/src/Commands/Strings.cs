namespace Talnelio.Common.Commands
{
    /// <summary>
    /// Texts the commands log, report and throw.
    /// </summary>
    internal static class Strings
    {
        internal const string _10 = "This command has no progress status indicator.";
        internal const string _12 = "Command: {0}";
        internal const string _13 = "Parameters: ";
        internal const string _15 = "; ";
        internal const string _16 = "[ ";
        internal const string _17 = "";
        internal const string _18 = "] ";
        internal const string _19 = "";
        internal const string _20 = "Command {0}: {1}";
        internal const string _21 = "Commands";
        internal const string _22 = "The command can not be executed because it is disabled.";
        internal const string _23 = "Completed";
        internal const string _24 = "Failed";
        internal const string _25 = "command";
        internal const string _26 = "The command is already in the collection.";
    }
}
