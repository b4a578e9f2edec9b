/*
 * Tests the view models behind the folder scan, the status panel and the XML explorer, driving
 * each one directly and checking what it exposes. Each test makes its own temp folder with
 * TestProjectFiles.NewFolder, so no test sees another's files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using dorsato.root;
using dorsato.ToolBox;

namespace iBuildNavigator.Tests
{
    /// <summary>
    /// Opens an XML file the way the explorer's Open command does once its dialog has a path.
    /// </summary>
    class XmlExplorerVM : PropertyBagVM
    {
        public void Open(string xmlFilePath)
        {
            // Goes straight to the load step; the results are read back through Status, Root and
            // Container.
            LoadXmlFile(xmlFilePath);
        }
    }

    public class ViewModelTests
    {
        [Fact]
        public async Task FolderScanReadsSubFoldersAndFilesAndReportsWhatItCannotRead()
        {
            string dir = TestProjectFiles.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "Properties"));
            File.WriteAllText(Path.Combine(dir, "Properties", "AssemblyInfo.cs"), "");
            // Empty files are enough, since the scan only lists names and nests folders.
            File.WriteAllText(Path.Combine(dir, "app.csproj"), "");
            var status = new ObjectStatus();

            var root = await iFolder.ScanRootFolder(dir, status);

            Assert.Equal(Path.GetFileName(dir), root.Name);
            // The sub-folder is expected to come before the file at the same level.
            Assert.Equal(new[] { "Properties", "app.csproj" }, root.Children.Select(c => c.Name));
            var properties = Assert.IsType<iFolder>(root.Children[0]);
            Assert.Equal("AssemblyInfo.cs", properties.Children.Single().Name);
            Assert.False(status.HasErrors);

            // A missing root gives null and writes an error into the same status, which had no
            // errors before this call.
            Assert.Null(await iFolder.ScanRootFolder(Path.Combine(dir, "missing"), status));
            Assert.True(status.HasErrors);
        }

        [Fact]
        public void StatusPanelFiltersMessagesByKindHearsNewOnesResetsAndShowsBusy()
        {
            var status = new ObjectStatus();
            var vm = new ObjectStatusVM(status);
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            status.AddError("e");
            status.AddWarning("w");
            status.AddSuccess("s");
            Assert.Contains("StatusMessages", changed);
            Assert.Equal(3, vm.StatusMessages.Count);

            // With errors and successes switched off, only the warning "w" stays visible.
            vm.IncludeErrors = false;
            vm.IncludeSuccess = false;
            Assert.Equal(new[] { "w" }, vm.StatusMessages.Select(m => m.Message));

            // Saving before ExcludeAllMessages is what lets RestoreMessageFilter bring back the
            // warnings-only view, and restoring must raise StatusMessages again.
            vm.SaveMessageFilter();
            vm.ExcludeAllMessages();
            Assert.Empty(vm.StatusMessages);
            changed.Clear();
            vm.RestoreMessageFilter();
            Assert.Contains("StatusMessages", changed);
            Assert.Equal(new[] { "w" }, vm.StatusMessages.Select(m => m.Message));

            // IsBusy goes through to the shared status: true sets running and false sets
            // initialized.
            vm.IsBusy = true;
            Assert.Equal(ObjectTaskStatus.running, status.Status);
            vm.IsBusy = false;
            Assert.Equal(ObjectTaskStatus.initialized, status.Status);

            // Reset empties the underlying message list as well as the filtered view.
            vm.ResetCommand.Execute(null);
            Assert.Empty(status.MessageList);
            Assert.Empty(vm.StatusMessages);
        }

        [Fact]
        public void OpenedXmlFileBecomesATreeAndItsExportReadsBackTheSame()
        {
            string path = Path.Combine(TestProjectFiles.NewFolder(), "doc.xml");
            // The escaped &amp; and &lt; and the root's version attribute test unescaping and how
            // attributes are kept.
            File.WriteAllText(path, "<root version=\"1\"><item id=\"a\">Tom &amp; Jerry</item><name>x &lt; y</name></root>");
            var vm = new XmlExplorerVM();

            vm.Open(path);

            Assert.Equal("File parse ok (" + path + ")", vm.Status.StatusMessages.Single().Message);
            Assert.Equal("root", vm.Root.Node.Name);
            // The item has an id attribute, so its text is expected under a Value child.
            Assert.Equal("Tom & Jerry", vm.Container.PropertyBag["item"].Children["Value"].ValueAsString);

            XElement exported = vm.Container.ToXmlElement();
            Assert.NotNull(exported);
            // Parsing the export again and exporting that must give the same XML string.
            var reread = PropertyBagContainer.ParseXml(exported, true);
            Assert.Equal(exported.ToString(), reread.ToXmlElement().ToString());
            Assert.Equal("x < y", reread.PropertyBag["name"].ValueAsString);
            // Root attributes are held under the _xmlDocAttributes entry.
            Assert.Equal("1", reread.PropertyBag[PropertyBag._xmlDocAttributes].Children["version"].ValueAsString);
        }

        [Fact]
        public void OpeningAMissingOrBrokenXmlFileGivesAnErrorMessage()
        {
            string dir = TestProjectFiles.NewFolder();
            var vm = new XmlExplorerVM();

            vm.Open(Path.Combine(dir, "missing.xml"));
            Assert.StartsWith("File not found", vm.Status.StatusObject.ErrorMessages.Single().Message);

            string broken = Path.Combine(dir, "broken.xml");
            // Mismatched tags make the file unparsable.
            File.WriteAllText(broken, "<root><item></root>");
            vm.Open(broken);
            // A failed parse gives one error, puts the status in inError and leaves no container.
            Assert.Single(vm.Status.StatusObject.ErrorMessages);
            Assert.Equal(ObjectTaskStatus.inError, vm.Status.StatusObject.Status);
            Assert.Null(vm.Container);
        }
    }
}
