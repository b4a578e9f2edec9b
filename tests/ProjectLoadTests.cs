using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using dorsato.root;

namespace iBuildNavigator.Tests
{
    public class ProjectLoadTests
    {
        [Fact]
        public async Task LoadedProjectListsSortedItemTypesWithTheirItemsAndMetadata()
        {
            string path = TestProjectFiles.WriteSampleProject(TestProjectFiles.NewFolder());
            var status = new ObjectStatus();
            var msbProject = await iProject.GetMSBuildProject(path, iProject.DefaultProjectCollection, status);
            Assert.NotNull(msbProject);

            var project = new iProject();
            project.MsBuildProject = msbProject;

            Assert.Equal(new[] { "Compile", "None" }, project.ItemTypeList.Select(t => t.Name));
            var compile = project.ItemTypeList[0].ProjectItems;
            Assert.Equal(new[] { "Imported.cs", "Program.cs" }, compile.Select(i => i.EvaluatedName).OrderBy(n => n));

            var program = compile.Single(i => i.EvaluatedName == "Program.cs");
            Assert.Equal("False", TestProjectFiles.ValueOf(program.ItemPropertyBag, "IsImported"));
            Assert.Equal("Main.cs", TestProjectFiles.ValueOf(program.ItemPropertyBag, "EvaluatedValue"));

            Assert.Equal(new[] { "Program.cs", "readme.txt" }, project.ItemTypeList.ItemsNotImported.Select(i => i.EvaluatedName));
        }

        [Fact]
        public async Task ProjectThatMSBuildRefusesGivesNullAndTheErrorInTheStatus()
        {
            string path = Path.Combine(TestProjectFiles.NewFolder(), "broken.csproj");
            File.WriteAllText(path, "<Project><PropertyGroup></Project>");
            var status = new ObjectStatus();

            var msbProject = await iProject.GetMSBuildProject(path, iProject.DefaultProjectCollection, status);

            Assert.Null(msbProject);
            Assert.True(status.HasErrors);
            Assert.Contains("broken.csproj", status.ErrorMessages[0].Message);
        }
    }
}
