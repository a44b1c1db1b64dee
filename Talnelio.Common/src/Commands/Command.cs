using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common.Threading;

namespace Talnelio.Common.Commands
{
    /// <summary>
    /// Base for all commands. Execute waits for conflicting commands, runs ConcreteExecute, records
    /// any exception as a failure and raises Executed once the command is finished.
    /// </summary>
    public abstract class Command : IProgressStatusIndicatorSupplier, ICloneable
    {
        #region Private Members

        private Exception _exception;
        private Command _parentCommand;
        private EventHandler<CommandExecutedEventArgs> _executed;
        private bool _finished = false;

        #endregion

        #region Internal/Protected Members

        protected bool _succeeded;
        protected string _exitMessage;

        #endregion

        #region Constructor/s

        protected Command()
        { }

        #endregion

        #region Abstract Members

        /// <summary>
        /// An abstract method that should be implented with the main logic of the command.
        /// </summary>
        /// <returns>
        ///     The method should return whether the logic succeeded or not.
        /// </returns>
        protected abstract bool ConcreteExecute();

        #endregion

        #region Public Properties

        /// <summary>
        /// The description of the command, by default this is the type name of the command.
        /// </summary>
        public virtual string Description
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Indicates whether a command can execute
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                try
                {
                    // Any exception from the checks is logged, and the command then reports itself
                    // as disabled.
                    return !IsCommandDisbaledOnSameThread && this.ConcreteEnabled;
                }
                catch(Exception exc)
                {
                    Log.WriteLine(LogLevel.Low, Strings._21, Strings._20, GetType().Name, exc);
                    return false;
                }
            }
        }

        /// <summary>
        /// Indicates whether a command can execute, called by the interface method Enabled.
        /// </summary>
        protected virtual bool ConcreteEnabled
        {
            get { return this.CommandSupportsExecutionForTheNumberOfItemsSelected(); }
        }

        protected virtual bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        protected internal virtual IList<Type> CommandsThatCannotExecuteSimultaniously
        {
            get { return null; }
        }

        private bool IsCommandDisbaledOnSameThread
        {
            get
            {
                try
                {
                    IList<Type> typesToCheck = this.CommandsThatCannotExecuteSimultaniously;
                    // A command counts as disabled only when it lists conflicting types, the
                    // command already bound to this thread is not one of those types, and a
                    // command of a listed type is running. The check is skipped when the command
                    // running on this thread is itself of a conflicting type.
                    return typesToCheck != null 
                        && (CommandManager.ThreadCommand == null || typesToCheck.IndexOf(CommandManager.ThreadCommand.GetType()) == -1)
                        && CommandManager.IsCommandOfTypeRunning(typesToCheck);                        
                }
                catch (Exception ex)
                {
                    Log.DebugWrite("Error in IsCommandDisabledOnSameThread", new object[] { ex, GetType(), CommandsThatCannotExecuteSimultaniously.Count});
                    // If the check throws, the command is treated as disabled rather than allowed
                    // to run.
                    return true;
                }

            }
        }

        #endregion

        /// <summary>
        /// Associates the running command to the thread '<see cref="Thread.CurrentThread"/>'.
        /// <para>
        ///     Following this call, all the commands which cannot execute on the same thread will not be able to run.
        /// </para>
        /// </summary>
        public void AssociateCommandToThread()
        {
            this.AssociateCommandToThread(Thread.CurrentThread);
        }

        public void AssociateCommandToThread(Thread threadToBeAssociated)
        {
            CommandManager.SetCommandThread(this, threadToBeAssociated);
        }

        private void OnMessageArrived(object sender, CommandMessageEventArgs e)
        {
            if (e.Command == this)
                OnMessageArrived(e.Message);
        }

        protected virtual void OnMessageArrived(CommandMessage msg) { }

        public virtual bool Execute()
        {
            // Blocks the calling thread and polls every 50 ms until no conflicting command is
            // running. There is no timeout, so the wait lasts as long as the conflict does.
            while (IsCommandDisbaledOnSameThread) { Thread.Sleep(50);}

            // Subscribes before the command is engaged, so messages sent to it while it runs reach
            // OnMessageArrived.
            CommandManager.CommandMessageArrived += OnMessageArrived;

            if (!Enabled)
            {
                StringBuilder msg = new StringBuilder();
                msg.AppendLine(Strings._22);
                msg.AppendLine(string.Format(Strings._12, this.ToString()));

                // Errors while formatting the parameters are swallowed, so the
                // InvalidOperationException below is always thrown, even if its message is
                // incomplete.
                try
                {
                    if (Parameters.Count > 0)
                    {
                        msg.Append(Strings._13);
                        foreach (object param in Parameters)
                        {
                            if (param != null)
                            {
                                IEnumerable paramIEnum = param as IEnumerable;
                                // Strings are IEnumerable of char, so they are excluded here and
                                // printed whole rather than listed character by character.
                                if (!(param is string) && paramIEnum != null)
                                {
                                    msg.Append(Strings._16);
                                    foreach (object subPram in paramIEnum)
                                    {
                                        msg.Append(Strings._17 + (subPram != null ? subPram.ToString() : null) + Strings._15);
                                    }
                                    msg.Append(Strings._18);
                                }
                                else
                                {
                                    msg.Append(Strings._19 + param.ToString() + Strings._15);
                                }
                            }
                        }
                    }
                }
                catch 
                { 
                }

                CommandManager.CommandMessageArrived -= OnMessageArrived;
                throw new InvalidOperationException(msg.ToString());
            }

            // Only a root command resets the progress indicator to 0. Child commands report into
            // their parent's indicator.
            if (Parent == null)
                UpdateProgressStatusIndicator(0, string.Empty);

            try
            {
                CommandManager.AddRunningCommand(this);
                AssociateCommandToThread(Thread.CurrentThread);

                IsRunning = true;
                _succeeded = ConcreteExecute();
            }
            catch (Exception ex)
            {
                Exception = ex;
                _succeeded = false;
            }
            finally
            {
                IsRunning = false;
                Finished = true;
                if (!_succeeded)
                {
                    _succeeded = false;
                }

                // Cleanup and completion notices are skipped for thread aborts, access violations
                // and SEH exceptions. A ThreadAbortException is raised again when the catch block
                // ends, so the abort still propagates.
                if (!(Exception is ThreadAbortException) && !(Exception is AccessViolationException) &&
                    !(Exception is System.Runtime.InteropServices.SEHException))
                {
                    // Cleanup:
                    CommandManager.CommandMessageArrived -= OnMessageArrived;
                    DetachSubIndicator();
                    
                    // The final progress value is written only by a root command that owns an
                    // indicator.
                    if (RequiresProgressStatusIndicator && Parent == null)
                    {
                        UpdateProgressStatusIndicator(1, (_succeeded ? Strings._23 : Strings._24));
                    }

                    CommandManager.CommandEnded(this);

                    // Handlers run on the thread that executed the command. For ExecuteAsync this
                    // is a thread-pool thread, so UI handlers must marshal back to the UI thread
                    // themselves.
                    if (_executed != null)
                        _executed(this, new CommandExecutedEventArgs(this, _succeeded));
                }
            }

            return _succeeded;
        }

        protected virtual void UpdateProgressStatusIndicator(float valueToUpdate, string successMessage)
        {
        }

        protected virtual void DetachSubIndicator()
        {
        }

        public Exception Exception
        {
            get { return _exception; }
            protected set { _exception = value; }
        }

        public Command Parent
        {
            get { return this._parentCommand; }
            set { this._parentCommand = value; }
        }

        protected void ExecuteAsyncCallback(object state)
        {
            this.Execute();
        }

        public bool IsRunning { get; private set; }

        public void ExecuteAsync()
        {
            // ExecuteAsync throws unless a subclass overrides CanExecuteAsync to return true.
            if(!CanExecuteAsync)
                throw new InvalidOperationException();
            // Async is set before the work is queued, so it is already true when Execute runs on
            // the pool thread.
            this.Async = true;
            ThreadPool.QueueUserWorkItem(ExecuteAsyncCallback);
        }

        public event EventHandler<CommandExecutedEventArgs> Executed
        {
            add
            {
                // Lock-free add: if another thread changes the handler between the read and the
                // exchange, CompareExchange returns the newer value and the loop combines against
                // it again.
                EventHandler<CommandExecutedEventArgs> previous;
                EventHandler<CommandExecutedEventArgs> current = _executed;
                do
                {
                    previous = current;
                    EventHandler<CommandExecutedEventArgs> newValue = (EventHandler<CommandExecutedEventArgs>)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref _executed, newValue, previous);
                } while (previous != current);
            }
            remove
            {
                // Same retry loop as add, so concurrent removals never overwrite each other.
                EventHandler<CommandExecutedEventArgs> previous;
                EventHandler<CommandExecutedEventArgs> current = _executed;
                do
                {
                    previous = current;
                    EventHandler<CommandExecutedEventArgs> newValue = (EventHandler<CommandExecutedEventArgs>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref _executed, newValue, previous);
                } while (previous != current);
            }
        }

        public virtual bool CanExecuteAsync
        {
            get { return false; }
        }

        public bool Succeeded
        {
            get
            {
                // Reading the result before the command has finished throws rather than returning
                // a default.
                if(!Finished)
                    throw new InvalidOperationException();
                return _succeeded;
            }
        }

        public bool Finished
        {
            get { return _finished; }
            private set { _finished = value; }
        }

        /// <summary>
        /// Marks a command that never completed as finished and failed, and logs it. It does
        /// nothing if the command has already finished.
        /// </summary>
        internal void setToNotFinished()
        {
            if(!Finished)
            {
                Finished = true;
                _succeeded = false;
                Log.WriteLine(LogLevel.Low, this, Strings._20, GetType().Namespace, GetType().Name);
            }
        }

        /// <summary>
        /// Returns a progress status indicatior to manually update the status
        /// </summary>
        public virtual IProgressStatusIndicator GetProgressStatusIndicator()
        {
            throw new Exception(Strings._10);
        }

        /// <summary>
        /// Used if one of the commands as a sub IProgressStatusIndicator (Nested or parallel commands).
        /// </summary>
        public virtual IProgressStatusIndicator CurrentSubIndicator
        {
            get { throw new Exception(Strings._10); }
        }

        /// <summary>
        /// Used for logging, error messages and in order to remotely execute commands on another process.
        /// Each parameter used when executing the command has to be Serializable too.
        /// </summary>
        public virtual ArrayList Parameters
        {
            // A new empty list is returned on each call. Subclasses return their own values, and
            // they must be serializable.
            get { return new ArrayList(0); }
        }

        public bool Async { get; private set; }

        public virtual string ExitMessage
        {
            get { return this._exitMessage; }
        }

        public virtual bool IsRetryCommand { get; set; }

        /// <summary>
        /// Shallow copy: Parent, Async and subclass fields are shared with the original. The run
        /// state, result and Executed subscribers are reset, so the clone can run again as a fresh
        /// command.
        /// </summary>
        public object Clone()
        {
            Command clone = (Command)MemberwiseClone();
            clone.IsRunning = false;
            clone.Finished = false;
            clone._succeeded = false;
            clone.Exception = null;
            clone._exitMessage = null;
            clone._executed = null;
            return clone;
        }

        /// <summary>
        /// Get a value indicating whether this command always require to receive a progress status indicator
        /// supplier, even if its parent command already has one (overrides the parent command).
        /// </summary>
        public virtual bool RequiresProgressStatusIndicator
        {
            get { return false; }
        }
    }

    public abstract class CommandWithProgressStatusIndicator : Command
    {
        #region Protected Members

        protected IProgressStatusIndicator _progressStatusIndicator;

        #endregion

        #region Constructor/s

        protected CommandWithProgressStatusIndicator()
        {
            // Each instance owns its own indicator. Callers only get a read-only view of it
            // through GetProgressStatusIndicator.
            _progressStatusIndicator = new ProgressStatusIndicator();
        }

        #endregion

        #region Public Properties


        public override bool RequiresProgressStatusIndicator
        {
            get { return true; }
        }

        #endregion

        protected override void UpdateProgressStatusIndicator(float valueToUpdate, string successMessage)
        {
            this._progressStatusIndicator.Update(valueToUpdate, successMessage);
        }

        /// <summary>
        /// Detach the sub indicator from being ticked in this Command
        /// </summary>
        protected override void DetachSubIndicator()
        {
            if (this._progressStatusIndicator.SubIndicator != null)
                this._progressStatusIndicator.DetachSubIndicator();
        }

        /// <summary>
        /// The sub indicator of this command (returns <code>this</code> if no sub indicator exists)
        /// </summary>
        public override IProgressStatusIndicator CurrentSubIndicator
        {
            // Falls back to this command's own indicator when no sub indicator is attached.
            get { return (this._progressStatusIndicator.SubIndicator != null) ? this._progressStatusIndicator.SubIndicator : this._progressStatusIndicator; }
        }

        /// <summary>
        /// Returns a progress status indicatior to manually update the status
        /// </summary>
        public override IProgressStatusIndicator GetProgressStatusIndicator()
        {
            return ProgressStatusIndicator.ReadOnly(this._progressStatusIndicator);
        }
    }

    /// <summary>
    /// Base class for events specific to Commands
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        public readonly Command Command;

        public CommandEventArgs(Command command)
        {
            this.Command = command;
        }
    }

    /// <summary>
    /// Provides information about a Command's execution
    /// </summary>
    [Serializable]
    public class CommandExecutedEventArgs : CommandEventArgs
    {
        public readonly bool Succeeded;

        public CommandExecutedEventArgs(Command command, bool succeeded)
            : base(command)
        {
            this.Succeeded = succeeded;
        }
    }

    /// <summary>
    /// Provides information about a Command's that failed on execution
    /// </summary>
    [Serializable]
    public class CommandFailedEventArgs : CommandEventArgs
    {
        public readonly Exception Exception;

        public CommandFailedEventArgs(Command command, Exception exception)
            : base(command)
        {
            this.Exception = exception;
        }
    }

    /// <summary>
    /// Represents a list of commands in which each command may appear only once.
    /// </summary>
    public class CommandCollection : List<Command>
    {
        /// <summary>
        /// Mirrors the list contents for constant-time Contains lookups. Every method that adds or
        /// removes items keeps the mirror and the list in step.
        /// </summary>
        private readonly Dictionary<Command, bool> _commands = new Dictionary<Command, bool>();

        public CommandCollection()
        { }

        public CommandCollection(Command command)
        {
            this.Add(command);
        }

        /// <summary>
        /// The source is copied first, so it is enumerated only once, even if it is a lazy
        /// sequence.
        /// </summary>
        public CommandCollection(IEnumerable<Command> commands)
        {
            // Extract a copy of the commands as a list before adding them
            List<Command> commandsList = new List<Command>(commands);
            foreach (Command command in commandsList)
            {
                this.Add(command);
            }
        }

        /// <summary>
        /// Adds a command to the end of the collection.
        /// </summary>
        /// <param name="command">
        /// The command to be added to the end of the collection.
        /// </param>
        public new void Add(Command command)
        {
            // Throws ArgumentException if the command is already in the collection, which keeps
            // each command unique.
            if (this.Contains(command))
                throw new ArgumentException(Strings._26, Strings._25);

            this._commands[command] = true;
            base.Add(command);
        }

        /// <summary>
        /// Adds the commands of the specified collection to the end of the collection.
        /// </summary>
        /// <param name="commands">
        /// The commands that should be added to the end of the collection.
        ///  </param>
        /// <exception cref="System.ArgumentException">
        /// One of the commands is already in the collection.
        /// </exception>
        public new void AddRange(ICollection<Command> commands)
        {
            // Every item is checked before anything is added, so a duplicate already in the
            // collection leaves the collection unchanged.
            foreach (Command command in commands)
            {                
                if (this.Contains(command)) throw new ArgumentException(Strings._25);
            }

            foreach (var command in commands)
            {
                _commands[command] = true;
            }
            base.AddRange(commands);
        }

        public new void Remove(Command command)
        {
            _commands.Remove(command);
            base.Remove(command);
        }
        
        public new void Insert(int index, Command command)
        {
            if (this.Contains(command))
                throw new ArgumentException(Strings._26, Strings._25);

            _commands[command] = true;
            base.Insert(index, command);
        }

        /// <summary>
        /// Determines whether a command is in the collection.
        /// </summary>
        /// <param name="command">
        /// The command to locate in the collection.
        /// </param>
        /// <returns>
        /// true if the command is found in the collection; otherwise, false.
        /// </returns>
        public bool Contains(Command command)
        {
            return this._commands.ContainsKey(command);
        }

        public new void Clear()
        {
            _commands.Clear();
            base.Clear();
        }

        /// <summary>
        /// Returns this same collection, not a copy.
        /// </summary>
        protected internal virtual List<Command> Commands { get { return this; } }
    }

    public class CommandInstance
    {
        #region Private Members

        private object[] _ctorArgs;
        private Type _commandType;

        #endregion

        #region Constructor/s

        public CommandInstance(Type commandType, params object[] ctorArgs)
        {
            if (commandType == null) throw new ArgumentNullException("commandType");

            CommandType = commandType;
            // An empty or null argument array is stored as null, so GetCommand uses the
            // parameterless constructor.
            if (ctorArgs != null && ctorArgs.Length != 0)
                CtorArgs = ctorArgs;
        }

        #endregion

        #region Public Properties

        public object[] CtorArgs
        {
            get { return this._ctorArgs; }
            private set { this._ctorArgs = value; }
        }

        public Type CommandType
        {
            get { return this._commandType; }
            private set { this._commandType = value; }
        }

        public Command GetCommand()
        {
            // Creates a new instance on each call. CreateInstance throws MissingMethodException if
            // no constructor of CommandType matches CtorArgs.
            return (Command)Activator.CreateInstance(this.CommandType, this.CtorArgs);
        }

        #endregion
    }
}
