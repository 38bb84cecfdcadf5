/*
 * Adds to the updater manifest the executable file the launcher starts.
 */
using ValleNo.AppUpdater.Definitions;

namespace ValleNo.AppLauncher.WPF.Definitions
{
    public interface IWPFLauncherManifest : IManifest
    {
        string WPFLauncherExe { get; set; }
    }
}
