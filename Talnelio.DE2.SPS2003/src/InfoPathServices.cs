using System;
using System.IO;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Carries InfoPath form templates of a source forms library over to the target forms library
	/// during a deployment, and points deployed forms at the copied templates.
	/// </summary>
	internal static class InfoPathServices
	{
		/// <summary>SharePoint's forms-library field that links a form to its template.</summary>
		private const string TemplateUrlPropertyName = "TemplateUrl";

		private static bool IsFormsLibrary(SPS2003BaseList list)
		{
			return list != null && list.BaseType == (int)SPBaseType.DocumentLibrary && list.ServerTemplate == (int)SPListTemplateType.XMLForm;
		}

		/// <summary>
		/// The templates of the source forms library that the target forms library lacks are added
		/// to it, with the source's template handling, and a CreateInfoPathTemplatesCommand
		/// uploads them.
		/// </summary>
		public static void HandleTemplates(CompositeInfoItem target, InfoItem sourceItem, CompositeInfoItem newItem, DeployItemsOptions options)
		{
			SPS2003BaseList sourceList = sourceItem as SPS2003BaseList;
			if (sourceList == null && sourceItem is SPS2003Folder)
				sourceList = ((SPS2003Folder)sourceItem).GetParentList();
			SPS2003BaseList targetList = (newItem as SPS2003BaseList) ?? (target as SPS2003BaseList);

			if (!IsFormsLibrary(sourceList) || !IsFormsLibrary(targetList))
				return;
			if (!InfoStoreUtility.IsInfoStoreTypeSps2007Plus(targetList.InfoStore.InfoStoreType))
				return;

			var newTemplates = sourceList.Templates
				.Where(template => !targetList.Templates.Any(existing => string.Equals(existing.Title, template.Title, StringComparison.OrdinalIgnoreCase)))
				.ToList();
			if (newTemplates.Count == 0)
				return;

			targetList.AddTemplates(newTemplates);
			if (targetList.TemplatesHandlingOption == InfoPathTemplateHandling.None)
				targetList.TemplatesHandlingOption = sourceList.TemplatesHandlingOption;

			new CreateInfoPathTemplatesCommand(targetList).Execute();
		}

		/// <summary>
		/// A form deployed into a forms library gets the link to the template of the same file
		/// name in that library, in place of the link to the source library's template.
		/// </summary>
		public static void HandleInfoPathFormMapping(SPS2003File result, InfoItem deploySource)
		{
			SPS2003BaseList targetList = result.GetParentList();
			if (!IsFormsLibrary(targetList) || deploySource == null)
				return;

			object sourceTemplateUrl = deploySource.Properties[TemplateUrlPropertyName];
			if (sourceTemplateUrl == null || sourceTemplateUrl.ToString().Length == 0)
				return;

			string templateFileName = Path.GetFileName(sourceTemplateUrl.ToString().Replace('\\', '/').TrimEnd('/'));
			InfoPathTemplate template = targetList.Templates.FirstOrDefault(t =>
				!string.IsNullOrEmpty(t.PhysicalPath) &&
				string.Equals(Path.GetFileName(t.PhysicalPath.Replace('\\', '/')), templateFileName, StringComparison.OrdinalIgnoreCase));
			if (template != null)
				result.Properties[TemplateUrlPropertyName] = template.PhysicalPath;
		}
	}
}
