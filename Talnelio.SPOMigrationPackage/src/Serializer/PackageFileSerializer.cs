/*
 * Writes the parts of a migration package as files in a local directory and can reopen them for
 * reading. The constructor makes sure the directory exists. Each Create...Stream override opens a
 * fixed file name with FileMode.Create, which truncates any file left from an earlier run.
 * PackageFileStreams reopens the same eight names read-only, so it should be used only after all
 * eight files have been written and closed, because File.OpenRead throws for a missing file.
 */
using System.Collections.Generic;
using System.IO;


namespace Talnelio.SPOMigrationPackage.Serializer {
  public class PackageFileSerializer : PackageSerializer {
    private readonly string targetDir;

    public PackageFileSerializer(string targetDir, bool isdataItem = false)
    {
      this.targetDir = targetDir;
      // Sets the isDataItem flag inherited from PackageSerializer, which nothing in this class
      // reads.
      this.isDataItem = isdataItem;
      if (!Directory.Exists(this.targetDir))
        Directory.CreateDirectory(this.targetDir);
    }

    protected override Stream CreateExportSettingsStream() {
      // FileMode.Create overwrites an existing file instead of failing.
      return File.Open(Path.Combine(targetDir, "export-settings.xml"), FileMode.Create);
    }

    protected override Stream CreateLookupListMapStream() {
      return File.Open(Path.Combine(targetDir, "lookup-list-map.xml"), FileMode.Create);
    }

    protected override Stream CreateRequirementsStream() {
      return File.Open(Path.Combine(targetDir, "requirements.xml"), FileMode.Create);
    }


    protected override Stream CreateViewFormsListStream() {
      return File.Open(Path.Combine(targetDir, "view-forms-list.xml"), FileMode.Create);
    }

    protected override Stream CreateRootObjectMapStream() {
      return File.Open(Path.Combine(targetDir, "_ObjectIdentityMap.xml"), FileMode.Create);
    }

    protected override Stream CreateUserGroupStream() {
      return File.Open(Path.Combine(targetDir, "members.txt"), FileMode.Create);
    }

    protected override Stream CreateManifestStream() {
      return File.Open(Path.Combine(targetDir, "manifest.xml"), FileMode.Create);
    }

    protected override Stream CreateSystemDataStream() {
      return File.Open(Path.Combine(targetDir, "system.xml"), FileMode.Create);
    }

    /// <summary>
    /// The iterator is lazy, so each file opens only when enumeration reaches it, and the caller
    /// must dispose every stream it receives.
    /// </summary>
    public IEnumerable<FileStream> PackageFileStreams {
      get {
        // These names match the eight Create...Stream overrides, in the same order.
        string[] filesNames = new[] { "export-settings.xml", "lookup-list-map.xml", "requirements.xml", "view-forms-list.xml", "_ObjectIdentityMap.xml", "members.txt", "manifest.xml", "system.xml" };
        foreach (var fileName in filesNames) {
          yield return File.OpenRead(Path.Combine(targetDir, fileName));
        }
      }
    }
  }
}
