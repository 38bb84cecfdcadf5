/*
 * Brings a local install up to a published release: it reads the installed XML manifest, fetches
 * the published one, and only when that version is higher unpacks the release archive into the
 * runtime folder, then saves the new manifest.
 */
using ValleNo.AppUpdater.Definitions;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Xml.Serialization;

namespace ValleNo.AppUpdater
{
    public class Updater
    {
        private string manifestPath;
        private string runtimePath;
        private string manifestUrl;
        private string updateUrl;

        public Updater(string manifestPath, string runtimePath, string manifestUrl, string updateUrl)
        {
            this.manifestPath = manifestPath;
            this.runtimePath = runtimePath;
            this.manifestUrl = manifestUrl;
            this.updateUrl = updateUrl;
        }

        public T GetLatestVersion<T>() where T : IManifest
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            T Read(byte[] xml) => (T)serializer.Deserialize(new MemoryStream(xml));
            // With no local manifest, installed stays at default, so any reachable release gets
            // installed.
            T installed = File.Exists(manifestPath) ? Read(File.ReadAllBytes(manifestPath)) : default(T);
            WebClient client = new WebClient();
            byte[] data;
            try
            {
                data = client.DownloadData(manifestUrl);
            }
            catch (WebException)
            {
                // Offline: run what is installed.
                return installed;
            }

            T latest = Read(data);
            // System.Version compares its parts as numbers, so 1.10 counts as newer than 1.9 even
            // though it sorts lower as text.
            if (installed != null && new Version(latest.Version) <= new Version(installed.Version))
            {
                return installed;
            }

            // Entry by entry: ExtractToDirectory cannot overwrite.
            foreach (ZipArchiveEntry entry in new ZipArchive(new MemoryStream(client.DownloadData(updateUrl))).Entries)
            {
                string path = Path.Combine(runtimePath, entry.FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Entries with an empty Name are folders, which the line above has already
                // created.
                if (entry.Name.Length > 0)
                {
                    entry.ExtractToFile(path, true);
                }
            }

            // The manifest is written last and as the downloaded bytes, so a failed extraction
            // leaves the old manifest in place and the next call tries again.
            File.WriteAllBytes(manifestPath, data);
            return latest;
        }
    }
}
