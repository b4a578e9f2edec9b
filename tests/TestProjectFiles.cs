using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Build.Locator;
using dorsato.ToolBox;

namespace iBuildNavigator.Tests
{
    /// <summary>
    /// Writes the project files the tests load, and waits for the trees iProject rebuilds in the
    /// background.
    /// </summary>
    static class TestProjectFiles
    {
        // MSBuild must be registered before any test method that names an MSBuild type is compiled.
        [ModuleInitializer]
        internal static void RegisterMSBuild()
        {
            if (!MSBuildLocator.IsRegistered) MSBuildLocator.RegisterDefaults();
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ibn-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A project with a property group (Greeting set twice), a conditioned property, an item
        /// group with metadata, an item definition and an import of a .props file that adds two items.
        /// </summary>
        public static string WriteSampleProject(string dir)
        {
            File.WriteAllText(Path.Combine(dir, "shared.props"),
@"<Project>
  <ItemGroup>
    <Compile Include=""Imported.cs"" />
    <Content Include=""logo.png"" />
  </ItemGroup>
</Project>");
            string path = Path.Combine(dir, "sample.csproj");
            File.WriteAllText(path,
@"<Project>
  <PropertyGroup>
    <Greeting>Hello</Greeting>
    <Greeting>$(Greeting) world</Greeting>
  </PropertyGroup>
  <PropertyGroup Condition=""'$(Configuration)' == 'Debug'"">
    <Optimize>false</Optimize>
  </PropertyGroup>
  <ItemDefinitionGroup>
    <Compile>
      <Visible>true</Visible>
    </Compile>
  </ItemDefinitionGroup>
  <Import Project=""shared.props"" />
  <ItemGroup>
    <Compile Include=""Program.cs"">
      <Link>Main.cs</Link>
    </Compile>
    <None Include=""readme.txt"" />
  </ItemGroup>
</Project>");
            return path;
        }

        public static void WaitFor(Func<bool> condition)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The value of the first node named <paramref name="name"/> in a bag tree.
        /// </summary>
        public static string ValueOf(PropertyBag bag, string name)
        {
            var root = new ObjProperty("root") { Value = bag };
            var node = root.SearchList(name, null).FirstOrDefault(p => p.Name == name);
            return node == null ? null : node.ValueAsString;
        }
    }

    /// <summary>
    /// Runs posted work on the pool and keeps the first exception it throws.
    /// </summary>
    class ExceptionRecordingContext : SynchronizationContext
    {
        public Exception Error;

        public override void Post(SendOrPostCallback d, object state)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { d(state); }
                catch (Exception ex) { Interlocked.CompareExchange(ref Error, ex, null); }
            });
        }
    }
}
