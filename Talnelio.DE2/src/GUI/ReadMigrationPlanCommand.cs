/*
 * Reads a migration plan from an XML file into a MigrationPlan, which the caller reads back
 * through the MigrationPlan property after execution. Text values are copied and three flags are
 * parsed as booleans. RootOfDeployment names a second XML file, which is deserialized into the
 * list of deployment source and target entries. Any failure while reading is logged and reported
 * as false, and success switches Description to its finished text.
 */
namespace Talnelio.DE2.GUI
{
    using Talnelio.Common;
    using Talnelio.Common.Commands;
    using Talnelio.DE2.BusinessLogic;
    using Talnelio.DE2.BusinessLogic.GUI;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;

    public class ReadMigrationPlanCommand : Command
    {
        private MigrationPlan _migrationPlan;
        private string _migrationPlanPath;
        private bool _isFinished = false;

        public ReadMigrationPlanCommand(string migrationPlanPath)
        {
            this._migrationPlanPath = migrationPlanPath;
        }

        public MigrationPlan MigrationPlan
        {
            get { return _migrationPlan; }
        }

        public override string Description
        {
            get
            {
                if (_isFinished == true)
                    return "Loading Item Finished";
                return "Loading Item";
            }
        }
        public override bool CanExecuteAsync => true;

        protected override bool ConcreteExecute()
        {
            if (File.Exists(_migrationPlanPath))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver stops the document from fetching external resources such as
                    // DTDs or entities while it loads.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(_migrationPlanPath);
                    // These paths are absolute from the document root. SelectSingleNode returns
                    // null for a missing node, so InnerText throws and the catch below returns
                    // false, which makes each of these eight nodes required.
                    var ecmType = xmlDoc.SelectSingleNode("MigrationPlan/Sources/Source/ECM").InnerText;
                    var isAlreadyExported = xmlDoc.SelectSingleNode("MigrationPlan/Sources/Source/IsAlreadyExported").InnerText;
                    var tdxLocation = xmlDoc.SelectSingleNode("MigrationPlan/Sources/Source/TDXLocation").InnerText;

                    var siteCollectionUrl = xmlDoc.SelectSingleNode("MigrationPlan/Target/SiteCollectionURL").InnerText;
                    var usingMigrationAPI = xmlDoc.SelectSingleNode("MigrationPlan/Target/UsingMigrationAPI").InnerText;

                    var verification = xmlDoc.SelectSingleNode("MigrationPlan/Sources/Source/Verification").InnerText;
                    var filePaths = xmlDoc.SelectSingleNode("MigrationPlan/Sources/Source/ExportSpecFile").InnerText;
                    var rootOfDeployment = xmlDoc.SelectSingleNode("MigrationPlan/RootOfDeployment").InnerText;


                    _migrationPlan = new MigrationPlan();

                    _migrationPlan.EcmType = ecmType;

                    // TryParse leaves false unless the text is true or false in any letter case,
                    // so "1" or an empty value gives false.
                    bool convertAlreadyExported;
                    bool.TryParse(isAlreadyExported, out convertAlreadyExported);
                    _migrationPlan.IsAlreadyExported = convertAlreadyExported;
                    _migrationPlan.ExportSpecification = filePaths;
                    _migrationPlan.TdxLocation = tdxLocation;
                    _migrationPlan.SiteCollectionUrl = siteCollectionUrl;

                    bool convertusingMigrationAPI;
                    bool.TryParse(usingMigrationAPI, out convertusingMigrationAPI);
                    _migrationPlan.UsingMigrationAPI = convertusingMigrationAPI;

                    bool convertVerification;
                    bool.TryParse(verification, out convertVerification);
                    _migrationPlan.Verification = convertVerification;

                    XmlSerializer mySerializer = new XmlSerializer(typeof(List<RootDeploySourceTargetInfo>));
                    // The plan is assigned before this file is read. If reading it fails,
                    // MigrationPlan is left holding the plan without its deployment list while the
                    // command returns false.
                    using (StreamReader myFileStream = new StreamReader(rootOfDeployment))
                    {
                        _migrationPlan.RootOfDeployment = (List<RootDeploySourceTargetInfo>)mySerializer.Deserialize(myFileStream);
                    }

                }
                catch (Exception e)
                {

                    Log.WriteLine(LogLevel.ERROR, "ReadMigrationPlanCommand", "fail to read xml migration plan", e);


                    return false;
                }

                _isFinished = true;
                return true;
            }
            // A missing plan file returns false without logging anything.
            return false;
        }
    }
}
