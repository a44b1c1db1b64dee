/*
 * Supplies file properties read from CSV tables. SetOptions maps URL root prefixes to CSV files,
 * and GetProperties checks each file URL against every mapped root. For each match the CSV is
 * parsed once and cached. Rows whose first column equals the file URL, or its path relative to the
 * CSV, are looked up, and each other non-empty cell becomes a property named after its column.
 * SetOptions must run first: with no roots mapped, an empty dictionary is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Xml;
using System.Globalization;
namespace Talnelio.Common.MetadataProvider.CSVProvider
{
	public class CSVProvider : IFilePropertyProvider
	{
		/// <summary>
		/// Root prefix to CSV path; a later option with the same Root replaces the earlier mapping.
		/// </summary>
		private readonly IDictionary<String, String> _rootToCSV = new Dictionary<String, String>();
		/// <summary>
		/// Parsed tables keyed by CSV path, kept across calls and guarded by locking on this
		/// dictionary itself.
		/// </summary>
		private readonly IDictionary<String, DataTable> _CSVData = new Dictionary<string, DataTable>();
		private string _multiChoiceValueSeperator = ",";

		public IDictionary<Property, Object> GetProperties(string fileURL)
		{
			IDictionary<Property, Object> properties = new Dictionary<Property, Object>();
			// The prefix test ignores case, and every matching root is applied, so one URL can
			// draw properties from several CSV files.
			foreach (var kvp in _rootToCSV)
				if (fileURL.StartsWith(kvp.Key, true, CultureInfo.CurrentCulture))
					HandleCSV(kvp.Value, fileURL, properties);
			return properties;
		}

		private void HandleCSV(string csvFile, string fileURL, IDictionary<Property, Object> props)
		{
			DataTable csvData;
			lock(_CSVData)
				if (!_CSVData.TryGetValue(csvFile, out csvData))
				{
					String failureReason = null;
					// Parsing runs inside the lock, so concurrent callers never parse the same
					// file twice; on failure nothing is cached, and the next call tries again.
					csvData = Common.CSV.CsvParser.ReadDataFromFile(csvFile, "CSV Metadata", this, out failureReason);
					if (csvData == null)
						throw new InvalidOperationException(failureReason);

					// The first column's header must be "path", in any case, since it holds the
					// lookup key.
					if (String.Compare(csvData.Columns[0].ColumnName, "path", true) != 0)
						throw new InvalidDataException("CSV file is not in the correct format: Name of first column is not 'PATH'");
					_CSVData[csvFile] = csvData;
				}
			if (csvData == null)	
				return; //  Could not open the CSV file
			
			// Special case - do not add properties to the CSV file itself
			if (new Uri(fileURL) == new Uri(csvFile))
				return;

			// Single quotes are doubled to escape them in the Select filter, so O'Neil.doc is
			// searched as 'O''Neil.doc'.
			DataRow[] rows = csvData.Select(csvData.Columns[0].ColumnName + "='" + fileURL.Replace("'", "''") + "'");
			String relPath = Uri.UnescapeDataString(new Uri(csvFile).MakeRelativeUri(new Uri(fileURL)).ToString());
			String filePath = Path.Combine(Path.GetDirectoryName(relPath), Path.GetFileName(relPath));
			DataRow[] rowsRellPath = csvData.Select(csvData.Columns[0].ColumnName + "='" + filePath.Replace("'", "''") + "'");

			if(rows.Length == 0 && rowsRellPath.Length == 0)
				return; // File not in CSV
			
			var propObjs = new Dictionary<String, Property>();
			foreach (DataColumn col in csvData.Columns)
			{
				if (col.Ordinal == 0)
					continue;	//  Ignore destination filename

				var type = GetPropertyType(col);

				// Rows matched by relative path are added after those matched by URL, so their
				// values win for the same column.
				foreach (DataRow row in rows)				
					AddToPropList(row, col, type, props, propObjs);

				foreach (DataRow row in rowsRellPath)
					AddToPropList(row, col, type, props, propObjs);
			}
		}
	
		private void AddToPropList(DataRow row, DataColumn col, PropertyType type, IDictionary<Property, Object> props, IDictionary<string, Property> propsObjects)
		{
			Object val = row[col];
			AddToPropList(col.ColumnName, col.ColumnName, type, val, "CSV", props, propsObjects);
		}

		/// <summary>
		/// Convert a column's data type to a Property type
		/// </summary>
		private static PropertyType GetPropertyType(DataColumn col)
		{
			if (col.DataType == typeof(Boolean))
				return PropertyType.Flag;
			if (col.DataType == typeof(DateTime))
				return PropertyType.DateTime;
			if (col.DataType == typeof(float) || col.DataType == typeof(double))
				return PropertyType.Float;
			if (col.DataType == typeof(int) || col.DataType == typeof(long))
				return PropertyType.Int;
			// Any other column type, such as decimal or short, is exposed as text.
			return PropertyType.Text;
		}

		private static void AddToPropList(String name, String displayName, PropertyType type,
			Object val,
			string source,
			IDictionary<Property, Object> props,
			IDictionary<string, Property> propsObjects)
		{
			// Blank cells add nothing, so they never overwrite a value already set by an earlier
			// row.
			if (val == null || val == DBNull.Value || val.ToString() == "")
				return;

			Property prop;
			// Reusing one Property per column name makes later rows replace earlier values instead
			// of adding duplicate keys.
			if (!propsObjects.TryGetValue(name, out prop))
			{
				prop = new Property(name, displayName, type, source);
				propsObjects[name] = prop;
			}

			props[prop] = val;
		}

		public void SetOptions(XmlNode options)
		{
			XmlNodeList optionNodes = options.SelectNodes("descendant::Option");
			if (optionNodes != null && optionNodes.Count > 0)
			{
				foreach (XmlNode optionNode in optionNodes)
				{
					if (optionNode.Attributes["Key"].Value == "CSVFile")
					{
						string root = optionNode.Attributes["Root"].Value;
						string csvFile = optionNode.Attributes["File"].Value;
						if (optionNode.Attributes["MultiChoiceValueSeperator"] != null)
							_multiChoiceValueSeperator = optionNode.Attributes["MultiChoiceValueSeperator"].Value;
						_rootToCSV[root] = csvFile;
					}
				}
			}
		}
		
		#region IFilePropertyProvider Members


		public void SetTimeout(int value)
		{
			// No network - so no timeout
		}

		#endregion
	}
}
