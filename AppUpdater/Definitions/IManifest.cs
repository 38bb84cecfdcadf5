/*
 * Defines the contract that every manifest type gives the updater: a version string.
 */
namespace ValleNo.AppUpdater.Definitions
{
    public interface IManifest
    {
        string Version { get; set; }
    }
}
