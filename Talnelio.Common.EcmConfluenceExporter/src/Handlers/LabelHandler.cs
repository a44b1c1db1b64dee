/*
 * Fetches the labels for the page's content version through RestContentApis and stores them as the
 * keyword property value. Any label not yet among the keyword property's choices is added to those
 * choices. The version number is read only for pages that are not the latest; for the latest page,
 * 0 is passed.
 */
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmConfluenceExporter.RestApiService;
using System.Linq;
using Talnelio.Common.EcmConfluenceExporter.Handlers;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class LabelHandler : HandlerBase
    {
        public override void ProcessContent()
        {
            var contentId = Item.GetPropertyValuePair("currentVersionId")?.Value;
            // The isLatestPage property must be present and hold a bool, or this cast throws.
            var isLatestPage = (bool)Item.GetPropertyValuePair("isLatestPage").Value;
            var contentVersion = 0;
            if (!isLatestPage)
            {
                // For older versions, the version property must hold an int.
                contentVersion = (int)Item.GetPropertyValuePair("version").Value;
            }

            // The content id is the page's current version id, and it must be present for ToString
            // to succeed.
            var labelNames = RestContentApis.GetLabelsForContent(contentId.ToString(), isLatestPage, contentVersion);
            
            //Add the keyword values
            if (labelNames.Any())
            {
                Item.AddPropertyValue(ConfluenceProperties.KeywordsProperty, labelNames);

                //Update the choices for the keywords available
                var property = Item.PropertySet.GetPropertyById(ConfluenceProperties.KeywordsProperty.Id);                
                foreach (var labelName in labelNames)
                {
                    if (!property.Choices.Contains(labelName))
                    {
                        property.Choices.Add(labelName);
                    }
                }
            }
            base.ProcessContent();
        }
    }
}
