using System;
using System.IO;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.FileSystem;
using Xunit;

namespace Deployer.Tests
{
    public class FileSystemTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));

        public FileSystemTests() { Directory.CreateDirectory(Path.Combine(_dir, "Reports")); }
        public void Dispose() { Directory.Delete(_dir, true); }

        [Fact]
        public void AFolderTreeIsReadIntoTheStoreWithItsItemsAndProperties()
        {
            File.WriteAllText(Path.Combine(_dir, "readme.txt"), "hello");
            File.WriteAllText(Path.Combine(_dir, "Reports", "q1.csv"), "a,b");
            var store = new FileSystemInfoStore();

            var command = new AddFileSystemRootCommand(store, "Docs", _dir, false);
            Assert.True(command.Execute(), command.Exception?.ToString());

            var root = Assert.Single(store.Roots);
            Assert.Equal("Docs", root.Name);
            var names = root.AllDescendants.Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "Reports", "q1.csv", "readme.txt" }, names);
            var readme = root.AllDescendants.Single(i => i.Name == "readme.txt");
            var modified = Assert.IsType<DateTime>(readme.Properties[FileSystemInfoStore.ModifiedProperty.Name]);
            Assert.True(Math.Abs((DateTime.UtcNow - modified).TotalHours) < 1);
        }
    }
}
