using System.Runtime.CompilerServices;
using Microsoft.Build.Locator;

namespace iBuildNavigator
{
    /// <summary>
    /// Registers the installed .NET SDK's MSBuild once, when this assembly loads, before any
    /// MSBuild type (App's static fields create an iProject).
    /// </summary>
    internal static class MSBuildRegistration
    {
        [ModuleInitializer]
        internal static void Register()
        {
            if (!MSBuildLocator.IsRegistered) MSBuildLocator.RegisterDefaults();
        }
    }
}
