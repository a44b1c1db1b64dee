/*
 * Starts the deployer desktop program. It checks the installed frameworks, sets up the log and the
 * dependency container, and reads the command-line switches. It then either commits a project with
 * no window or with a small progress window, or opens the main window inside a logging application
 * context. Main runs everything in a fixed order: TLS settings, framework checks, log start,
 * RegisterTypes, argument parsing into local flags and static Options, prerequisite checks, string
 * resources and global exception handlers, and finally the chosen run mode. The static fields keep
 * the progress presenter and the main form, so that SendNotification and the exception handlers
 * can consult them once they exist.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Unity.Lifetime;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.Contracts;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.IoC;
using Talnelio.Common.MessageBoxes;
using Talnelio.Common.Security.EntityMappings;
using Talnelio.Common.Security.GroupMappings;
using Talnelio.Common.Sys;
using Talnelio.Common.Windows;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Interfaces;
using Talnelio.DE2.Common;
using Talnelio.DE2.Forms;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.MiniDeployer;
using Talnelio.DE2.Models;
using Talnelio.DE2.Main;
using Talnelio.DE2.SPS2003;
using Container = Talnelio.Common.IoC.Container;
using Application = System.Windows.Forms.Application;
using EntityMappings = Talnelio.Common.Security.EntityMappings;
using GroupMappings = Talnelio.Common.Security.GroupMappings;
using MessageBoxManager = Talnelio.DE2.MessageBoxes.MessageBoxManager;

namespace Talnelio.DE2
{
    /// <summary>
    /// The Application is the master controller.  Every element 
    /// of DE2 relies on the Application to handle what 
    /// happens next.
    /// </summary>
    public class TzDE2App
    {
        /// <summary>
        /// Set only on the /minigui path. SendNotification reads its Cancelled flag to choose the
        /// cancelled wording, and the field stays null in every other mode.
        /// </summary>
        private static MiniDeployerPresenter miniDeployer;
        /// <summary>
        /// Null until Main builds the main window. While it is null, both exception handlers fall
        /// back to a standalone modal dialog instead of the form's own error display.
        /// </summary>
        private static MainForm _mainForm;
        /// <summary>
        /// Turned on by the /debug switch during argument parsing. Debug messages issued before
        /// that point are dropped silently.
        /// </summary>
        private static bool _debug;

        /// <summary>
        /// Shows a message box only in debug mode. If the format string and the arguments do not
        /// match, string.Format throws and the raw format text is shown instead, so a debug message
        /// can never stop startup.
        /// </summary>
        private static void DebugMessage(string format, params object[] args)
        {
            if (!_debug)
                return;

            // This is the fallback text when formatting fails, for example a message that holds a
            // single literal brace and no arguments.
            string msg = format;
            try
            {
                msg = string.Format(format, args);
            }
            catch
            {
            }
            MessageBox.Show((IWin32Window)null, msg, Branding.ProductName + " DEBUG");
        }

        /// <summary>
        /// The main entry point for the Deployer.
        /// Checks the environment and initializes the log, then handles
        /// debug and command line stuff.
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        private static void Main(string[] args)
        {
            // Avoids the error: Could not create SSL/TLS secure channel
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls | SecurityProtocolType.Ssl3;
            // Adds a validation callback that accepts a server certificate only when the platform
            // reports no policy errors. A name mismatch or an untrusted chain therefore fails the
            // connection.
            ServicePointManager.ServerCertificateValidationCallback += (sender2, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // The context is created only after the log and the container are ready. It is what
            // Application.Run drives for the main window session.
            LogApplicationContext logContext;
            try
            {
                // Each failed check overwrites the message. When several frameworks are missing,
                // only the last failing one in the order 2.0, 3.0, 4.0 is reported.
                string errMsg = string.Empty;
                if (!EnvironmentUtils.DotNet2Installed()) errMsg = "Microsoft .NET framework 2.0 was not found.\nPlease install .NET framework 2.0 before running " + Branding.ProductName;
                if (!EnvironmentUtils.DotNet3Installed()) errMsg = "Microsoft .NET framework 3.0 was not found.\nPlease install .NET framework 3.0 before running " + Branding.ProductName;
                if (!EnvironmentUtils.DotNet4Installed())
                {
                    errMsg = "Microsoft .NET framework 4.0 was not found.\nPlease install .NET framework 4.0 before running " + Branding.ProductName;
                }
                // An empty message means all three checks passed. Otherwise the program stops
                // before the log exists, so the error goes to a plain message box.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    MessageBox.Show((IWin32Window)null, "Cannot run " + Branding.ProductName + ":\r\n" + errMsg, Branding.FullProductName + " - ERROR");
                    return;
                }

                //initialize log and status
                Log.InitializeLog((string)null);
            }
            catch (Exception ex)
            {
                // The full exception text is shown because the log that would normally record it
                // failed to start.
                MessageBox.Show((IWin32Window)null, "Failed to initialize log:\r\n" + ex + "\r\nCannot run " + Branding.ProductName, Branding.FullProductName + " - ERROR");
                return;
            }

            // This must run before anything is resolved from the container, for example the
            // execution report used by the commit with no window.
            RegisterTypes();

            // _mainForm is still null here, so the context starts without a form. The form is
            // handed over later through logContext.MainForm once it has been built.
            logContext = new LogApplicationContext(new ApplicationContext(_mainForm));

            // The mail settings read from the switches are collected in these locals. The
            // destination web application name is never assigned here and reaches MainForm as an
            // empty string.
            var sSharepointServerName = string.Empty;
            var sDestinationWebAppName = string.Empty;
            var sDestDb = string.Empty;
            var sSMTPServer = string.Empty;
            var sFrom = string.Empty;
            var sTo = string.Empty;
            var sSMTPPort = string.Empty;
            var sSMTPUsername = string.Empty;
            var sSMTPPassword = string.Empty;

            // These are declared outside the try block because the delta finish notification,
            // which runs after the message loop returns, needs isDelta and existingProject.
            bool isDelta = false;
            bool isAutomigration = false;
            string existingProject = null;
            var ecmType = String.Empty;

            // The theme scope covers the splash, the main window's message loop and the final
            // notification. It is disposed when Main leaves this block.
            using (new EnableXpTheme(true))
            {
                // Declared outside the try so the splash can still be disposed if an exception
                // interrupts startup after it was shown.
                SplashForm frmSplashScreen = null;
                try
                {
                    // This repeats the 3.0 check, but reports through the message box manager
                    // using the NoDotNet3 entry.
                    if (!EnvironmentUtils.DotNet3Installed())
                    {
                        MessageBoxManager.Instance.Show((IWin32Window)null, "NoDotNet3", new object[0]);
                        return;
                    }

                    DebugMessage("Checking command line arguments");
                    bool isSchedule = false;
                    bool doCommit = false;
                    bool nogui = false;
                    bool minigui = false;
                    bool filePathPassed = false;
                    bool projectFileSupplied = false;

                    if (args != null)
                    {
                        // Password positions are found before lowercasing, by a substring match
                        // anywhere in an argument, so the value keeps its original case. When both
                        // switch forms are present, the encrypted one wins because it is assigned
                        // second.
                        var passwordParamIndex = Array.FindIndex(args, t => t.IndexOf("/smtppassword", StringComparison.InvariantCultureIgnoreCase) != -1);
                        var encryptPasswordParamIndex = Array.FindIndex(args, t => t.IndexOf("/smtpencryptedpassword", StringComparison.InvariantCultureIgnoreCase) != -1);

                        if (passwordParamIndex != -1)
                        {
                            // The value is the argument that follows the switch; for example,
                            // "/smtppassword X" yields X.
                            sSMTPPassword = args[passwordParamIndex + 1];
                        }

                        if (encryptPasswordParamIndex != -1)
                        {
                            sSMTPPassword = args[encryptPasswordParamIndex + 1];
                        }

                        // The copy keeps the original case of paths and mail values. The loop
                        // below lowercases and trims args in place so that switch matching ignores
                        // case; for example, "/NoGUI " becomes "/nogui".
                        var givenArgs = (string[])args.Clone();
                        for (int i = 0; i < args.Length; i++)
                            if (args[i] != null)
                                args[i] = args[i].ToLower().Trim();
                        // Debug is checked after lowercasing, so /DEBUG also enables it.
                        if (Array.IndexOf(args, "/debug") != -1)
                            _debug = true;

                        // Any of the six help forms shows the usage text and exits before anything
                        // else starts.
                        if (Array.IndexOf(args, "/help") != -1 || Array.IndexOf(args, "/h") != -1 || (Array.IndexOf(args, "/?") != -1 || Array.IndexOf(args, "-help") != -1) || (Array.IndexOf(args, "-h") != -1 || Array.IndexOf(args, "-?") != -1))
                        {
                            ShowUsage("");
                            return;
                        }

                        // Outside automigration the project file must exist on disk. The first
                        // existing .tde argument, compared without case, is taken.
                        existingProject = GetProjectFileName(givenArgs, false);

                        // Switches that take a value move index past that value, so it is not
                        // treated as an unknown argument. Values are read from givenArgs to keep
                        // their case.
                        for (int index = 0; index < args.Length; ++index)
                        {
                            switch (args[index])
                            {
                                case "/newproject":
                                case "/openproject":
                                    filePathPassed = true;
                                    break;
                                case "/commit":
                                    doCommit = true;
                                    break;
                                case "/nogui":
                                    nogui = true;
                                    break;
                                case "/minigui":
                                    minigui = true;
                                    break;
                                case "/schedule":
                                    isSchedule = true;
                                    break;
                                case "/delta":
                                    isDelta = true;
                                    break;
                                case "/automigration":
                                    isAutomigration = true;
                                    break;
                                // The bounds check means a trailing /smtp with no value is
                                // accepted and leaves the server empty.
                                case "/smtp":
                                    if (index + 1 < args.Length) sSMTPServer = givenArgs[++index];
                                    break;
                                case "/from":
                                    if (index + 1 < args.Length) sFrom = givenArgs[++index];
                                    break;
                                case "/to":
                                    if (index + 1 < args.Length) sTo = givenArgs[++index];
                                    break;
                                case "/port":
                                    if (index + 1 < args.Length) sSMTPPort = givenArgs[++index];
                                    break;
                                case "/smtpusername":
                                    if (index + 1 < args.Length) sSMTPUsername = givenArgs[++index];
                                    break;
                                // Password values were captured before lowercasing, so here the
                                // value is only skipped.
                                case "/smtppassword":
                                case "/smtpcleartextpassword":
                                case "/smtpencryptedpassword":
                                    if (index + 1 < args.Length) ++index;
                                    break;
                                // Listed so that it does not fall into the unknown-argument
                                // branch. It sets nothing in this method.
                                case "/ssl":
                                    break;
                                // Any other argument must be a project file or an XML
                                // specification. A .tde path counts as the project the first time
                                // it is seen, and a second one stops with a usage message. A word
                                // such as /foo, or a missing .tde path outside automigration, is
                                // neither a project nor .xml, so it shows bare usage and exits.
                                default:
                                    if (args[index].EndsWith(".tde") && !string.IsNullOrEmpty(GetProjectFileName(givenArgs, isAutomigration)))
                                    {
                                        if (!projectFileSupplied)
                                        {
                                            projectFileSupplied = true;
                                            break;
                                        }
                                        ShowUsage("Two project files have been supplied.");
                                        return;
                                    }
                                    if (!args[index].EndsWith(".xml"))
                                    {
                                        ShowUsage(string.Empty);
                                        return;
                                    }
                                    break;
                            }
                        }
                        if (doCommit & nogui & minigui)
                        {
                            ShowUsage("Please supply only one [/nogui|/minigui] command.");
                            return;
                        }
                        // The first existing .xml argument is recorded as the specification only
                        // for scheduled delta runs. Every other run sets it to empty.
                        if (isDelta && isSchedule)
                        {
                            Options.SpecificationFilePathForDeltaSchedule = GetSpecificationFileName(givenArgs);
                        }
                        else
                        {
                            Options.SpecificationFilePathForDeltaSchedule = String.Empty;
                        }

                        // Automigration accepts a .tde path that is not on disk yet. That path is
                        // later passed to CreateAutoNewProjectCommand together with the ECM type
                        // read from the plan.
                        if (isAutomigration)
                        {
                            if (string.IsNullOrEmpty(existingProject))
                                existingProject = GetProjectFileName(givenArgs, true);

                            Options.MigrationPlanFile = GetSpecificationFileName(givenArgs);
                            // The ECM type comes from the first MigrationPlan/Sources/Source/ECM
                            // element. If that node is absent, SelectSingleNode returns null and
                            // reading InnerText throws, which the outer catch logs and reports.
                            if (File.Exists(Options.MigrationPlanFile))
                            {
                                var mpXmlDoc = new XmlDocument();
                                mpXmlDoc.Load(Options.MigrationPlanFile);
                                ecmType = mpXmlDoc.SelectSingleNode("MigrationPlan/Sources/Source/ECM").InnerText;
                            }
                        }
                        else
                        {
                            Options.MigrationPlanFile = String.Empty;
                        }
                    }
                    // The logging level is refreshed after the Options values above are set and
                    // before the first status lines are written.
                    Options.RefreshLoggingLevel();
                    if (isSchedule)
                    {
                        Log.WriteLine(LogLevel.Status, typeof(TzDE2App).Name, "Instance started from Task Scheduler");
                    }

                    DebugMessage("Checking prerequisites");
                    Log.WriteLine(LogLevel.Status, typeof(TzDE2App).Name, "Checking prerequisites");
                    // A null result means every prerequisite is present. Any text lists what is
                    // missing, one item per line.
                    string preReqMsg = GetPreRequisitesNotMet();
                    if (preReqMsg != null)
                    {
                        Log.WriteLine(LogLevel.Error, typeof(TzDE2App).Name, "Prerequisites not met: " + preReqMsg);
                        MessageBoxManager.Instance.Show((IWin32Window)null, "PrerequisitesNotMet", new object[1]
            {
              preReqMsg
            });
                        return;
                    }

                    DebugMessage("Initializing strings");
                    Log.WriteLine(LogLevel.Status, typeof(TzDE2App).Name, "Initializing strings");
                    StringResource.Initialize();
                    // ThreadException covers exceptions raised in the UI message loop, and
                    // UnhandledException covers those from other threads. Both are attached only
                    // after the prerequisite check, so earlier failures reach the catch blocks in
                    // Main.
                    Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnAppDomainException);
                    // The project is created only when both the plan's ECM type and a project path
                    // were found.
                    if (isAutomigration && !string.IsNullOrEmpty(ecmType) && !string.IsNullOrEmpty(existingProject))
                    {
                        new CreateAutoNewProjectCommand(existingProject, ecmType).Execute();
                    }
                    // Both window-less modes return early and never show the splash or the main
                    // window. A /commit without /nogui or /minigui falls through to the main
                    // window, which receives doCommit.
                    if (doCommit)
                    {
                        if (Options.OptionSendScheduleCommitStartedEmailNotification)
                        {
                            SendNotification(existingProject, true);
                        }
                        if (minigui)
                        {
                            // This blocks until the progress window finishes. The finish email
                            // then reflects whether the run was cancelled, through
                            // miniDeployer.Cancelled.
                            RunDeployerCommitWithMiniGUI(existingProject, logContext);
                            if (Options.OptionSendScheduleCommitFinishedEmailNotification)
                            {
                                SendNotification(existingProject);
                            }
                            return;
                        }
                        else if (nogui)
                        {
                            // This path never reaches Application.Run, so the log context is
                            // disposed here. On the /minigui path the helper disposes it instead.
                            RunDeployerCommitWithoutGUI(existingProject);
                            if (Options.OptionSendScheduleCommitFinishedEmailNotification)
                            {
                                SendNotification(existingProject);
                            }
                            logContext.Dispose();
                            return;
                        }
                    }

                    DebugMessage("Loading splash form");
                    // The splash stays up for about 1.5 seconds in total (200 ms plus 1300 ms)
                    // before the duplicate key check and the form construction continue.
                    frmSplashScreen = new SplashForm();
                    frmSplashScreen.Show();
                    Thread.Sleep(200);
                    Thread.Sleep(1300);
                    AppSetting.CheckForDuplicateAppKey();
                    // With a project path, the delta and automigration flags go to the form.
                    // Otherwise both are passed as false.
                    if (existingProject != null)
                    {
                        Log.WriteLine(LogLevel.Status, typeof(TzDE2App).Name, "Starting MainForm with file: " + existingProject);
                        if (isDelta || isAutomigration)
                        {
                            // isDelta is passed as true here, so the start email uses the delta
                            // wording for both delta and automigration runs.
                            if (Options.OptionSendScheduleCommitStartedEmailNotification)
                            {
                                SendNotification(existingProject, true, true);
                            }
                            _mainForm = new MainForm(existingProject, doCommit, isDelta, isAutomigration);
                        }
                        else
                        {
                            _mainForm = new MainForm(existingProject, doCommit, false, false);
                        }
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Status, typeof(TzDE2App).Name, "Starting MainForm");
                        // filePathPassed is set by /newproject or /openproject. The form receives
                        // that flag and the destination web application name.
                        if (filePathPassed)
                        {
                            _mainForm = new MainForm(filePathPassed, sDestinationWebAppName);
                        }
                        else
                        {
                            _mainForm = new MainForm();
                        }
                    }
                    // Hands the new form to the context that was created before the form existed.
                    logContext.MainForm = _mainForm;
                    // The splash is hidden, disposed and set to null, so the dispose after the
                    // catch is skipped on a normal start.
                    frmSplashScreen.Hide();
                    frmSplashScreen.Dispose();
                    frmSplashScreen = null;
                    bool OptionLrsResolveOpenOfficeDocumentsLinksToOpenInBrowser;
                    // A missing or unparsable setting, such as "yes", leaves the option false.
                    // Only values that bool.TryParse accepts, such as "True" or "false", set it
                    // from the file.
                    if (bool.TryParse(ConfigurationManager.AppSettings["LrsResolveOpenOfficeDocumentsLinksToOpenInBrowser"], out OptionLrsResolveOpenOfficeDocumentsLinksToOpenInBrowser)){
                        Options.OptionLrsResolveOpenOfficeDocumentsToOpenInBrowser = OptionLrsResolveOpenOfficeDocumentsLinksToOpenInBrowser;
                    }
                    else
                    {
                        Options.OptionLrsResolveOpenOfficeDocumentsToOpenInBrowser = false;
                    }
                    // Blocks until the context's message loop ends. Everything after this point
                    // runs once the main window session is over.
                    Application.Run(logContext);
                }
                catch (Exception ex)
                {
                    // Any startup or run failure is logged in full, while the user sees only the
                    // message and a pointer to the log.
                    Log.WriteLine(LogLevel.Error, typeof(TzDE2App).Name, "{0}", ex);
                    MessageBoxManager.Instance.Show((IWin32Window)null, ex.Message + "\r\nSee log for details.\r\n", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                // The splash is non-null here only when an exception struck between showing and
                // hiding it.
                if (frmSplashScreen != null)
                    frmSplashScreen.Dispose();

                // For delta runs the finish email is sent after the message loop returns,
                // including when the loop ended through the catch above.
                if (isDelta)
                {
                    if (Options.OptionSendScheduleCommitFinishedEmailNotification)
                        SendNotification(existingProject, false, true);
                }
            }
        }

        /// <summary>
        /// Loads the shared container from the "unity" configuration section, then adds fixed
        /// registrations and the mapping suggestors chosen in Options. Suggestors are registered
        /// under names, so one interface can carry several implementations. An empty option
        /// registers every suggestor, while a list registers only the names it contains.
        /// </summary>
        private static void RegisterTypes()
        {
            var section = ConfigurationManager.GetSection("unity") as ConfigurationSection;
            var container = Container.Current;
            container.Configure(section);
            container.RegisterInstance<IInvalidCharsMap>(Options.OptionInvalidCharsMapping);
            // ContainerControlledLifetimeManager keeps one shared report instance. The commit with
            // no window resolves it and collects its entries there.
            container.RegisterType<IExecutionReport, ExecutionReport>(new ContainerControlledLifetimeManager());

            // Each option holds names separated by semicolons or commas, for example
            // "ById;ByEmail".
            var entityMappingSuggestors = Options.OptionEntityMappingSuggestors;
            var groupMappingSuggestors = Options.OptionGroupMappingSuggestors;

            if (string.IsNullOrEmpty(entityMappingSuggestors))
            {
                container.RegisterType<IEntityMappingSuggestor, EntityMappings.SuggestorById>("ById", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, EntityMappings.SuggestorByName>("ByName", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, SuggestorByRegEx>("ByRegex", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, SuggestorByMembershipProvider>("ByProvider", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, EntityMappings.SuggestorByDisplayName>("ByDisplayName", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, SuggestorByLoginToDisplay>("ByLoginToDisplay", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, SuggestorByUserName>("ByUserName", new TransientLifetimeManager())
                         .RegisterType<IEntityMappingSuggestor, SuggestorByEmail>("ByEmail", new TransientLifetimeManager());
            }
            else
            {
                // Matching is exact and case-sensitive, and spaces are not trimmed. For example,
                // "ById, ByEmail" registers ById but not " ByEmail". Unknown names are ignored, so
                // a list with none of the known names registers no entity suggestor at all.
                var entityMappingSuggestorsList = entityMappingSuggestors.Split(new[] { ';', ',' });
                if (entityMappingSuggestorsList.Contains("ById"))
                {
                    container.RegisterType<IEntityMappingSuggestor, EntityMappings.SuggestorById>("ById", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByName"))
                {
                    container.RegisterType<IEntityMappingSuggestor, EntityMappings.SuggestorByName>("ByName", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByRegex"))
                {
                    container.RegisterType<IEntityMappingSuggestor, SuggestorByRegEx>("ByRegex", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByProvider"))
                {
                    container.RegisterType<IEntityMappingSuggestor, SuggestorByMembershipProvider>("ByProvider", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByDisplayName"))
                {
                    container.RegisterType<IEntityMappingSuggestor, EntityMappings.SuggestorByDisplayName>("ByDisplayName", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByLoginToDisplay"))
                {
                    container.RegisterType<IEntityMappingSuggestor, SuggestorByLoginToDisplay>("ByLoginToDisplay", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByUserName"))
                {
                    container.RegisterType<IEntityMappingSuggestor, SuggestorByUserName>("ByUserName", new TransientLifetimeManager());
                }

                if (entityMappingSuggestorsList.Contains("ByEmail"))
                {
                    container.RegisterType<IEntityMappingSuggestor, SuggestorByEmail>("ByEmail", new TransientLifetimeManager());
                }
            }

            if (string.IsNullOrEmpty(groupMappingSuggestors))
            {
                container.RegisterType<IGroupMappingSuggestor, GroupMappings.SuggestorById>("ById", new TransientLifetimeManager())
                         .RegisterType<IGroupMappingSuggestor, GroupMappings.SuggestorByName>("ByName", new TransientLifetimeManager())
                         .RegisterType<IGroupMappingSuggestor, GroupMappings.SuggestorByDisplayName>("ByDisplayName", new TransientLifetimeManager())
                         .RegisterType<IGroupMappingSuggestor, SuggestorByeRoomName>("ByeRoomName", new TransientLifetimeManager());
            }
            else
            {
                // The same rules apply as for the entity list. For example, "ByName,ByeRoomName"
                // registers exactly two group suggestors.
                var groupMappingSuggestorsList = groupMappingSuggestors.Split(new[] { ';', ',' });
                if (groupMappingSuggestorsList.Contains("ById"))
                {
                    container.RegisterType<IGroupMappingSuggestor, GroupMappings.SuggestorById>("ById", new TransientLifetimeManager());
                }

                if (groupMappingSuggestorsList.Contains("ByName"))
                {
                    container.RegisterType<IGroupMappingSuggestor, GroupMappings.SuggestorByName>("ByName", new TransientLifetimeManager());
                }

                if (groupMappingSuggestorsList.Contains("ByDisplayName"))
                {
                    container.RegisterType<IGroupMappingSuggestor, GroupMappings.SuggestorByDisplayName>("ByDisplayName", new TransientLifetimeManager());
                }

                if (groupMappingSuggestorsList.Contains("ByeRoomName"))
                {
                    container.RegisterType<IGroupMappingSuggestor, SuggestorByeRoomName>("ByeRoomName", new TransientLifetimeManager());
                }
            }

            // The cookie authenticator is a single shared instance. The other three registrations
            // give a fresh instance on each resolve.
            container.RegisterType<ICookieAuthenticator, SeleniumAuthenticator>(new ContainerControlledLifetimeManager());
            container.RegisterType<IInternalLinkResolver, InternalLinkResolver>(new TransientLifetimeManager());
            container.RegisterType<ISplitForTargetExecutor, SplitForTargetForm>(new TransientLifetimeManager());
            container.RegisterType<IOoKiiMessageBoxManager, OoKiiMessageBoxManager>(new TransientLifetimeManager());
        }

        /// <summary>
        /// Strong and emergency method to show useage if needed.
        /// </summary>
        /// <param name="message"></param>
        private static void ShowUsage(string message)
        {
            // Puts the optional message first, followed by a blank line, then shows the fixed
            // switch reference. Every caller returns right after this call.
            var stringBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(message))
            {
                stringBuilder.AppendLine(message);
                stringBuilder.AppendLine();
            }
            stringBuilder.AppendLine("USAGE: Deployer.exe [/commit <DeployerProjectFile> [/nogui|/minigui] [/SMTP <mail.domain.com>] [/From <yourname@domain.com>] [/To <user@domain.com>][/PORT <SMTP port>] [/SSL] [SMTPUsername <SMTP Username>] [SMTPClearTextPassword <SMTP password>]]");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/commit");
            stringBuilder.AppendLine("          Opens the provided Deployer project file, and immediately");
            stringBuilder.AppendLine("          starts to commit to SharePoint. If a project file is not ");
            stringBuilder.AppendLine("          provided or file is invalid, deployer terminates with the ");
            stringBuilder.AppendLine("          error message. If a project is provided without any command, ");
            stringBuilder.AppendLine("          Deployer opens regularly.");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/nogui");
            stringBuilder.AppendLine("          Used to start commits without opening the Deployer user ");
            stringBuilder.AppendLine("          interface ");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/minigui");
            stringBuilder.AppendLine("          Used to run commits in a mini gui interface. It shows commit ");
            stringBuilder.AppendLine("          progress, elapsed time and estimated remaining time in a ");
            stringBuilder.AppendLine("          portable window. ");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/smtp");
            stringBuilder.AppendLine("          Outgoing mail server.");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/from");
            stringBuilder.AppendLine("          Sender's email address.");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/to");
            stringBuilder.AppendLine("         Recipient's email address. ");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/port");
            stringBuilder.AppendLine("         Port number (Optional if default is not used)");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/ssl");
            stringBuilder.AppendLine("         Secure Socket Layer to establish an encrypted link between");
            stringBuilder.AppendLine("         servers");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/smtpusername");
            stringBuilder.AppendLine("         Username used to authenticate with SMTP Server for authentication");
            stringBuilder.AppendLine("         required servers");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine("/smtppassword");
            stringBuilder.AppendLine("         Password used to authenticate with SMTP Server for authentication");
            stringBuilder.AppendLine("         required servers");
            MessageBoxManager.Instance.Show((IWin32Window)null, stringBuilder.ToString(), Branding.FullProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private static void RunDeployerCommitWithMiniGUI(string filePath, LogApplicationContext logContext)
        {
            // Stored in the static field so that SendNotification can later read whether the user
            // cancelled. The log context is disposed once CommitProject returns.
            miniDeployer = new MiniDeployerPresenter();
            miniDeployer.CommitProject(filePath);
            logContext.Dispose();
        }

        /// <summary>
        /// Returns the first argument with a .tde extension, compared without case, that exists on
        /// disk. With automigration set, the file does not have to exist. The result is null when
        /// no argument qualifies; for example, with "a.xml" and "b.tde" where b.tde exists, it
        /// returns "b.tde".
        /// </summary>
        private static string GetProjectFileName(IEnumerable<string> args, bool automigration = false)
        {
          string name = null;
          foreach (var item in args)
          {
            string extension = Path.GetExtension(item);
            if ((File.Exists(item) || automigration) && string.Compare(extension, ".tde", ignoreCase: true) == 0)
            {
              name = item;
              break;
            }
          }

          return name;
        }

        /// <summary>
        /// Returns the first existing argument with an .xml extension, compared without case, or
        /// null if there is none. Both the delta specification and the migration plan path come
        /// from here.
        /// </summary>
        private static string GetSpecificationFileName(IEnumerable<string> args)
        {
            string name = null;
            foreach (var item in args)
            {
                string extension = Path.GetExtension(item);
                if (File.Exists(item) && string.Compare(extension, ".xml", ignoreCase: true) == 0)
                {
                    name = item;
                    break;
                }
            }

            return name;
        }
        /// <summary>
        /// Commits with no window: it opens and loads the project, picks the target store, and
        /// commits only if the permission check passes. A project without a target store ends
        /// quietly after the pause. Failures are logged and not rethrown, so Main continues to its
        /// finish email.
        /// </summary>
        private static void RunDeployerCommitWithoutGUI(string filePath)
        {
            try
            {
                var status = Container.Current.Resolve<IExecutionReport>();

                var infoProject = OpenExistingProject(filePath, status);
                if (infoProject == null)
                    return;

                // Only the first store whose location is Target is committed.
                var infoStore =
                    infoProject.InfoStores.FirstOrDefault(store => store.Location == InfoStoreLocation.Target);
                if (infoStore != null)
                {
                    var checkPermissionCommand = new CheckPermissionCommand(infoStore);

                    bool hasPermission = checkPermissionCommand.Execute();
                    if (hasPermission)
                        Commit(infoStore, status);
                }
                // Waits two seconds before returning, on every path that gets this far.
                Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, typeof(TzDE2App).Name, "Failed migrating project '{0}' without GUI", filePath, ex);
            }
        }

        /// <summary>
        /// Records the parameters and the start, success or failure steps in the shared execution
        /// report, then returns the loaded project. Any failure is recorded and then rethrown, so
        /// the caller's catch also logs it.
        /// </summary>
        private static InfoProject OpenExistingProject(string filePath, IExecutionReport status)
        {
            // The report write is guarded so that a failure while building or adding the parameter
            // entry does not stop the open.
            try
            {
                var parameters = "Opening project. Parameters: ";
                parameters += "\r\n\tProjectFilePath: " + filePath;
                ExecutionReport.AddEntry(status, parameters);
            }
            catch { }
            ExecutionReport.AddEntry(status, "START opening project");

            InfoProject infoProject;
            try
            {
                var openProjectCommand = new OpenProjectCommand(filePath);
                // A false result becomes an exception carrying the command's exit message, so it
                // takes the same failure path as a thrown error.
                if (!openProjectCommand.Execute())
                    throw new TalnelioException(openProjectCommand.ExitMessage);

                infoProject = openProjectCommand.CurrentProject;

                var loadProjectCommand = new LoadProjectCommand(infoProject);
                loadProjectCommand.Execute();

                ExecutionReport.AddEntry(status, "Succeeded opening project");
            }
            catch (Exception ex)
            {
                ExecutionReport.AddEntry(status, "Failed opening project", ex);
                throw;
            }
            ExecutionReport.AddEntry(status, "END opening project successfully");

            return infoProject;
        }

        /// <summary>
        /// Runs the store's commit command with the command's report registered into the shared
        /// report, so its entries appear there. On failure it adds the failure entry, removes the
        /// registration and returns without the END entry; callers see no exception.
        /// </summary>
        private static void Commit(InfoStore infoStore, IExecutionReport status)
        {
            try
            {
                var parameters = "Migrating. Parameters: ";
                parameters += "\r\n\tInfoStore: " + infoStore.GetType().Name;
                ExecutionReport.AddEntry(status, parameters);
            }
            catch { }
            ExecutionReport.AddEntry(status, "START migration to SharePoint");

            ConcreteCommitCommand commitCommand = null;
            try
            {
                commitCommand = infoStore.GetCommitCommand();
                // Registration comes before Execute so that entries written during the commit are
                // captured.
                status.RegisterToReport(commitCommand.ExecutionReport);

                commitCommand.Execute();
            }
            catch (Exception ex)
            {
                ExecutionReport.AddEntry(status, "Failed migrating to SharePoint", ex);
                // commitCommand is null when GetCommitCommand itself threw, so in that case there
                // is nothing to unregister.
                if (commitCommand != null)
                {
                    status.UnregisterFromReport(commitCommand.ExecutionReport);
                }
                return;
            }
            ExecutionReport.AddEntry(status, "END migrating to SharePoint");
        }
        private static string GetPreRequisitesNotMet()
        {
          // MSXML and MDAC are Windows components; outside Windows no registry lists them.
          if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            return null;
          // Each missing component adds one line, ending in a newline, to this text.
          string missing = "";
          // Versions are compared as strings with CompareTo. For example, "6.0" sorts after "4",
          // so MSXML passes, and "2.8" sorts after "2.7", so MDAC passes.
          if (EnvironmentUtils.GetMSXMLVersion().CompareTo("4") < 0)
          {
            missing += "Microsoft XML (MSXML) version 4.0 or newer\n";
          }
          if (EnvironmentUtils.GetMDACVerstion().CompareTo("2.7") < 0)
          {
            missing += "Microsoft Data Access Components (MDAC) version 2.7 or newer\n";
          }
          // An empty result becomes null, so Main's null test means nothing is missing.
          if (missing.Length <= 0)
          {
            return null;
          }
          return missing;
        }

        /// <summary>
        /// Handles exceptions raised in the UI message loop. Thread aborts, the socket-related
        /// NullReferenceException and every SqlException are ignored. Other exceptions are logged
        /// unless they came from the logging code, then shown in the main form or, before the form
        /// exists, in a standalone modal dialog.
        /// </summary>
        static private void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception is ThreadAbortException || IsAntivirusException(e.Exception) || IsSqlR2Exception(e.Exception))
            {
                return;
            }
            // Exceptions raised inside the logging code are not written back through that same
            // code.
            if (!IsLogException(e.Exception))
            {
                Log.WriteLine(LogLevel.Warning, "UnhandledEx", "Unhandled exception", e.Exception);
            }

            if (_mainForm != null)
            {
                _mainForm.ShowException(e.Exception, "An unexpected error has occurred");
                return;
            }

            using (Form form = new UnhandledExceptionDialog(e.Exception, "An unexpected error has occurred"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Returns true only for a NullReferenceException whose stack trace passes through the
        /// socket overlapped-result call. Any other exception type, or any other trace, yields
        /// false.
        /// </summary>
        static private bool IsAntivirusException(object ex)
        {
            NullReferenceException nullRefException = ex as NullReferenceException;
            if (nullRefException == null)
            {
                return false;
            }
            return nullRefException.StackTrace.IndexOf("System.Net.OSSOCK.WSAGetOverlappedResult") >= 0;
        }

        /// <summary>
        /// Returns true for any SqlException and logs at status level that it was ignored. Because
        /// the handlers call it inside their filter conditions, that log line is written every time
        /// one arrives.
        /// </summary>
        static private bool IsSqlR2Exception(object ex)
        {
            if (ex is SqlException)
            {
                Log.WriteLine(LogLevel.Status, "UnhandledEx", "Unhandled SQLException was Ignored", ex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles exceptions that reach the app domain from any thread. It applies the same
        /// filters as the thread handler and also ignores an ApplicationException whose message
        /// contains "completed successfully" after its first character; for example, "Task
        /// completed successfully" is ignored.
        /// </summary>
        static private void OnAppDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is ThreadAbortException || IsAntivirusException(e.ExceptionObject) || IsSqlR2Exception(e.ExceptionObject))
            {
                return;
            }

            if (e.ExceptionObject is ApplicationException && ((ApplicationException)e.ExceptionObject).Message.IndexOf("completed successfully") > 0)
            {
                return;
            }
            if (!IsLogException((Exception)e.ExceptionObject))
            {
                Log.WriteLine(LogLevel.Warning, "UnhandledEx", "Unhandled exception", e.ExceptionObject);
            }

            if (e.ExceptionObject is ThreadAbortException)
            {
                return;
            }

            if (_mainForm != null)
            {
                _mainForm.ShowException((Exception)e.ExceptionObject, "An unexpected error has occurred");
                return;
            }

            using (Form form = new UnhandledExceptionDialog((Exception)e.ExceptionObject, "An unexpected error has occurred"))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// True when the stack trace mentions the shared Log class namespace. Both handlers use
        /// this to skip logging an exception that came from the log itself.
        /// </summary>
        static private bool IsLogException(Exception ex)
        {
            return ex.StackTrace.IndexOf("Talnelio.Common.Log") >= 0;
        }

        /// <summary>
        /// Builds the subject and body from the start flag, the delta flag and, for a non-delta
        /// finish, whether the progress window was cancelled. The time is the local time formatted
        /// in the current culture. A false result from SendMail is only logged at status level and
        /// does not stop the run.
        /// </summary>
        static private void SendNotification(string projectFilename, bool isStartNotification = false, bool isDelta = false)
        {
            string body = null;
            string subject = null;
            if (isStartNotification)
            {
                if (!isDelta)
                {
                    subject = "Schedule Migration Started.";
                    body = "The migration of project: " + projectFilename + " is started at: " + DateTime.Now.ToString();
                }
                else
                {
                    subject = "Schedule Delta Deployment Started.";
                    body = "The Delta Deployment of project: " + projectFilename + " is started at: " + DateTime.Now.ToString();
                }
            }
            else
            {
                if (!isDelta)
                {
                    // miniDeployer is null outside /minigui, so other modes always report
                    // finished.
                    if (miniDeployer != null && miniDeployer.Cancelled)
                    {
                        subject = "Schedule Migration cancelled.";
                        body = "The migration of project: " + projectFilename + " is cancelled at: " + DateTime.Now.ToString();
                    }
                    else
                    {
                        subject = "Schedule Migration finished.";
                        body = "The migration of project: " + projectFilename + " is completed at: " + DateTime.Now.ToString();
                    }
                }
                else
                {
                    subject = "Schedule Delta Deployment finished.";
                    body = "The migration of project: " + projectFilename + " is completed at: " + DateTime.Now.ToString();
                }
            }

            bool success = EmailHelper.SendMail(subject, body);
            if (!success)
            {
                Log.WriteLine(LogLevel.Status, typeof(TzDE2App).Name, "Failed sending scheduel commit notification email");
            }
        }
    }
}
