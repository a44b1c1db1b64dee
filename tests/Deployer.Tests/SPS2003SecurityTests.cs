using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.Common.SPHandlerBase.WSWrappers;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.BusinessLogic.Security;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>Permissions, groups, portal areas and columns of an SPS2003 target store, committed behind the licence check to the stand-in and read back.</summary>
    public partial class SPS2003Tests
    {
        private XmlDocument StandInContent()
        {
            var content = new XmlDocument();
            content.Load(Path.Combine(_server.Folder, "_site.xml"));
            return content;
        }

        [Fact]
        public void ALibrarysPermissionsAreEditedAndItsInheritanceBrokenAndRestored()
        {
            var project = NewProject();
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var library = Library(target);
            Assert.Null(target.InfoStoreSecurity[library]);
            new CommitToSPS2003Command(target).Execute();

            // "Use unique permissions", then Edit Permissions: readers may add items, contributors lose their rights.
            Assert.True(new BreakSecurityInheritanceCommand(library).Execute());
            var acl = target.InfoStoreSecurity[library];
            SecurityEntity reader = acl.First(e => e.Entity.Name == "Reader").Entity, contributor = acl.First(e => e.Entity.Name == "Contributor").Entity;
            ulong readerMask = acl.First(e => e.Entity == reader).AllowMask[0] | 2;
            Assert.True(new ManageAccessControlListCommand(new Dictionary<SecurityEntity, AceOptions>
            {
                { reader, new AceManageOptions(reader, new[] { readerMask }, new ulong[] { 0 }, ModificationType.Modify) },
                { contributor, new AceManageOptions(contributor, new ulong[] { 0 }, new ulong[] { 0 }, ModificationType.Delete) }
            }, library).Execute());
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);

            var permissions = StandInContent().SelectSingleNode("//List[@Title='Shared Documents']/Permissions");
            Assert.Equal(((int)readerMask).ToString(), permissions.SelectSingleNode("Permission[@MemberID=//Role[@Name='Reader']/@ID]/@Mask").Value);
            Assert.Null(permissions.SelectSingleNode("Permission[@MemberID=//Role[@Name='Contributor']/@ID]"));
            var read = Connect(project, InfoStoreLocation.Source, false);
            var readAcl = read.InfoStoreSecurity[Library(read)];
            Assert.Equal(readerMask, readAcl.Single(e => e.Entity.Name == "Reader").AllowMask[0]);
            Assert.DoesNotContain(readAcl, e => e.Entity.Name == "Contributor");

            // "Use the same permissions as the parent".
            Assert.True(new CreateSecurityInheritanceCommand(library).Execute());
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            Assert.Null(StandInContent().SelectSingleNode("//List[@Title='Shared Documents']/Permissions"));
            read = Connect(project, InfoStoreLocation.Source, false);
            Assert.Null(read.InfoStoreSecurity[Library(read)]);
        }
        // The export for post-migration verification that the migrate command runs first: a planned folder whose own permissions give
        // a site user rights (a 2003 entry of rights masks, no role) gets its row with the user in its access list, beside its folder and document.
        [Fact]
        public void TheVerificationExportWritesARowForAFolderWithItsOwnPermissionsForAUser()
        {
            var ann = new XmlDocument();
            ann.LoadXml("<Users><User LoginName=\"STANDIN\\ann\" Name=\"Ann\" Email=\"\" Notes=\"\" /></Users>");
            new SPS2003UserGroupWsWrapper(new SPS2003NetworkConfiguration { TargetCredentials = new System.Net.NetworkCredential() }).AddUserCollectionToRole(_server.Url, "Reader", ann.DocumentElement);
            File.WriteAllText(Path.Combine(_dir, "Docs", "plan.txt"), "plan");
            var project = NewProject();
            var source = DocsSource(project);
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            Deploy(source, Library(target));
            // "Use unique permissions" on the planned folder, then Edit Permissions: Ann may read.
            var docs = Library(target).Children.OfType<SPS2003Folder>().Single();
            var site = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            var annUser = target.InfoStoreSecurity.GetItemSecurityEntities(site).OfType<SPUser>().Single(u => u.LoginName == "STANDIN\\ann");
            Assert.True(new BreakSecurityInheritanceCommand(docs).Execute());
            Assert.True(new ManageAccessControlListCommand(new Dictionary<SecurityEntity, AceOptions>
            {
                { annUser, new AceManageOptions(annUser, new ulong[] { 1 }, new ulong[] { 0 }, ModificationType.Added) }
            }, docs).Execute());

            var export = new StartExportItemForPostMigrationVerificationCommand(target);
            Assert.True(export.Execute(), export.Exception?.ToString());
            var rows = Directory.GetFiles(Path.Combine(project.ProjectFolder, StartExportItemForPostMigrationVerificationCommand.PostMigrationFilesFolderName), "*.csv", SearchOption.AllDirectories)
                .SelectMany(f => File.ReadAllLines(f).Skip(2)).Select(r => string.Join(",", r.Split(',').Take(5))).OrderBy(r => r, StringComparer.Ordinal);
            Assert.Equal(new[] { "\"Docs\",\"\",\"" + _server.Url + "Shared Documents\",\"Folder\",\"<Acls><Acl><Identity>STANDIN\\ann</Identity></Acl></Acls>\"",
                "\"Reports\",\"\",\"" + _server.Url + "Shared Documents/Docs\",\"Folder\",\"<Acls />\"", "\"plan.txt\",\"\",\"" + _server.Url + "Shared Documents/Docs\",\"File\",\"<Acls />\"" }, rows);
        }

        // An entry whose allow mask shares no right with the library's roles matches no source role.
        [Fact]
        public void AnAllowMaskSharingNoRightWithTheRolesMatchesNoRole()
        {
            var source = Connect(NewProject(), InfoStoreLocation.Source, false);
            var library = Library(source);
            Assert.NotEqual(0, source.InfoStoreSecurity.GetRoles(library).Count);

            Assert.Equal(0, source.InfoStoreSecurity.GetBestMatchRoles(new ulong[] { 0 }, source, library).Count);
        }
        [Fact]
        public void ACrossSiteGroupIsCreatedWithTwoUsersAndOneIsRemoved()
        {
            // Ann and Bob are readers of the site.
            var netConfig = new SPS2003NetworkConfiguration { TargetCredentials = new System.Net.NetworkCredential() };
            var readers = new XmlDocument();
            readers.LoadXml("<Users><User LoginName=\"STANDIN\\ann\" Name=\"Ann\" Email=\"\" Notes=\"\" /><User LoginName=\"STANDIN\\bob\" Name=\"Bob\" Email=\"\" Notes=\"\" /></Users>");
            new SPS2003UserGroupWsWrapper(netConfig).AddUserCollectionToRole(_server.Url, "Reader", readers.DocumentElement);
            var project = NewProject();
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var site = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            var users = target.InfoStoreSecurity.GetItemSecurityEntities(site).OfType<SPUser>().ToList();
            SPUser ann = users.Single(u => u.LoginName == "STANDIN\\ann"), bob = users.Single(u => u.LoginName == "STANDIN\\bob");
            new CommitToSPS2003Command(target).Execute();

            // Edit Users & Groups: a new cross-site group of Ann (its owner) and Bob; then Bob leaves it.
            var create = new CreateItemGroupCommand(site, "Project team", "The project's team", "", new SecurityEntityCollection { ann, bob }, typeof(SPGroup), ann);
            Assert.True(create.Execute());
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            Assert.Equal(new[] { "STANDIN\\ann", "STANDIN\\bob" }, StandInContent().SelectNodes("//Group[@Name='Project team']/User/@LoginName").Cast<XmlNode>().Select(n => n.Value).OrderBy(n => n));
            Assert.True(new ModifyItemGroupCommand(site, (Group)create.SecurityEntity, new SecurityEntityCollection { ann }).Execute());
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);

            var group = (XmlElement)StandInContent().SelectSingleNode("//Group[@Name='Project team']");
            Assert.Equal(new[] { "STANDIN\\ann" }, group.SelectNodes("User/@LoginName").Cast<XmlNode>().Select(n => n.Value));
            var read = Connect(project, InfoStoreLocation.Source, false);
            var readSite = ((CompositeInfoItem)read.FirstRoot).AllDescendants.OfType<SPS2003Site>().Single();
            var readGroup = read.InfoStoreSecurity.GetItemSecurityEntities(readSite).OfType<SPGroup>().Single(g => g.Name == "Project team");
            Assert.Equal(new[] { "STANDIN\\ann" }, readGroup.Members.Cast<SPUser>().Select(u => u.LoginName));
            Assert.Equal("STANDIN\\ann", ((SPUser)readGroup.Owner).LoginName);
        }
        [Fact]
        public void AnAreaIsCreatedRenamedRetitledAndDeleted()
        {
            // The server is a portal: its root site is the home area.
            _server.AddArea(_server.Url, "Home", "Portal");
            var project = NewProject();
            // The connect wizard reads the sub-sites (the home area's sub-areas).
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false, 3);
            var home = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003HomeArea>().Single();
            new CommitToSPS2003Command(target).Execute();

            // New area, of the portal's template the dialog offers.
            var template = target.PortalSiteTemplates.Single();
            var create = new CreateSPS2003AreaCommand(home, "Projects", template.Name, home.Language);
            Assert.True(create.Execute());
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            Assert.Equal("SPSTOPIC#0", ((XmlElement)StandInContent().SelectSingleNode("//Web[@Url='Projects']")).GetAttribute("AreaTemplate"));
            var area = create.NewArea;
            Assert.Equal(_server.Url + "Projects", area.Url);

            // The area is renamed, then given a new title and description.
            Assert.True(new RenameSPS2003ItemCommand(area, "Programmes").Execute());
            area.SetPropertyValue(area.PropertySet[SPS2003InfoStore.SiteTitleProperty.Name], "Our programmes");
            area.SetPropertyValue(area.PropertySet[SPS2003InfoStore.SiteDescriptionProperty.Name], "What we run");
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            var web = (XmlElement)StandInContent().SelectSingleNode("//Web[@Url='Projects']");
            Assert.Equal(new[] { "Our programmes", "What we run" }, new[] { web.GetAttribute("Title"), web.GetAttribute("Description") });
            var read = Connect(project, InfoStoreLocation.Source, false, 3);
            Assert.Equal("Our programmes", ((CompositeInfoItem)read.FirstRoot).AllDescendants.OfType<SPS2003Area>().Single(a => !(a is SPS2003HomeArea)).Title);

            Assert.True(new DeleteItemCommand(area).Execute());
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            Assert.Null(StandInContent().SelectSingleNode("//Web[@Url='Projects']"));
            read = Connect(project, InfoStoreLocation.Source, false, 3);
            Assert.Empty(((CompositeInfoItem)read.FirstRoot).AllDescendants.OfType<SPS2003Area>().Where(a => !(a is SPS2003HomeArea)));
        }
        [Fact]
        public void AColumnAddedToTheColumnSetOfTwoLibrariesReachesBoth()
        {
            _server.AddList(_server.Url, "Reports", 101, true);
            var project = NewProject();
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var library = Library(target);
            var reports = ((CompositeInfoItem)target.FirstRoot).AllDescendants.OfType<SPS2003DocumentLibrary>().Single(l => l.Title == "Reports");
            new CommitToSPS2003Command(target).Execute();
            // Reports gets the column set of Shared Documents; then that set gets a column.
            Assert.True(new AssignColumnSetToListCommand(library.ChildrenPropertySet, reports).Execute());
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            var department = target.CreateProperty("Department", "Department", string.Empty, Talnelio.DE2.BusinessLogic.PropertyType.Text,
                true, true, true, false, null, false, true, false, false, null);
            Assert.True(new CreateNewPropertyCommand(library.ChildrenPropertySet, department).Execute());
            // The commit optimizes the planned commands (as SPS2003InfoStore.Optimize) before it asks for the licence.
            new SPS2003Optimizer(target).Optimize(true);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);

            Assert.NotNull(StandInContent().SelectSingleNode("//List[@Title='Shared Documents']/Fields/Field[@Name='Department']"));
            Assert.NotNull(StandInContent().SelectSingleNode("//List[@Title='Reports']/Fields/Field[@Name='Department']"));
        }
        [Fact]
        public void ALibrarysColumnIsChangedAColumnSetAssignedAndAColumnRemoved()
        {
            var project = NewProject();
            var target = (TargetStore)Connect(project, InfoStoreLocation.Target, false);
            var library = Library(target);
            new CommitToSPS2003Command(target).Execute();
            var department = target.CreateProperty("Department", "Department", string.Empty, Talnelio.DE2.BusinessLogic.PropertyType.Text,
                true, true, true, false, null, false, true, false, false, null);
            Assert.True(new CreateNewPropertyCommand(library.ChildrenPropertySet, department).Execute());
            var commit = new CommitBehindTheLicenceCheck(target);
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);

            // The column is renamed in the library's column set; then the library gets a column set with a Budget column too.
            library.ChildrenPropertySet["Department"].DisplayName = "Division";
            var budget = target.CreateProperty("Budget", "Budget", string.Empty, Talnelio.DE2.BusinessLogic.PropertyType.Text,
                true, true, true, false, null, false, true, false, false, null);
            var columnSet = target.CreatePropertySet(library.ChildrenPropertySet.Properties.Select(p => p.Clone()).Concat(new[] { budget }), library.ChildrenPropertySet.CompositeType);
            Assert.True(new AssignColumnSetToListCommand(columnSet, library).Execute());
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);

            var fields = StandInContent().SelectSingleNode("//List[@Title='Shared Documents']/Fields");
            Assert.Equal("Division", fields.SelectSingleNode("Field[@Name='Department']/@DisplayName").Value);
            Assert.NotNull(fields.SelectSingleNode("Field[@Name='Budget']"));
            var readSet = Library(Connect(project, InfoStoreLocation.Source, false)).ChildrenPropertySet;
            Assert.Equal(new[] { "Division", "Budget" }, new[] { readSet["Department"].DisplayName, readSet["Budget"].DisplayName });

            // The Division column is deleted in the Metadata view (what its Delete does once confirmed).
            var metadata = new PropertiesInfoStore(target);
            metadata.RemoveItem(metadata.Roots.OfType<PropertySetItem>().Single(s => s.BaseInfoItemPropertySet == library.ChildrenPropertySet)
                .Children.OfType<PropertyItem>().Single(p => p.InfoItemProperty.Name == "Department"));
            Assert.True(commit.Execute(), string.Join("\n", commit.Failed) + commit.Exception);
            Assert.Null(StandInContent().SelectSingleNode("//List[@Title='Shared Documents']/Fields/Field[@Name='Department']"));
            readSet = Library(Connect(project, InfoStoreLocation.Source, false)).ChildrenPropertySet;
            Assert.Null(readSet["Department"]);
            Assert.NotNull(readSet["Budget"]);
        }
    }
}
