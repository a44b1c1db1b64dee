using System.Linq;
using Talnelio.Common.IoC;
using Talnelio.Common.Security;
using Talnelio.Common.Security.EntityMappings;
using Xunit;

namespace Deployer.Tests
{
    public class EntityMappingTests
    {
        // 018 EntityMappingSuggestor with suggestors the Deployer registers (TzDE2App.RegisterTypes):
        // a source login in another form (domain account, SharePoint 2007 forms login) finds the
        // target user of the same account; an unknown account finds nobody.
        [Fact]
        public void EntityMappingSuggestor_FindsTheTargetUserOfTheSameAccountInAnotherLoginForm()
        {
            Container.Current.RegisterType<IEntityMappingSuggestor, SuggestorById>("ById")
                .RegisterType<IEntityMappingSuggestor, SuggestorByName>("ByName")
                .RegisterType<IEntityMappingSuggestor, SuggestorByRegEx>("ByRegex")
                .RegisterType<IEntityMappingSuggestor, SuggestorByMembershipProvider>("ByProvider");
            var suggestor = new EntityMappingSuggestor();
            var jsmith = new User("i:0#.w|corp\\jsmith", "John Smith");
            var jdoe = new User("i:0#.f|aspnetsqlmembershipprovider|jdoe", "Jane Doe");
            suggestor.AddEntity(jsmith);
            suggestor.AddEntity(jdoe);

            Assert.Same(jsmith, suggestor.GetSuggestions(new User("OLDDOMAIN\\JSmith", "Smith, John")).Single());
            Assert.Same(jdoe, suggestor.GetSuggestions(new User("AspNetSqlMembershipProvider:jdoe", "J. Doe")).Single());
            Assert.Null(suggestor.GetSuggestions(new User("OLDDOMAIN\\someoneelse", "Someone Else")));
        }

        // 018 SuggestorByLoginToDisplay: a target shown as "UpnUser:<login>" is found from a source
        // domain login of that account.
        [Fact]
        public void SuggestorByLoginToDisplay_FindsTheUpnUserDisplayNameFromADomainLogin()
        {
            var suggestor = new SuggestorByLoginToDisplay();
            var target = new User("jsmith@corp.com", "UpnUser:JSmith");
            suggestor.AddEntity(target);

            Assert.Same(target, suggestor.GetSuggestions(new User("OLDDOMAIN\\jsmith", "John Smith")).Single());
        }
    }
}
