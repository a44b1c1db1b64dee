// Stand-in for the TaskScheduler package (Microsoft.Win32.TaskScheduler), the managed wrapper of the Windows
// Task Scheduler, which is not on this machine. Only the members the Deployer's schedule form (059) calls.
// A registered task (its name, description, user, start times, programs and arguments) is kept as one XML
// file <name>.xml in the folder TaskService.TasksFolder (<common application data>/TaskScheduler), read back
// by GetTask and removed by DeleteTask. Nothing runs a task at its time: a user runs its command line.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation { CreateOrUpdate }

    public enum TaskLogonType { InteractiveToken }

    public enum TaskRunLevel { LUA, Highest }

    public enum TaskTriggerType { Time }

    public sealed class TaskService : IDisposable
    {
        /// <summary>The folder the tasks are kept in, one file a task.</summary>
        internal static readonly string TasksFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TaskScheduler");

        public TaskFolder RootFolder { get { return new TaskFolder(); } }

        public string UserName { get { return Environment.UserName; } }

        public TaskDefinition NewTask() { return new TaskDefinition(); }

        /// <summary>The task registered under this name, or null.</summary>
        public Task GetTask(string taskPath)
        {
            string file = TaskFolder.FileOf(taskPath);
            return File.Exists(file) ? new Task(taskPath, TaskDefinition.Read(XDocument.Load(file).Root)) : null;
        }

        public void Dispose() { }
    }

    public class TaskFolder
    {
        internal static string FileOf(string name) { return Path.Combine(TaskService.TasksFolder, name.TrimStart('\\') + ".xml"); }

        /// <summary>Keeps the definition under the name (replacing one kept before) and gives the task back.</summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId, string password, TaskLogonType logonType, string sddl)
        {
            Directory.CreateDirectory(TaskService.TasksFolder);
            definition.Principal.UserId = userId;
            definition.Principal.LogonType = logonType;
            new XDocument(definition.Write(path)).Save(FileOf(path));
            return new Task(path, definition);
        }

        public void DeleteTask(string name) { File.Delete(FileOf(name)); }
    }

    public class Task
    {
        internal Task(string name, TaskDefinition definition) { Name = name; Definition = definition; }

        internal string Name { get; }

        public TaskDefinition Definition { get; }
    }

    public class TaskDefinition
    {
        public TaskPrincipal Principal { get; } = new TaskPrincipal();

        public TaskRegistrationInfo RegistrationInfo { get; } = new TaskRegistrationInfo();

        public TriggerCollection Triggers { get; } = new TriggerCollection();

        public ActionCollection Actions { get; } = new ActionCollection();

        private const string Time = "yyyy-MM-ddTHH:mm:ss";

        internal XElement Write(string name)
        {
            return new XElement("Task", new XAttribute("Name", name),
                new XElement("Description", RegistrationInfo.Description),
                new XElement("User", new XAttribute("LogonType", Principal.LogonType), new XAttribute("RunLevel", Principal.RunLevel), Principal.UserId),
                Triggers.Select(t => new XElement("Trigger", new XAttribute("Type", t.TriggerType), t.StartBoundary.ToString(Time, CultureInfo.InvariantCulture))),
                Actions.OfType<ExecAction>().Select(a => new XElement("Exec", new XElement("Program", a.Path), new XElement("Arguments", a.Arguments), new XElement("WorkingDirectory", a.WorkingDirectory))));
        }

        internal static TaskDefinition Read(XElement task)
        {
            var definition = new TaskDefinition();
            definition.RegistrationInfo.Description = (string)task.Element("Description");
            XElement user = task.Element("User");
            definition.Principal.UserId = (string)user;
            definition.Principal.LogonType = (TaskLogonType)Enum.Parse(typeof(TaskLogonType), (string)user.Attribute("LogonType"));
            definition.Principal.RunLevel = (TaskRunLevel)Enum.Parse(typeof(TaskRunLevel), (string)user.Attribute("RunLevel"));
            foreach (XElement trigger in task.Elements("Trigger"))
            {
                Trigger t = Trigger.CreateTrigger((TaskTriggerType)Enum.Parse(typeof(TaskTriggerType), (string)trigger.Attribute("Type")));
                t.StartBoundary = DateTime.ParseExact(trigger.Value, Time, CultureInfo.InvariantCulture);
                definition.Triggers.Add(t);
            }
            foreach (XElement exec in task.Elements("Exec"))
                definition.Actions.Add(new ExecAction((string)exec.Element("Program"), (string)exec.Element("Arguments"), (string)exec.Element("WorkingDirectory")));
            return definition;
        }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }

        internal string UserId { get; set; }

        internal TaskLogonType LogonType { get; set; }
    }

    public class TaskRegistrationInfo
    {
        public string Description { get; set; }
    }

    public class Trigger
    {
        private Trigger(TaskTriggerType type) { TriggerType = type; }

        public static Trigger CreateTrigger(TaskTriggerType triggerType) { return new Trigger(triggerType); }

        internal TaskTriggerType TriggerType { get; }

        public DateTime StartBoundary { get; set; }
    }

    public class TriggerCollection : Collection<Trigger> { }

    public abstract class Action { }

    /// <summary>Runs a program with arguments.</summary>
    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }

        public string Arguments { get; set; }

        internal string WorkingDirectory { get; set; }
    }

    public class ActionCollection : Collection<Action> { }
}
