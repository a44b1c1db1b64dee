using System;

namespace Talnelio.Common.Commands
{
    /// <summary>
    /// A message sent to a running command, with the command it is meant for.
    /// </summary>
    public class CommandMessageEventArgs : EventArgs
    {
        public CommandMessageEventArgs(Command command, CommandMessage message)
        {
            this.Command = command;
            this.Message = message;
        }

        public Command Command { get; private set; }

        public CommandMessage Message { get; private set; }
    }
}
