using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace Talnelio.Common
{
	/// <summary>
	/// Reads and writes the custom document properties of an Office 2007 (Open XML) file,
	/// kept in its docProps/custom.xml part.
	/// </summary>
	public class TzDso2007
	{
		public enum PropertyTypes
		{
			String,
			Text,
			Date,
			Boolean
		}

		const string CustomPropertiesRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";
		const string CustomPropertiesContentType = "application/vnd.openxmlformats-officedocument.custom-properties+xml";
		const string FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";
		static readonly XNamespace Ns = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
		static readonly XNamespace Vt = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
		static readonly Uri CustomPartUri = new Uri("/docProps/custom.xml", UriKind.Relative);

		readonly Package package;
		readonly XDocument properties;

		public TzDso2007(string fileName)
		{
			this.package = Package.Open(fileName, FileMode.Open, FileAccess.ReadWrite);
			PackagePart part = this.GetCustomPart();
			if (part == null)
			{
				this.properties = new XDocument(new XElement(Ns + "Properties", new XAttribute(XNamespace.Xmlns + "vt", Vt)));
			}
			else
			{
				using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
				{
					this.properties = XDocument.Load(stream);
				}
			}
		}

		/// <summary>
		/// True when the file is an Open XML package.
		/// </summary>
		public static bool IsOK(string fileName)
		{
			try
			{
				using (Package package = Package.Open(fileName, FileMode.Open, FileAccess.Read))
				{
					return package.GetRelationships().Any();
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Removes the custom properties whose names (compared without case) are in the list.
		/// </summary>
		public static void RemoveOffice2007ConflictingProps(string fileName, IEnumerable<string> propertyNames)
		{
			TzDso2007 doc = new TzDso2007(fileName);
			try
			{
				HashSet<string> names = new HashSet<string>(propertyNames, StringComparer.OrdinalIgnoreCase);
				foreach (XElement property in doc.properties.Root.Elements(Ns + "property").ToList())
				{
					if (names.Contains((string)property.Attribute("name")))
					{
						property.Remove();
					}
				}
				doc.Save();
			}
			finally
			{
				doc.Close();
			}
		}

		/// <summary>
		/// Sets the given properties; a property the file lacks is added only when addMissingProperties is set.
		/// </summary>
		public void UpdateProperties(DSO2007FProperty[] props, bool addMissingProperties)
		{
			XElement root = this.properties.Root;
			foreach (DSO2007FProperty prop in props)
			{
				XElement property = root.Elements(Ns + "property")
					.FirstOrDefault(p => string.Equals((string)p.Attribute("name"), prop.Name, StringComparison.OrdinalIgnoreCase));
				if (property == null)
				{
					if (!addMissingProperties)
					{
						continue;
					}
					int pid = root.Elements(Ns + "property").Select(p => (int?)p.Attribute("pid") ?? 1).DefaultIfEmpty(1).Max() + 1;
					property = new XElement(Ns + "property", new XAttribute("fmtid", FormatId), new XAttribute("pid", pid), new XAttribute("name", prop.Name));
					root.Add(property);
				}
				property.RemoveNodes();
				property.Add(ValueElement(prop));
			}
		}

		static XElement ValueElement(DSO2007FProperty prop)
		{
			string value = Convert.ToString(prop.Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
			switch (prop.Type)
			{
				case PropertyTypes.Date:
					return new XElement(Vt + "filetime", value);
				case PropertyTypes.Boolean:
					return new XElement(Vt + "bool", value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? "true" : "false");
				default:
					return new XElement(Vt + "lpwstr", value);
			}
		}

		PackagePart GetCustomPart()
		{
			PackageRelationship rel = this.package.GetRelationshipsByType(CustomPropertiesRelType).FirstOrDefault();
			if (rel == null)
			{
				return null;
			}
			return this.package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), rel.TargetUri));
		}

		public void Save()
		{
			PackagePart part = this.GetCustomPart();
			if (part == null)
			{
				part = this.package.CreatePart(CustomPartUri, CustomPropertiesContentType);
				this.package.CreateRelationship(CustomPartUri, TargetMode.Internal, CustomPropertiesRelType);
			}
			using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
			{
				this.properties.Save(stream);
			}
			this.package.Flush();
		}

		public void Close()
		{
			this.package.Close();
		}
	}
}
