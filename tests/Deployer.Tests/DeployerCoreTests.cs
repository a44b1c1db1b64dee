using Talnelio.DE2.BusinessLogic;
using Xunit;

namespace Deployer.Tests
{
    public class DeployerCoreTests
    {
        // 059 property mapping: a value deployed onto a property of another type is converted
        // by the property types' system types (a multi-choice value onto a text property is
        // joined, a text value onto a multi-choice property becomes a one-value list, a date
        // has no conversion to a number).
        [Fact]
        public void PropertyConverter_ConvertsValuesBetweenPropertyTypes()
        {
            var choices = new InfoItemProperty("Tags", "tags", PropertyType.MultipleChoice);
            var text = new InfoItemProperty("Notes", "notes", PropertyType.ShortText);
            var date = new InfoItemProperty("Due", "due", PropertyType.DateTime);
            var number = new InfoItemProperty("Amount", "amount", PropertyType.Number);

            Assert.Equal("red; blue", PropertyConverter.Convert(choices, new[] { "red", "blue" }, text));
            Assert.Equal(new[] { "red" }, (string[])PropertyConverter.Convert(text, "red", choices));
            Assert.False(PropertyConverter.CanConvert(date, number));
        }

        // 059 value mapping (applied to every deployed item's values): each source choice goes to
        // its mapped target, a choice without a mapping to the default, blanks are dropped and a
        // target reached twice is kept once.
        [Fact]
        public void PropertyValueMapping_MapsChoicesOntoMultiChoiceTarget()
        {
            var source = new InfoItemProperty("Priority", "priority", PropertyType.Choice);
            var target = new InfoItemProperty("Levels", "levels", PropertyType.MultipleChoice);
            var mapping = new PropertyValueMapping();
            mapping["Hi"] = "High";
            mapping["Top"] = "High";
            mapping.DefaultValue = "Other";

            var values = (string[])mapping.GetTargetValue(source, new[] { "Hi", " ", "Lo", "Top" }, target);

            Assert.Equal(new[] { "High", "Other" }, values);
        }
    }
}
