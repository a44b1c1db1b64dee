/*
 * Stop, suspend and resume commands; the values are implicit, so member order sets them as 0 to 2.
 */
namespace Talnelio.Common.Commands
{
    #pragma warning disable 1591
    public enum CommandMessage
    {
        Stop,
        Suspend,
        Resume
    }
    #pragma warning restore 1591
}
