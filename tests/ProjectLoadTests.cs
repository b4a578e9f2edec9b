/*
 * Loads a sample project, written by TestProjectFiles, once in a shared fixture and checks what
 * iProject builds from it: sorted item types, the items not imported, the project tree, the item
 * definitions, the sorted properties, search, selection and XML export. Two further tests switch
 * projects rapidly and then clear the project, and load a malformed file.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using dorsato.root;

namespace iBuildNavigator.Tests
{
    /// <summary>
    /// The sample project loaded once, as the program loads it, with every background tree built.
    /// </summary>
    public class SampleProjectFixture
    {
        /// <summary>
        /// A single iProject serves every test in the class. Tests that set filters or a selection
        /// change its view models for the tests that follow.
        /// </summary>
        public readonly iProject Project = new iProject();

        public SampleProjectFixture()
        {
            string path = TestProjectFiles.WriteSampleProject(TestProjectFiles.NewFolder());
            // Result blocks until MSBuild has evaluated the file.
            var msbProject = iProject.GetMSBuildProject(path, iProject.DefaultProjectCollection, new ObjectStatus()).Result;
            Project.MsBuildProject = msbProject;
            // The trees are built in the background after MsBuildProject is set, so the fixture
            // polls until every container exists and the flat list holds its two items.
            TestProjectFiles.WaitFor(() => Project.ProjectTreePropertyBagVm.Container != null
                && Project.ProjectTreeItemDefinitionPropertyBagVm.Container != null
                && Project.ItemsNotImportedTreePropertyBagVm.Container != null
                && Project.ItemsNotImportedFlatList.Count == 2);
        }
    }

    public class ProjectLoadTests : IClassFixture<SampleProjectFixture>
    {
        private readonly iProject _project;

        public ProjectLoadTests(SampleProjectFixture fixture)
        {
            _project = fixture.Project;
        }

        [Fact]
        public void ItemTypesComeSortedWithTheirItemsIncludesAndMetadata()
        {
            // Item types come sorted by name.
            Assert.Equal(new[] { "Compile", "Content", "None" }, _project.ItemTypeList.Select(t => t.Name));
            var compile = _project.ItemTypeList[0].ProjectItems;
            // Imported.cs comes from an imported file and Program.cs from the project itself, so
            // both sit under Compile. Their order is not fixed, so the names are sorted before
            // comparing.
            Assert.Equal(new[] { "Imported.cs", "Program.cs" }, compile.Select(i => i.EvaluatedName).OrderBy(n => n));

            var program = compile.Single(i => i.EvaluatedName == "Program.cs");
            Assert.Equal("Program.cs", TestProjectFiles.ValueOf(program.ItemPropertyBag, "UnevaluatedInclude"));
            // IsImported is read back as the text False.
            Assert.Equal("False", TestProjectFiles.ValueOf(program.ItemPropertyBag, "IsImported"));
            var metadata = program.ItemPropertyBag["Metadata"].Children;
            // Each metadata entry is rendered as Name=EvaluatedValue and sorted before comparing.
            Assert.Equal(new[] { "Link=Main.cs", "Visible=true" },
                metadata.Select(m => m.Children["Name"].ValueAsString + "=" + m.Children["EvaluatedValue"].ValueAsString).OrderBy(s => s));
        }

        [Fact]
        public void ItemsNotImportedLeaveOutTheImportedOnes()
        {
            // ItemsNotImported keeps a fixed order, but the flat list is sorted first because its
            // order is not fixed.
            Assert.Equal(new[] { "Program.cs", "readme.txt" }, _project.ItemTypeList.ItemsNotImported.Select(i => i.EvaluatedName));
            Assert.Equal(new[] { "Program.cs", "readme.txt" }, _project.ItemsNotImportedFlatList.Select(i => i.EvaluatedName).OrderBy(n => n));

            // The tree has a node only for the types that have items written in the file.
            var root = _project.ItemsNotImportedTreePropertyBagVm.Root;
            Assert.Equal(new[] { "Compile", "None" }, root.Children.Select(c => c.Node.Name));
            // The imported Imported.cs is absent under Compile.
            Assert.Equal(new[] { "Program.cs" }, root.Children[0].Children.Select(c => c.Node.Name));
        }

        [Fact]
        public void ProjectTreeGoesFromFileToItemTypesToItemsToTheirBags()
        {
            var vm = _project.ProjectTreePropertyBagVm;
            // The tree's root node is named after the project file.
            Assert.Equal("sample.csproj", vm.Root.Node.Name);
            var compile = vm.Root.Children.Single(c => c.Node.Name == "Compile");

            // Setting SelectedItem also marks the node as selected.
            vm.SelectedItem = compile;
            Assert.True(compile.IsSelected);
            Assert.Equal(new[] { "Imported.cs", "Program.cs" }, vm.SelectedItem.Children.Select(c => c.Node.Name).OrderBy(n => n));

            var program = compile.Children.Single(c => c.Node.Name == "Program.cs");
            // An item node is a container whose children are the entries of its bag.
            Assert.True(program.IsContainer);
            Assert.Contains(program.Children, c => c.Node.Name == "EvaluatedInclude" && c.Node.ValueAsString == "Program.cs");
        }

        [Fact]
        public void ItemDefinitionsAndConditionedPropertiesFormTheDefinitionTree()
        {
            var definition = _project.ItemDefinitionList.Single();
            Assert.Equal("Compile", definition.Key);
            // The Compile definition evaluates to true.
            Assert.Equal("true", TestProjectFiles.ValueOf(definition.ItemPropertyBag, "EvaluatedValue"));

            var root = _project.ProjectTreeItemDefinitionPropertyBagVm.Root;
            // The definition tree lists the item definitions first, then a ConditionedProperties
            // node.
            Assert.Equal(new[] { "Compile", "ConditionedProperties" }, root.Children.Select(c => c.Node.Name));
            var configuration = root.Children[1].Children.Single();
            Assert.Equal("Configuration", configuration.Node.Name);
            // Configuration is conditioned on the value Debug only.
            Assert.Equal(new[] { "Debug" }, configuration.Children.Select(c => c.Node.ValueAsString));
        }

        [Fact]
        public void PropertiesAreSortedByNameWithTheirEvaluatedValueAndBag()
        {
            var names = _project.ProjectProperties.Select(p => p.Name).ToList();
            // The list must equal a sorted copy of itself.
            Assert.Equal(names.OrderBy(n => n), names);

            var greeting = _project.ProjectProperties.Single(p => p.Name == "Greeting");
            Assert.Equal("Hello world", greeting.EvaluatedValue);
            var bag = greeting.ItemPropertyBag;
            // UnevaluatedValue keeps the $(Greeting) reference, and Predecessor holds the earlier
            // Greeting value Hello.
            Assert.Equal("$(Greeting) world", bag["UnevaluatedValue"].ValueAsString);
            Assert.Equal("False", bag["IsImported"].ValueAsString);
            Assert.Equal("Hello", bag["Predecessor"].Children["EvaluatedValue"].ValueAsString);
            // The view model's root wraps the same container, so its first node's children are
            // this very bag.
            Assert.Same(bag, greeting.ItemPropertyBagVm.Root.Node.Children[0].Children);
        }

        [Fact]
        public void SearchFindsNodesByNameAndValueAndSelectingAHitExpandsItsParents()
        {
            var vm = _project.ProjectTreePropertyBagVm;
            // The name and value filters combine, both case-insensitive, leaving one hit.
            vm.FilterName = "unevaluated";
            vm.FilterValue = "PROGRAM";
            var hit = Assert.Single(vm.FilteredItems);
            Assert.Equal("UnevaluatedInclude", hit.Name);

            vm.FilterValue = "";
            // With only the name filter set, there are four UnevaluatedInclude hits.
            Assert.Equal(4, vm.FilteredItems.Count(i => i.Name == "UnevaluatedInclude"));
            vm.FilterName = "";
            // With both filters empty, FilteredItems is null rather than an empty list.
            Assert.Null(vm.FilteredItems);

            // A leaf hit selects its parent item node instead of itself; selecting must leave
            // every ancestor expanded.
            var found = vm.FindItem(hit, true);
            vm.SelectedItem = found.IsContainer ? found : found.ParentItem;
            Assert.Equal("Program.cs", vm.SelectedItem.Node.Name);
            for (var parent = vm.SelectedItem.ParentItem; parent != null; parent = parent.ParentItem)
                Assert.True(parent.IsExpanded);
        }

        [Fact]
        public void ProjectTreeExportsToXml()
        {
            // Item names such as Properties\AssemblyInfo.cs are not XML names.
            var exported = _project.ProjectTreePropertyBagVm.Container.ToXmlElement();
            // The export does not return null despite such names, and the root keeps the project
            // file's name.
            Assert.NotNull(exported);
            Assert.Equal("sample.csproj", exported.Name.LocalName);
        }

        [Fact]
        public void ProjectsSwitchedInQuickSuccessionThenClearedLeaveEmptyTreesAndTheListsAlreadyRead()
        {
            // The rebuilds are async void: as on the window's thread, their exceptions reach the
            // context they started on.
            var context = new ExceptionRecordingContext();
            // ExceptionRecordingContext keeps the first exception posted to it, which the test
            // checks is null at the end.
            SynchronizationContext.SetSynchronizationContext(context);
            var project = new iProject();
            // Ten projects are evaluated up front, each in its own folder, so that the assignments
            // below follow each other at once.
            var loaded = Enumerable.Range(0, 10).Select(i => iProject.GetMSBuildProject(
                TestProjectFiles.WriteSampleProject(TestProjectFiles.NewFolder()), iProject.DefaultProjectCollection, null).Result).ToList();
            // The rebuilds overlap, and only the last project's lists and trees must be left in
            // place.
            foreach (var msbProject in loaded) project.MsBuildProject = msbProject;
            TestProjectFiles.WaitFor(() => project.ItemsNotImportedFlatList.Count == 2
                && project.ProjectTreeItemDefinitionPropertyBagVm.Root != null
                && project.ProjectTreeItemDefinitionPropertyBagVm.Root.Children.Count == 2);
            // Keeps a reference to the list as it stands before clearing.
            var read = project.ItemsNotImportedFlatList;

            project.MsBuildProject = null;

            // After clearing, the definition tree keeps a single child.
            TestProjectFiles.WaitFor(() => project.ItemsNotImportedFlatList.Count == 0
                && project.ProjectTreeItemDefinitionPropertyBagVm.Root.Children.Count == 1);
            Assert.Null(context.Error);
            Assert.Empty(project.ItemTypeList);
            // The list read before clearing still holds its two items, so it is a different object
            // from the project's now-empty list.
            Assert.Equal(new[] { "Program.cs", "readme.txt" }, read.Select(i => i.EvaluatedName).OrderBy(n => n));
        }

        [Fact]
        public async Task ProjectThatMSBuildRefusesGivesNullAndTheErrorInTheStatus()
        {
            string path = Path.Combine(TestProjectFiles.NewFolder(), "broken.csproj");
            // The unclosed PropertyGroup makes the file malformed XML.
            File.WriteAllText(path, "<Project><PropertyGroup></Project>");
            var status = new ObjectStatus();

            // GetMSBuildProject does not throw here: it returns null and writes an error naming
            // the file into the status.
            var msbProject = await iProject.GetMSBuildProject(path, iProject.DefaultProjectCollection, status);

            Assert.Null(msbProject);
            Assert.True(status.HasErrors);
            Assert.Contains("broken.csproj", status.ErrorMessages[0].Message);
        }
    }
}
