using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Talnelio.Common.Collection;
using Talnelio.Common;
namespace Talnelio.Common.Commands
{
    /// <summary>
    /// Gestisce i comandi
    /// </summary>
    public sealed class CommandManager
    {
        #region Events
        /// <summary>
        /// Viene generato quando il comando inizia l'esecuzione
        /// </summary>
        public static event EventHandler<CommandEventArgs> CommandStarted;
        /// <summary>
        /// Viene generato quando il comando ha terminato l'esecuzione
        /// </summary>
        public static event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        /// <summary>
        /// Viene generato quando il comando termina col fallimento
        /// </summary>
        public static event EventHandler<CommandFailedEventArgs> CommandFailed;
        /// <summary>
        /// Viene generato quando Il comando notifica cambiamenti nello stato d'avanzamento
        /// </summary>
        public static event EventHandler<ProgressStatusEventArgs> CommandProgressStatusUpdated;
        /// <summary>
        /// Viene generato quando un comando invia un messaggio (tramite <see cref="M:CommandManager.SendMessage"/>)
        /// </summary>
        public static event EventHandler<CommandMessageEventArgs> CommandMessageArrived;
        #endregion
        #region Fields
        /// <summary>
        /// Every command that has started and not yet ended or been terminated. Most public members
        /// first check membership here and either throw or return silently when the command is
        /// absent.
        /// </summary>
        private static readonly SynchronizedList<Command> mRunningCmds = new SynchronizedList<Command>(new List<Command>());
        /// <summary>
        /// Messages sent to each command, in the order they were sent. A command's list is created
        /// when its first message arrives and is dropped when the command is removed.
        /// </summary>
        private static readonly SynchronizedDictionary<Command, IList<CommandMessage>> mMessagesQueue = new CommandDictionary<IList<CommandMessage>>(new Dictionary<Command, IList<CommandMessage>>());
        /// <summary>
        /// The threads each command has been bound to, in the order they were registered. Index 0
        /// is treated as the command's main thread.
        /// </summary>
        private static readonly SynchronizedDictionary<Command, SynchronizedList<Thread>> mCommandThreads = new CommandDictionary<SynchronizedList<Thread>>(new Dictionary<Command, SynchronizedList<Thread>>());
        /// <summary>
        /// Each thread's stack of the commands bound to it. The top of the stack is the innermost
        /// command now running on that thread, which is what ThreadCommand returns.
        /// </summary>
        private static readonly SynchronizedDictionary<Thread, SynchronizedStack<Command>> mThreadsCommandStack = new SynchronizedDictionary<Thread, SynchronizedStack<Command>>(new Dictionary<Thread, SynchronizedStack<Command>>());
        private static readonly SynchronizedList<Command> mAsyncPendingCommands = new SynchronizedList<Command>(new List<Command>());
        private static readonly SynchronizedList<Command> mMainThreadMemPendingCommands = new SynchronizedList<Command>(new List<Command>());
        /// <summary>
        /// Maps a running command to the single command that runs asynchronously after it ends. The
        /// matching condition entry is keyed by the pending command, not by the running one.
        /// </summary>
        private static readonly SynchronizedDictionary<Command, Command> mAsyncPendingLinkedCommands = new CommandDictionary<Command>(new Dictionary<Command, Command>());
        private static readonly SynchronizedDictionary<Command, bool> mAsyncPendingLinkedCommandsConditions = new CommandDictionary<bool>(new Dictionary<Command, bool>());
        /// <summary>
        /// Maps a running command to the single command that is queued for the main thread after it
        /// ends. As with the async map, the condition entry is keyed by the pending command.
        /// </summary>
        private static readonly SynchronizedDictionary<Command, Command> mMainThreadMemPendingLinkedCommands = new CommandDictionary<Command>(new Dictionary<Command, Command>());
        private static readonly SynchronizedDictionary<Command, bool> mMainThreadMemPendingLinkedCommandsConditions = new CommandDictionary<bool>(new Dictionary<Command, bool>());
        private static readonly SynchronizedDictionary<Command, IProgressStatusIndicator> mProgressStatusIndicators = new CommandDictionary<IProgressStatusIndicator>(new Dictionary<Command, IProgressStatusIndicator>());
        /// <summary>
        /// Indica se devono essere generati eventi di log per commands
        /// </summary>
        public static bool IsLogging = true;
        /// <summary>
        /// Indica se ogni operazione deve essere logga su `LogLevel.Low' (se falso verrà loggata `LogLevel.Normal')
        /// </summary>
        public static bool VerboseLogging = false;
        /// <summary>
        /// Il nome del log usato per loggare i Commands (= "Commands")
        /// </summary>
        public const string CommandsLogName = "Commands";
        #endregion
        #region Internal
        /// <summary>
        /// Registers the command as running before anything else happens, so that CommandStarted
        /// handlers already see it in RunningCommands. Only VerboseLogging writes a start entry,
        /// while end entries are always logged (subject to IsLogging).
        /// </summary>
        internal static void AddRunningCommand(Command cmd)
        {
            IProgressStatusIndicator psi = null;
            mRunningCmds.Add(cmd);
            if (cmd.RequiresProgressStatusIndicator)
            {
                // The indicator is kept so that CommandEnded can detach the handler from this same
                // instance later. Asking the command again could return a different object.
                psi = cmd.GetProgressStatusIndicator();
                psi.ProgressStatusUpdated += new EventHandler<ProgressStatusEventArgs>(OnProgressStatusUpdated);
                mProgressStatusIndicators[cmd] = psi;
            }
            if (VerboseLogging)
                LogCommand(cmd, false);
            if (CommandStarted != null)
                CommandStarted(cmd, new CommandEventArgs(cmd));
        }
        /// <summary>
        /// Called when a command finishes normally. The order is: detach progress, raise
        /// CommandFailed before CommandExecuted, start follow-ups, log, then unregister. Handlers
        /// and follow-ups therefore still see the command in RunningCommands.
        /// </summary>
        internal static void CommandEnded(Command cmd)
        {
            if (cmd.RequiresProgressStatusIndicator)
            {
                IProgressStatusIndicator psi;
                if (mProgressStatusIndicators.TryGetValue(cmd, out psi))
                    psi.ProgressStatusUpdated -= new EventHandler<ProgressStatusEventArgs>(OnProgressStatusUpdated);
            }
            // A failed command raises both CommandFailed and then CommandExecuted, with Succeeded
            // false.
            if (!cmd.Succeeded)
            {
                if (CommandFailed != null)
                    CommandFailed(cmd, new CommandFailedEventArgs(cmd, cmd.Exception));
            }
            if (CommandExecuted != null)
                CommandExecuted(cmd, new CommandExecutedEventArgs(cmd, cmd.Succeeded));
            Command asyncCmd;
            Command mainThreadCmd;
            // The link is removed before the follow-up starts, so a command ending twice cannot
            // launch it twice. When onlyIfSucceeded is true and this command failed, the follow-up
            // is dropped rather than kept.
            if (mAsyncPendingLinkedCommands.TryGetValue(cmd, out asyncCmd))
            {
                mAsyncPendingLinkedCommands.Remove(cmd);
                bool onlyIfSucceeded = mAsyncPendingLinkedCommandsConditions[asyncCmd];
                mAsyncPendingLinkedCommandsConditions.Remove(asyncCmd);
                // Starts the follow-up while this command is still registered as running.
                if (onlyIfSucceeded == false || cmd.Succeeded == true)
                    asyncCmd.ExecuteAsync();
            }
            // A main-thread follow-up is not executed here. It is appended to the main-thread
            // queue and waits for ExecuteMainThreadPendingCommands.
            if (mMainThreadMemPendingLinkedCommands.TryGetValue(cmd, out mainThreadCmd))
            {
                mMainThreadMemPendingLinkedCommands.Remove(cmd);
                bool onlyIfSucceeded = mMainThreadMemPendingLinkedCommandsConditions[mainThreadCmd];
                mMainThreadMemPendingLinkedCommandsConditions.Remove(mainThreadCmd);
                if (onlyIfSucceeded == false || cmd.Succeeded == true)
                    AddMainThreadPendingCommands(mainThreadCmd);
            }
            LogCommand(cmd, true);
            RemoveRunningCommand(cmd);
        }
        /// <summary>
        /// Writes one line to the "Commands" log. Example: "Command ENDED MyCmd SUCCEEDED  PARAMS:
        /// 'a' ['x' 'y' ]".
        /// </summary>
        private static void LogCommand(Command cmd, bool ended)
        {
            if (!IsLogging)
                return;
            StringBuilder sb = new StringBuilder();
            sb.Append(cmd.GetType().ToString() + " ");
            if (cmd.Finished)
            {
                sb.Append(cmd.Succeeded == true ? "SUCCEEDED" : "FAILED").Append(" ");
                sb.Append(cmd.Exception != null ? "Exception = " + cmd.Exception : "").Append(" ");
            }
            else
                sb.Append("RUNNING...");
            try
            {
                // Any exception thrown while reading or formatting the parameters is swallowed, so
                // the entry is still written with whatever text was built so far.
                if (cmd.Parameters.Count > 0)
                {
                    sb.Append("PARAMS: ");
                    foreach (object param in cmd.Parameters)
                    {
                        if (param == null)
                            continue;
                        IEnumerable items = param as IEnumerable;
                        // Strings are IEnumerable, so they are excluded here. Otherwise a string
                        // would be logged one character at a time inside brackets.
                        if (!(param is string))
                        {
                            if (items != null)
                            {
                                sb.Append("[");
                                foreach (object item in items)
                                    sb.Append("'" + (item != null ? item.ToString() : null) + "' ");
                                sb.Append("]");
                                continue;
                            }
                        }
                        sb.Append("'" + (param != null ? param.ToString() : null) + "' ");
                    }
                }
            }
            catch
            {
            }
            string state = ended == true ? "ENDED" : "STARTED";
            Log.WriteLine(CommandsLogName, "Command " + state + " " + sb);
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Drops every trace of the command: running list, messages, progress indicator and thread
        /// bindings. It does not raise any events.
        /// </summary>
        private static void RemoveRunningCommand(Command cmd)
        {
            if (cmd == null)
                throw new ArgumentNullException("cmd");

            try
            {
                mRunningCmds.Remove(cmd);

                mMessagesQueue.Remove(cmd);

                mProgressStatusIndicators.Remove(cmd);

                if (mCommandThreads.TryGetValue(cmd, out SynchronizedList<Thread> th))
                {
                    foreach (var t in th)
                    {
                        if (t == null)
                            continue;

                        // Pops one entry from the stack of each thread the command was bound to.
                        // This assumes the command is on top of that stack, which holds when
                        // nested commands end in reverse order of their start. A thread's stack
                        // entry is removed only once it is already empty.
                        if (mThreadsCommandStack.TryGetValue(t, out SynchronizedStack<Command> stack))
                        {
                            if (stack.Count > 0)
                                stack.Pop();
                            else
                                mThreadsCommandStack.Remove(t);
                        }
                    }

                    mCommandThreads.Remove(cmd);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, CommandsLogName, "RemoveRunningCommand error [{0}]: {1}", cmd.GetType().ToString(), ex);
                // The error is logged and then rethrown. Because of this, the later clean-up
                // steps, including removing the thread map entry, may not have happened.
                throw;
            }
        }
        #endregion
        #region Events Handling
        private static void OnProgressStatusUpdated(object sender, ProgressStatusEventArgs e)
        {
            if (CommandProgressStatusUpdated != null)
                CommandProgressStatusUpdated(sender, e);
        }
        #endregion
        #region Running Command Management
        /// <summary>
        /// Ottiene la lista di comandi in esecuzione (in ordine di esecuzione, il primo in lista è il primo comando in esecuzione)
        /// </summary>
        public static ICollection<Command> RunningCommands
        {
            // Returns a new list built from a snapshot. Callers may change it freely without
            // affecting the manager.
            get
            {
                List<Command> cmds = new List<Command>();
                Command[] arr = mRunningCmds.ToArray();
                for (int i = 0; i < arr.Length; i++)
                {
                    Command cmd = arr[i];
                    cmds.Add(cmd);
                }
                return cmds;
            }
        }
        #endregion
        #region Message Management
        /// <summary>
        /// Invia un messaggio al comando specificato
        /// </summary>
        /// <param name="cmd">Il comando destinatario del messaggio (non può essere null)</param>
        /// <param name="msg">Il messaggio da inviare</param>
        public static void SendMessage(Command cmd, CommandMessage msg)
        {
            // Throws for a command that is not running. The message is not kept for later
            // delivery.
            if (!mRunningCmds.Contains(cmd))
                throw new ArgumentException("The command is not running.", "cmd");
            switch (msg)
            {
                // A Stop message signals the progress indicator before the message is queued, so
                // the command can react even if it never reads its queue.
                case CommandMessage.Stop:
                    SignalStop(cmd);
                    break;
            }
            IList<CommandMessage> msgs;
            if (!mMessagesQueue.TryGetValue(cmd, out msgs))
            {
                msgs = new SynchronizedList<CommandMessage>(new List<CommandMessage>());
                mMessagesQueue.Add(cmd, msgs);
            }
            msgs.Add(msg);
            // The event's sender is null. The target command is carried in the event args.
            if (CommandMessageArrived != null)
                CommandMessageArrived(null, new CommandMessageEventArgs(cmd, msg));
        }
        /// <summary>
        /// Ottiene la lista dei messaggi inviati-ma-non-ancora-processati dal comando specificato
        /// </summary>
        /// <param name="cmd">Il comando (non può essere null)</param>
        /// <returns>La lista di messaggi (ordinata in base all'invio, il primo in lista è il primo che è stato inviato)</returns>
        public static IList<CommandMessage> GetMessages(Command cmd)
        {
            return mMessagesQueue.TryGetValue(cmd, out IList<CommandMessage> msgs) ? msgs : new List<CommandMessage>();
        }
        #endregion
        #region Thread Management
        /// <summary>
        /// Binds a command to a thread and pushes it on that thread's stack. A thread is listed
        /// only once per command, but it is pushed on the stack on every call.
        /// </summary>
        internal static void SetCommandThread(Command cmd, Thread thread)
        {
            if (thread == null)
                throw new ArgumentNullException("thread");

            if (cmd == null)
                throw new ArgumentNullException("cmd");

            if (!mRunningCmds.Contains(cmd))
                throw new ArgumentException("The command is not running.", "cmd");

            if (!mCommandThreads.TryGetValue(cmd, out SynchronizedList<Thread> ths))
            {
                ths = new SynchronizedList<Thread>(new List<Thread>());
                mCommandThreads.Add(cmd, ths);
            }

            if (!ths.Contains(thread))
                ths.Add(thread);

            if (!mThreadsCommandStack.TryGetValue(thread, out SynchronizedStack<Command> stack))
            {
                stack = new SynchronizedStack<Command>(new Stack<Command>());
                mThreadsCommandStack.Add(thread, stack);
            }
            stack.Push(cmd);
        }
        /// <summary>
        /// Remove the thread from running thread list for the specified command
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="thread"></param>
        public static void RemoveCommandThread(Command cmd, Thread thread)
        {
            if (thread == null)
                throw new ArgumentNullException("thread");

            if (cmd == null)
                throw new ArgumentNullException("cmd");

            if (!mRunningCmds.Contains(cmd))
                throw new ArgumentException("The command is not running.", "cmd");

            if (!mCommandThreads.TryGetValue(cmd, out SynchronizedList<Thread> arr))
                throw new ArgumentException("Command thread list is null.");

            // Removes the thread only from the command's thread list. The thread's command stack
            // is left untouched.
            arr.Remove(thread);
        }
        /// <summary>
        /// Ottiene il thread principale nel quale il comando è stato eseguito
        /// </summary>
        /// <param name="cmd">Il comando</param>
        /// <returns></returns>
        public static Thread GetCommandMainThread(Command cmd)
        {
            // Returns the first registered thread, or null when the command has none. This is also
            // the case once the command has been removed.
            if (mCommandThreads.TryGetValue(cmd, out SynchronizedList<Thread> ths) && ths.Count > 0)
                return ths[0];
            return null;
        }
        /// <summary>
        /// Ottiene tutti i threads nei quali il comando è in esecuzione
        /// </summary>
        /// <param name="cmd">Il comando</param>
        /// <returns></returns>
        public static Thread[] GetCommandThreads(Command cmd)
        {
            if (!mCommandThreads.TryGetValue(cmd, out SynchronizedList<Thread> ths))
                return null;
            return ths.ToArray();
        }
        #endregion
        #region Command Concurrency and Thread Safety
        /// <summary>
        /// Segnala al comando di interrompere la propria esecuzione
        /// </summary>
        /// <param name="cmd">Il comando in esecuzione</param>
        /// <remarks>Il comando deve implementare il controllo di interruzione (tramite <see cref="CommandMessage.Stop" />)</remarks>
        public static void SignalStop(Command cmd)
        {
            // Does nothing for commands that are not running. Only commands with a progress
            // indicator actually receive the stop signal.
            if (!mRunningCmds.Contains(cmd))
                return;
            if (cmd.RequiresProgressStatusIndicator)
            {
                cmd.GetProgressStatusIndicator().SignalStop();
            }
        }
        /// <summary>
        /// Tenta di terminare l'esecuzione del comando specificato
        /// </summary>
        /// <param name="cmd">Il comando in esecuzione da terminare</param>
        public static void TerminateCommand(Command cmd)
        {
            // Stop sequence for async commands: send Stop, wait one second, then abort every bound
            // thread if the command is still running. Sync commands are only marked terminated.
            if (!mRunningCmds.Contains(cmd))
                return;
            if (cmd.Async)
            {
                SendMessage(cmd, CommandMessage.Stop);
                Thread.Sleep(1000);
                if (cmd.IsRunning)
                {
                    var ths = GetCommandThreads(cmd);
                    if (ths != null)
                        foreach (var t in ths)
                            t.Abort();
                }
            }
            // Unlike CommandEnded, no events are raised and no linked follow-ups run. Those links
            // stay in the pending maps. The log entry is written after the command is
            // unregistered.
            cmd.setToNotFinished();
            RemoveRunningCommand(cmd);
            LogCommand(cmd, true);
        }
        /// <summary>
        /// Indica se c'è almeno un comando in esecuzione di uno dei tipi specificati
        /// </summary>
        /// <param name="types"></param>
        /// <returns></returns>
        public static bool IsCommandOfTypeRunning(IEnumerable<Type> types)
        {
            // A null sequence counts as "none running". A command matches only when its exact type
            // appears in the sequence.
            if (types == null)
                return false;
            foreach (Type t in types)
                if (IsCommandOfTypeRunning(t))
                    return true;
            return false;
        }
        /// <summary>
        /// Indica se un comando del tipo specificato è in esecuzione
        /// </summary>
        /// <param name="type">Il tipo</param>
        /// <returns>False se il tipo è di un comando non in esecuzione o derivato dal tipo del comando specificato</returns>
        public static bool IsCommandOfTypeRunning(Type type)
        {
            // Compares exact runtime types, so a running subclass of the given type does not
            // match.
            var found = false;
            var runningCommands = new List<Command>(mRunningCmds.ToArray());
            foreach (var cmd in runningCommands)
            {
                if (cmd == null)
                    continue;
                if (cmd.GetType() == type)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
        /// <summary>
        /// Ottiene la lista dei comandi in esecuzione del tipo specificato (thread safe)
        /// </summary>
        public static Command[] GetRunningCommands(params Type[] types)
        {
            // Works on a snapshot copy of the running list. The locks taken here are on that local
            // copy and on each command.
            var all = new List<Command>(mRunningCmds.ToArray());
            var cmds = new List<Command>();
            lock (all)
            {
                foreach (var cmd in all)
                {
                    if (cmd == null)
                        continue;
                    // Matches exact types only. With no types given, the result is empty.
                    if (Array.IndexOf(types, cmd.GetType()) < 0)
                        continue;
                    var item = cmd;
                    lock (item)
                    {
                        cmds.Add(cmd);
                    }
                }
            }
            return cmds.ToArray();
        }
        /// <summary>
        /// Ottiene il comando in esecuzione nel thread attuale (null se non ci sono comandi in esecuzione nel thread attuale)
        /// </summary>
        public static Command ThreadCommand
        {
            get
            {
                var stack = default(SynchronizedStack<Command>);
                // Returns the innermost command bound to the calling thread, or null if there is
                // none.
                if (!mThreadsCommandStack.TryGetValue(Thread.CurrentThread, out stack))
                    return null;
                if (stack.Count == 0)
                    return null;
                return stack.Peek();
            }
        }

        /// <summary>
        /// Enqueue specified comman to be executed once specified running command execution is terminated
        /// </summary>
        /// <param name="runningCmd">The current running command (not null)</param>
        /// <param name="pendingCmd">The pending command (not null)</param>
        /// <param name="onlyIfSucceeded">Indicates that the pending command must be executed only if current cmd execution succeeded</param>
        public static void ExecuteAfterCommand(Command runningCmd, Command pendingCmd, bool onlyIfSucceeded)
        {
            // Only one follow-up is allowed per running command. A second registration throws
            // until the first one has been consumed by CommandEnded.
            if (mAsyncPendingLinkedCommands.ContainsKey(runningCmd))
                throw new Exception("C'è già un comando in attesa di essere eseguito dopo questo comando");

            mAsyncPendingLinkedCommands.Add(runningCmd, pendingCmd);
            // Condition entries are keyed by the pending command. Passing the same pending command
            // for two running commands therefore throws in this Add.
            mAsyncPendingLinkedCommandsConditions.Add(pendingCmd, onlyIfSucceeded);
        }
        /// <summary>
        /// Enqueue specified main-thread-command to be executed once specified running command execution is terminated
        /// </summary>
        /// <param name="runningCmd">The current running command (not null)</param>
        /// <param name="pendingCmd">The pending command (not null)</param>
        public static void ExecuteOnMainThreadAfterCommand(Command runningCmd, Command pendingCmd)
        {
            // Without an explicit condition, the follow-up runs whether or not the running command
            // succeeded.
            ExecuteOnMainThreadAfterCommand(runningCmd, pendingCmd, false);
        }
        /// <summary>
        /// Enqueue specified main-thread-command to be executed once specified running command execution is terminated
        /// </summary>
        /// <param name="runningCmd">The current running command (not null)</param>
        /// <param name="pendingCmd">The pending command (not null)</param>
        /// <param name="onlyIfSucceeded">Indicates that the pending command must be executed only if current cmd execution succeeded</param>
        public static void ExecuteOnMainThreadAfterCommand(Command runningCmd, Command pendingCmd, bool onlyIfSucceeded)
        {
            if (mMainThreadMemPendingLinkedCommands.ContainsKey(runningCmd))
                throw new Exception("C'è già un comando in attesa di essere eseguito dopo questo comando");

            mMainThreadMemPendingLinkedCommands.Add(runningCmd, pendingCmd);
            mMainThreadMemPendingLinkedCommandsConditions.Add(pendingCmd, onlyIfSucceeded);
        }
        /// <summary>
        /// Enqueue the command to asynchronous execution (after any running command terminated) (not null)
        /// </summary>
        public static void AddAsyncPendingCommand(Command cmd)
        {
            // Null commands are ignored without error.
            if (cmd != null)
                mAsyncPendingCommands.Add(cmd);
        }
        /// <summary>
        /// Enqueue the command to execution on main thread (after any running command terminated) (not null)
        /// </summary>
        public static void AddMainThreadPendingCommands(Command cmd)
        {
            if (cmd != null)
                mMainThreadMemPendingCommands.Add(cmd);
        }
        /// <summary>
        /// Execute all commands that are waiting into <see cref="CommandManager.AddAsyncPendingCommand"/>
        /// </summary>
        public static void ExecuteAsyncPendingCommands()
        {
            // Runs nothing while any command is running. The queue stays intact until a later call
            // finds it idle.
            if (mRunningCmds.Count > 0)
                return;

            Exception ex = null;

            while (mAsyncPendingCommands.Count > 0)
            {
                // The queue is first-in first-out, and each command is removed before it runs. A
                // command that throws is not retried. The first exception stops the loop and
                // leaves the remaining commands queued.
                Command cmd = mAsyncPendingCommands[0];
                mAsyncPendingCommands.Remove(cmd);
                try
                {
                    // Disabled commands are dequeued and discarded, not kept for later.
                    if (cmd.Enabled == true)
                        cmd.ExecuteAsync();
                }
                catch (Exception e)
                {
                    ex = e;
                }
                if (ex != null)
                    throw ex;
            }
        }
        /// <summary>
        /// Indica se è presente nella lista di comandi pendenti da eseguire almeno una istanza del tipo di comando specificato
        /// </summary>
        /// <param name="commandType">Il tipo del comando da ricercare</param>
        /// <returns></returns>
        public static bool HasPendingCommand(System.Type commandType)
        {
            try
            {
                // Looks for an exact type match in both queues and in the pending side of both
                // link maps. Any exception during the scan yields false.
                IList[] allColl = new IList[] { mMainThreadMemPendingCommands, mAsyncPendingCommands };
                for (int i = 0; i < allColl.Length; i++)
                {
                    IList coll = allColl[i];
                    for (int j = 0; j < coll.Count; j++)
                    {
                        try
                        {
                            if (coll[j] != null && coll[j].GetType() == commandType)
                                return true;
                        }
                        catch
                        {
                        }
                    }
                }
                // Checks the values, that is the commands waiting to follow, not the running
                // commands used as keys.
                IDictionary<Command, Command>[] pendingMaps = new IDictionary<Command, Command>[] { mAsyncPendingLinkedCommands, mMainThreadMemPendingLinkedCommands };
                for (int i = 0; i < pendingMaps.Length; i++)
                {
                    IDictionary anyColl = (IDictionary)pendingMaps[i];
                    try
                    {
                        IDictionaryEnumerator dict = anyColl.GetEnumerator();
                        while (dict.MoveNext())
                        {
                            DictionaryEntry kvp = (DictionaryEntry)dict.Current;
                            try
                            {
                                if (kvp.Value != null && kvp.Value.GetType() == commandType)
                                    return true;
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                return false;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Execute all commands that are waiting into <see cref="CommandManager.AddMainThreadPendingCommands"/>
        /// </summary>
        public static void ExecuteMainThreadPendingCommands()
        {
            Exception error = null;
            // Always takes the item at index 0: after removing it, i-- followed by i++ brings the
            // index back to 0. Commands run synchronously on the caller's thread, which is
            // expected to be the main thread.
            for (int i = 0; i < mMainThreadMemPendingCommands.Count; i++)
            {
                Command cmd = mMainThreadMemPendingCommands[i];
                try
                {
                    mMainThreadMemPendingCommands.Remove(cmd);
                    i--;
                    if (cmd.Enabled == true)
                        cmd.Execute();
                }
                catch (Exception e)
                {
                    // The first exception is rethrown at once, so the commands behind it stay
                    // queued for the next call.
                    error = e;
                }
                if (error != null)
                    throw error;
            }
        }
        #endregion
        #region Nested Types
        /// <summary>
        /// A private name for a dictionary keyed by Command. It adds nothing to the base class.
        /// </summary>
        private class CommandDictionary<T> : SynchronizedDictionary<Command, T>
        {
            public CommandDictionary(Dictionary<Command, T> dictionary)
                : base(dictionary)
            {
            }
        }
        #endregion
    }
}
