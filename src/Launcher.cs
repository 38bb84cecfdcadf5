/*
 * Fetches the latest manifest through the updater, then runs the manifest's executable in a new
 * AppDomain based at the runtime path. The domain is unloaded when that program returns or throws.
 * The executable name is resolved under the runtime directory, and any path that escapes it is
 * rejected.
 */
using ValleNo.AppLauncher.WPF.Definitions;
using ValleNo.AppUpdater;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace ValleNo.AppLauncher.WPF
{
    public class Launcher
    {
        [STAThread]
        public static void Launch<T>(string manifestPath, string runtimePath, string manifestUrl, string updateUrl) where T : IWPFLauncherManifest
        {
            Launch<T>(manifestPath, runtimePath, manifestUrl, updateUrl, null);
        }

        [STAThread]
        public static void Launch<T>(string manifestPath, string runtimePath, string manifestUrl, string updateUrl, Window splashScreen) where T : IWPFLauncherManifest
        {
            Updater updater = new Updater(manifestPath, runtimePath, manifestUrl, updateUrl);

            // The fetch runs on a thread-pool thread and is blocked on through Result, so a
            // failure surfaces as an AggregateException.
            T manifest = Task.Run<T>(() => { return updater.GetLatestVersion<T>(); }).Result;

            if (manifest == null)
            {
                throw new NullReferenceException("Could not get a manifest.");
            }

            AppDomain launch = AppDomain.CreateDomain($"ValleNo.AppLauncher.WPF.Domain.{Guid.NewGuid()}", null, new AppDomainSetup { ApplicationBase = runtimePath });

            if (splashScreen != null)
            {
                // The splash screen is hidden first because ExecuteAssembly blocks until the
                // launched program's entry point returns.
                splashScreen.Hide();
            }

            try
            {
                launch.ExecuteAssembly(ResolveRuntimeFile(runtimePath, manifest.WPFLauncherExe));
            }
            finally
            {
                AppDomain.Unload(launch);
            }
        }

        private static string ResolveRuntimeFile(string runtimePath, string fileName)
        {
            // An empty runtime path falls back to the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(runtimePath) ? "." : runtimePath);
            // The trailing separator keeps a root like C:\app from matching C:\app2\x.exe in the
            // prefix check.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(Path.Combine(root, fileName));
            // GetFullPath collapses '..', so a name like ..\other.exe resolves outside root and
            // fails this case-insensitive check.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The manifest executable must be located inside the runtime path.");
            }

            return fullPath;
        }
    }
}
