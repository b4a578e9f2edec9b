using System;
using System.Reflection;

namespace dorsato.assemblyInfo
{
    /// <summary>
    /// Version, build date and copyright of the program's entry assembly.
    /// </summary>
    public static class ApplicationVersionInfo
    {
        static Assembly EntryAssembly
        {
            get { return Assembly.GetEntryAssembly(); }
        }

        public static string LongVersionString
        {
            get { return EntryAssembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The date a 1.0.* version encodes: build = days since 2000-01-01, revision = seconds
        /// since midnight / 2.
        /// </summary>
        public static DateTime BuildDateOfAsteriskVersion()
        {
            Version version = EntryAssembly.GetName().Version;
            return new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
        }

        public static string GetCopyright()
        {
            var attribute = EntryAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
            return attribute == null ? "" : attribute.Copyright;
        }
    }
}
