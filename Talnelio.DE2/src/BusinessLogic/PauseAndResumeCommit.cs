using System.Collections.Generic;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Holds a commit that the user paused: the commands and the counters where it stopped.
	/// Resume waits until the user resumes (or stops) the commit, reporting the pause and the
	/// resumption in the store's commit.
	/// </summary>
	public class PauseAndResumeCommit
	{
		private const int PollMilliseconds = 200;

		private readonly IEnumerable<Command> _commands;
		private readonly Command _currentCommand;
		private readonly int _commandsUntilNow;
		private readonly int _totalCommands;
		private readonly int _actionsUntilNow;
		private readonly int _totalActions;
		private readonly int _failedCommands;
		private readonly InfoStore _infoStore;

		public PauseAndResumeCommit(IEnumerable<Command> commands, Command currentCommand, int commandsUntilNow, int totalCommands,
			int actionsUntilNow, int totalActions, int failedCommands, InfoStore infoStore)
		{
			_commands = commands;
			_currentCommand = currentCommand;
			_commandsUntilNow = commandsUntilNow;
			_totalCommands = totalCommands;
			_actionsUntilNow = actionsUntilNow;
			_totalActions = totalActions;
			_failedCommands = failedCommands;
			_infoStore = infoStore;
		}

		/// <summary>
		/// Returns once the commit is resumed or stopped.
		/// </summary>
		public void Resume()
		{
			IProgressStatusIndicator indicator = _currentCommand.CurrentSubIndicator;
			Log.WriteLine(LogLevel.Info, "Commit", "Commit of {0} paused at operation {1}/{2} ({3} failed so far)",
				_infoStore.Title, _commandsUntilNow, _totalCommands, _failedCommands);

			while (indicator.PausedSignaled && !indicator.StopSignaled)
				Thread.Sleep(PollMilliseconds);

			Log.WriteLine(LogLevel.Info, "Commit", "Commit of {0} {1} at operation {2}/{3}",
				_infoStore.Title, indicator.StopSignaled ? "stopped" : "resumed", _commandsUntilNow, _totalCommands);
		}
	}
}
