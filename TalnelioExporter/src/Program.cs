using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporterWizard;

namespace TalnelioExporter
{
    /// <summary>
    /// The exporter program the Deployer's XML stores start from Exporters\&lt;System&gt;\ (WaitForExporter):
    /// TalnelioExporter.exe -r &lt;results file&gt; [-p &lt;parent window handle&gt;] [-s &lt;specification file&gt;].
    /// It runs the system exporter that lies beside it (Talnelio.Common.Ecm&lt;System&gt;Exporter.dll) through the
    /// exporter wizard or, with -s, automatically, and, when the export succeeded, writes
    /// &lt;TDX&gt;&lt;ResultsFile&gt;export file&lt;/ResultsFile&gt;&lt;/TDX&gt; to the results file.
    /// </summary>
    public static class Program
    {
        private const string Usage = "TalnelioExporter.exe -r <results file> [-p <parent window handle>] [-s <specification file>]";

        /// <summary>The folder of the path the program was started by (the Deployer gives Exporters\&lt;System&gt;\ with backslashes).</summary>
        private static readonly string ProgramFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location.Replace('\\', Path.DirectorySeparatorChar));

        [STAThread]
        public static int Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += FromBin;
            return Run(args);
        }

        /// <summary>The assemblies the exporter shares with the Deployer stay in bin\, two folders up.</summary>
        private static Assembly FromBin(object sender, ResolveEventArgs e)
        {
            string name = new AssemblyName(e.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            string bin = Path.GetFullPath(Path.Combine(ProgramFolder, "..", ".."));
            string file = new[] { ".dll", ".exe" }.Select(ext => Path.Combine(bin, name + ext)).FirstOrDefault(File.Exists);
            return file == null ? null : Assembly.LoadFrom(file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Run(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            options.TryGetValue("-r", out string resultsFile);
            options.TryGetValue("-s", out string specificationFile);
            if (string.IsNullOrEmpty(resultsFile))
                return Fail(Usage);

            if (specificationFile != null && (!File.Exists(specificationFile) || File.ReadAllText(specificationFile).Trim().Length == 0))
                return Fail("The specification file \"" + specificationFile + "\" is missing or empty.");
            var specification = new XmlDocument { XmlResolver = null };
            try
            {
                if (specificationFile != null)
                    specification.Load(specificationFile);
            }
            catch (XmlException ex)
            {
                return Fail("The specification file \"" + specificationFile + "\" is no XML: " + ex.Message);
            }
            IEcmXmlStoreExporter exporter = CreateExporter();
            if (exporter == null)
                return Fail("No exporter (Talnelio.Common.Ecm<System>Exporter.dll) lies beside " + ProgramFolder);

            string exportFile = specificationFile == null ? ExportByWizard(exporter, options.TryGetValue("-p", out string parent) ? parent : null)
                : ExportBySpecification(exporter, specification.DocumentElement);
            if (exportFile == null)
                return 1;
            var results = new XmlDocument();
            results.AppendChild(results.CreateElement("TDX")).AppendChild(results.CreateElement("ResultsFile")).InnerText = exportFile;
            results.Save(resultsFile);
            return 0;
        }

        private static int Fail(string message)
        {
            Log.WriteLine(LogLevel.Error, "TalnelioExporter", message);
            Console.Error.WriteLine(message);
            return 1;
        }

        /// <summary>The exporter in the one Talnelio.Common.Ecm&lt;System&gt;Exporter.dll beside the program.</summary>
        private static IEcmXmlStoreExporter CreateExporter()
        {
            string file = Directory.GetFiles(ProgramFolder, "Talnelio.Common.Ecm*Exporter.dll")
                .FirstOrDefault(f => Path.GetFileName(f) != "Talnelio.Common.EcmExporter.dll");
            Type type = file == null ? null : Assembly.LoadFrom(file).GetTypes()
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IEcmXmlStoreExporter).IsAssignableFrom(t));
            return type == null ? null : (IEcmXmlStoreExporter)Activator.CreateInstance(type);
        }

        /// <summary>The exporter wizard, over the window whose handle -p gives; the export file when the export succeeded.</summary>
        private static string ExportByWizard(IEcmXmlStoreExporter exporter, string parentWindow)
        {
            exporter.Init();
            var wizard = new ExporterWizard(exporter, false, false);
            try
            {
                bool finished = long.TryParse(parentWindow, out long handle) ? wizard.RunWizard(new IntPtr(handle)) : wizard.RunWizard();
                return finished && wizard.ExporterSucceeded ? Path.Combine(wizard.GenericExporter.ExportFolder, GenericExporter.ExportFileName) : null;
            }
            finally
            {
                wizard.Terminate();
            }
        }

        /// <summary>
        /// The automatic run: the specification file as the exporter wizard's destination step saves it
        /// (SpecificationFolderFormat2: connection and user, ExtractItems/Path per folder, CustomOption, Filters/Filter, OringFilter,
        /// Destination) gives the options, the folders and the destination; the export runs through GenericExporter.
        /// </summary>
        private static string ExportBySpecification(IEcmXmlStoreExporter exporter, XmlElement root)
        {
            XmlNode optionsNode = root.SelectSingleNode("CustomOption");
            Type parserType = exporter.GetType().Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(ICustomOptionsParser).IsAssignableFrom(t));
            if (optionsNode != null && parserType != null)
            {
                // Options that save themselves as XML text (Google's) stand in the element as text.
                if (optionsNode.FirstChild is XmlText)
                {
                    var text = new XmlDocument { XmlResolver = null };
                    text.LoadXml(optionsNode.InnerText);
                    optionsNode = text.DocumentElement;
                }
                object options = ((ICustomOptionsParser)Activator.CreateInstance(parserType, true)).GetCustomOptions(optionsNode);
                object decrypted = (options as ICustomOptions)?.GetPasswordDecryptedCustomOptions();
                exporter.CustomOptions = decrypted != null && decrypted.GetType() == options.GetType() ? decrypted : options;
            }
            exporter.Init();
            var parameters = new ExportParams
            {
                UserName = root.GetAttribute("UserName"),
                Password = root.GetAttribute("Password"),
                Connection = root.GetAttribute("Connection"),
                CustomParams = exporter.CustomOptions,
                Filters = root.SelectNodes("Filters/Filter").Cast<XmlElement>().Select(filter => Filter(filter)).ToArray(),
                OringFilter = root.SelectSingleNode("OringFilter")?.InnerText == bool.TrueString,
                DestinationFolder = root.SelectSingleNode("Destination")?.InnerText.TrimEnd('\\', '/')
            };
            bool connected = false;
            try
            {
                connected = exporter.Connect(parameters.Connection, parameters.UserName, parameters.Password, true);
            }
            catch (Exception ex)
            {
                // An exporter that throws leaves its reason to TestConnection, as the wizard's connection step asks it.
                Log.WriteLine("TalnelioExporter", ex);
            }
            if (!connected)
            {
                exporter.TestConnection(out string message);
                Fail("Could not connect to " + exporter.Name + ": " + message);
                return null;
            }
            try
            {
                var folders = new List<Folder>();
                foreach (XmlElement path in root.SelectNodes("ExtractItems/Path"))
                {
                    Folder folder = FindFolder(exporter, path.InnerText, out string[] names);
                    if (folder == null)
                    {
                        Fail("Folder not found in " + exporter.Name + ": " + path.InnerText + " (the folders there: " + string.Join(", ", names) + ")");
                        return null;
                    }
                    folder.Recursive = path.GetAttribute("IncludeSubfolders") == bool.TrueString;
                    folders.Add(folder);
                }
                parameters.FoldersToExport = folders.ToArray();
                var engine = new GenericExporter(exporter) { AutoDownloadItems = root.GetAttribute("ExporterType") == "StartPointAnalysisAutomation" };
                engine.Export(parameters);
                if (engine.ExporterSucceeded)
                    return Path.Combine(engine.ExportFolder, GenericExporter.ExportFileName);
                Fail(engine.Status);
                return null;
            }
            finally
            {
                exporter.Close();
            }
        }

        /// <summary>A filter as the destination step writes it: the property, its condition and its values (dates as dates).</summary>
        private static PropertyValuePair Filter(XmlElement filter)
        {
            var type = (PropertyType)Enum.Parse(typeof(PropertyType), filter.GetAttribute("PropertyType"));
            var condition = Enum.GetValues(typeof(ConditionOperator)).Cast<ConditionOperator>()
                .First(c => WizardStepDestination.GetConditionOperators(c) == filter.GetAttribute("ConditionOperator"));
            object[] values = filter.SelectNodes("Values/Value").Cast<XmlNode>()
                .Select(v => type == PropertyType.DateTime ? (object)DateTime.Parse(v.InnerText) : v.InnerText).ToArray();
            return new PropertyValuePair(new Property(filter.GetAttribute("PropertyID"), filter.GetAttribute("PropertyName"), type), new FilterValue(condition, values));
        }

        /// <summary>A folder by its path of names from a root folder ("Root/Sub/Folder").</summary>
        private static Folder FindFolder(IEcmXmlStoreExporter exporter, string path, out string[] names)
        {
            Folder folder = null;
            names = null;
            foreach (string name in path.Split('/'))
            {
                IEnumerable<Folder> candidates = folder == null ? exporter.GetRootFolders()
                    : folder.HasChildFolders ? folder.ChildFolders : exporter.GetSubFolders(folder) ?? new Folder[0];
                names = candidates.Select(f => f.Name).ToArray();
                folder = candidates.FirstOrDefault(f => f.Name == name);
                if (folder == null)
                    return null;
            }
            return folder;
        }
    }
}
