// Stand-in for Microsoft.Maui.ApplicationModel.AppInfo (MAUI Essentials): the app's version is the version of
// the program that runs it (major.minor.build), its build number the revision.
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel;

public interface IAppInfo
{
    string VersionString { get; }
    string BuildString { get; }
    string PackageName { get; }
}

public static class AppInfo
{
    public static IAppInfo Current { get; } = new ProgramAppInfo();

    sealed class ProgramAppInfo : IAppInfo
    {
        /// <summary>
        /// Taken from the assembly; MAUI reads the app package.
        /// </summary>
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version ?? new Version(1, 0, 0, 0);

        public string VersionString => $"{Version.Major}.{Version.Minor}.{Math.Max(Version.Build, 0)}";

        public string BuildString => Math.Max(Version.Revision, 0).ToString();

        public string PackageName => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Name ?? string.Empty;
    }
}
