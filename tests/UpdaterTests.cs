/*
 * Runs the updater end to end in a fresh temporary folder for each test, passing local file paths
 * as the manifest and archive URLs. Publish builds a release whose App.exe holds its version text,
 * zips it and writes the matching manifest, and Check runs one update pass.
 */
using ValleNo.AppLauncher.WPF.Definitions;
using ValleNo.AppUpdater;
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace ValleNo.AppLauncher.WPF.Tests
{
    public class AppManifest : IWPFLauncherManifest
    {
        public string Version { get; set; }
        public string WPFLauncherExe { get; set; }
    }

    public class UpdaterTests
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private string At(string name) => Path.Combine(root, name);

        private void Publish(string version)
        {
            Directory.CreateDirectory(At(version + "/lib"));
            File.WriteAllText(At(version + "/lib/App.exe"), version);
            // CreateFromDirectory will not overwrite an existing zip, and File.Delete does nothing
            // when the file is absent.
            File.Delete(At("app.zip"));
            ZipFile.CreateFromDirectory(At(version), At("app.zip"));
            // The root element matches the AppManifest class name, which XmlSerializer expects by
            // default.
            File.WriteAllText(At("latest.xml"), $"<AppManifest><Version>{version}</Version></AppManifest>");
        }

        private AppManifest Check() => new Updater(At("installed.xml"), At("runtime"), At("latest.xml"), At("app.zip")).GetLatestVersion<AppManifest>();

        [Fact]
        public void InstallsThenReplacesWithNewerVersion()
        {
            Publish("1.9");
            Check();
            // 1.10 must beat 1.9 numerically, and App.exe must be overwritten in place.
            Publish("1.10");
            Assert.Equal("1.10", Check().Version);
            Assert.Equal("1.10", File.ReadAllText(At("runtime/lib/App.exe")));
        }

        [Fact]
        public void ReturnsInstalledManifestWhenNotNewerOrOffline()
        {
            Assert.Null(Check());
            Publish("1.10");
            Check();
            // With the zip gone, the same-version and older checks pass only because the archive
            // is never downloaded.
            File.Delete(At("app.zip"));
            Assert.Equal("1.10", Check().Version);
            Publish("1.9");
            File.Delete(At("app.zip"));
            Assert.Equal("1.10", Check().Version);
            // A missing manifest raises a WebException, which the updater treats as being offline.
            File.Delete(At("latest.xml"));
            Assert.Equal("1.10", Check().Version);
        }
    }
}
