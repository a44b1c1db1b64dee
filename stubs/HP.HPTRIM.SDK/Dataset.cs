// Stand-in for the HPE Content Manager SDK: the dataset read from its folder (see Database.cs for the layout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HP.HPTRIM.SDK
{
    internal class Dataset
    {
        internal readonly List<RecordData> Records = new List<RecordData>();
        internal readonly List<Location> Locations = new List<Location>();
        internal readonly Dictionary<string, RecordType> RecordTypes = new Dictionary<string, RecordType>(StringComparer.OrdinalIgnoreCase);

        internal static Dataset Open(string folder)
        {
            var dataset = new Dataset();
            string locations = Path.Combine(folder, "Locations.txt");
            if (File.Exists(locations))
            {
                foreach (string line in File.ReadAllLines(locations))
                {
                    string[] parts = line.Split(';');
                    if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[1])) continue;
                    LocationType type;
                    if (!Enum.TryParse(parts[0].Trim(), true, out type)) type = LocationType.Person;
                    dataset.Locations.Add(new Location(parts[1].Trim(), type, parts.Length > 2 ? parts[2].Trim() : string.Empty));
                }
            }
            dataset.Load(folder, folder, null);
            return dataset;
        }

        private void Load(string root, string folder, RecordData container)
        {
            foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                if (dir.EndsWith(".revisions", StringComparison.OrdinalIgnoreCase)) continue;
                RecordData record = Add(root, dir, container, true);
                Load(root, dir, record);
            }
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (container == null && Path.GetFileName(file).Equals("Locations.txt", StringComparison.OrdinalIgnoreCase)) continue;
                Add(root, file, container, false);
            }
        }

        private RecordData Add(string root, string path, RecordData container, bool isContainer)
        {
            var meta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(path + ".meta"))
            {
                foreach (string line in File.ReadAllLines(path + ".meta"))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) meta[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            string number;
            if (!meta.TryGetValue("Number", out number))
            {
                string relative = path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
                if (!isContainer) relative = Path.Combine(Path.GetDirectoryName(relative), Path.GetFileNameWithoutExtension(relative));
                number = relative.Replace(Path.DirectorySeparatorChar, '/');
            }
            string typeName, behaviourName;
            if (!meta.TryGetValue("RecordType", out typeName)) typeName = isContainer ? "Folder" : "Document";
            RecordBehaviour behaviour = isContainer ? RecordBehaviour.Container : RecordBehaviour.WorkingDocument;
            if (meta.TryGetValue("Behaviour", out behaviourName)) Enum.TryParse(behaviourName, true, out behaviour);
            RecordType type;
            if (!RecordTypes.TryGetValue(typeName, out type))
            {
                type = new RecordType(typeName, behaviour);
                RecordTypes.Add(typeName, type);
            }
            foreach (string key in meta.Keys.Where(k => k.StartsWith("Field.", StringComparison.OrdinalIgnoreCase)))
                type.AddUserField(key.Substring(6));
            var data = new RecordData(this, number, path, isContainer, container, type, meta);
            Records.Add(data);
            return data;
        }

        internal RecordData Find(string number)
        {
            RecordData data = Records.FirstOrDefault(r => r.Number == number);
            if (data == null) throw new TrimException("Record " + number + " not found.");
            return data;
        }

        internal Location FindLocation(string name)
        {
            Location location = Locations.FirstOrDefault(l => l.Name == name);
            return location ?? new Location(name, LocationType.Person, string.Empty);
        }
    }

    internal class RecordData
    {
        internal RecordData(Dataset dataset, string number, string path, bool isContainer, RecordData container, RecordType type, Dictionary<string, string> meta)
        {
            Dataset = dataset;
            Number = number;
            Path = path;
            IsContainer = isContainer;
            Container = container;
            Type = type;
            Meta = meta;
        }

        internal readonly Dataset Dataset;
        internal readonly string Number;
        internal readonly string Path;
        internal readonly bool IsContainer;
        internal readonly RecordData Container;
        internal readonly RecordType Type;
        internal readonly Dictionary<string, string> Meta;

        internal string Get(string key)
        {
            string value;
            return Meta.TryGetValue(key, out value) ? value : null;
        }
    }
}
