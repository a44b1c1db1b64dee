using System.Xml;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Xunit;

namespace Deployer.Tests
{
    public class SharePointStoreTests
    {
        private static XmlNode Node(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void SiteUserReadFromHandlerXmlTakesLoginAsSidWhenNoneAndGroupsAsDomainGroups()
        {
            var user = SPUser.BuildSPUserFormXmlRaw(Node(
                "<User ID=\"7\" Name=\"Ann\" LoginName=\"DOM\\ann\" Email=\"ann@dom\" IsSiteAdmin=\"True\" IsDomainGroup=\"False\" />"));
            Assert.Equal("7", user.SpsId);
            Assert.Equal("DOM\\ann", user.Sid);
            Assert.True(user.IsSiteCollectionAdmin);
            Assert.IsType<ADUser>(user.AdEntity);

            var group = SPUser.BuildSPUserFormXmlRaw(Node(
                "<User ID=\"9\" Name=\"Staff\" Sid=\"S-1-5-21-9\" IsDomainGroup=\"True\" />"));
            Assert.Equal("S-1-5-21-9", group.Sid);
            Assert.False(group.IsSiteCollectionAdmin);
            Assert.IsType<ADGroup>(group.AdEntity);
        }

        [Fact]
        public void ReplyThreadIndexAdditionIsTheTailOfTheParentOrderingOrIdOrTheDefault()
        {
            var parent = new DiscussionItem("t", "Lists/D/t", "1", null, new PropertyCollection()) { Ordering = "20061112131415ABCDEF0123" };
            Assert.Equal("ABCDEF0123", DiscussionItem.GetChildAdditionToThreadIndex(parent));

            var shortOrdering = new DiscussionItem("t", "Lists/D/t", "2", null, new PropertyCollection()) { Ordering = "2006" };
            Assert.Equal("000005AA2C", DiscussionItem.GetChildAdditionToThreadIndex(shortOrdering));

            // A plain list item (a reply's parent read as a list row) gives the tail of its id.
            Assert.Equal("ABCDEF0123", DiscussionItem.GetChildAdditionToThreadIndex(new ListItem("i", "Lists/D/i", "0000000001ABCDEF0123")));
        }
    }
}
