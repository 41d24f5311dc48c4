/*
 * Exercises TormeraUpdater end to end against a private temp root. The constructor points the
 * app-data folder, the temp folder and the capture backend update URL into that root and clears
 * the shared CaptureBackendVersion before calling Init. PublishUpdate then swaps the zip at that
 * URL for one holding a MetaWebExInterface.dll of a chosen version. Each test calls InstallUpdates
 * or the background download pair and checks the installed file, the version recorded on
 * TormeraInfo.Instance, and listener notifications.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

using ManagedInterfaces;
using TormeraComponents;
using Xunit;

namespace VelraTix.Tests
{
    // through TormeraUpdater as Main joins it, with the settings pointed at a temp folder and a file URL
    public class UpdaterTests : IDisposable
    {
        readonly string _root = Path.Combine(Path.GetTempPath(), "VelraTixTests_" + Guid.NewGuid().ToString("N"));
        readonly TormeraConfig.TormeraConfig _config = new TormeraConfig.TormeraConfig();
        readonly TormeraUpdater _updater = new TormeraUpdater();

        public UpdaterTests()
        {
            // All paths live under _root, so tests running in separate instances never share
            // files.
            _config.getCommonConfig().CommonAppDataPath = Path.Combine(_root, "AppData");
            _config.getCommonConfig().TempFolder = Path.Combine(_root, "Temp");
            _config.getCaptureBackendConfig().UpdateUrl = new Uri(Path.Combine(_root, "update.zip")).AbsoluteUri;
            // TormeraInfo.Instance is shared across tests, so it is reset to null here to keep one
            // test's recorded version from leaking into the next.
            TormeraInfo.Instance.CaptureBackendVersion = null;
            _updater.Init(_config);
        }

        public void Dispose()
        {
            // Recursive delete removes the app data, the temp folder and the published zip
            // together.
            Directory.Delete(_root, true);
        }

        // the update package on the "server": a zip with a MetaWebExInterface.dll of that version
        void PublishUpdate(string version)
        {
            string folder = Path.Combine(_root, "package");
            Directory.CreateDirectory(folder);
            AssemblyName name = new AssemblyName("MetaWebExInterface") { Version = new Version(version) };
            // The assembly is empty; only its manifest version matters, which
            // AssemblyName.GetAssemblyName reads back in the assertions.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            // The module must be given the dll file name for Save to write MetaWebExInterface.dll
            // into the folder.
            builder.DefineDynamicModule("MetaWebExInterface", "MetaWebExInterface.dll");
            builder.Save("MetaWebExInterface.dll");
            // ZipFile.CreateFromDirectory throws if the target exists, so the previous package is
            // removed first; File.Delete ignores a missing file.
            File.Delete(Path.Combine(_root, "update.zip"));
            ZipFile.CreateFromDirectory(folder, Path.Combine(_root, "update.zip"));
            Directory.Delete(folder, true);
        }

        string InstalledInterface()
        {
            return _updater.GetInstalledAssemblyPath("MetaWebExInterface");
        }

        [Fact]
        public void InstallsTheUpdateAtStart()
        {
            PublishUpdate("3.1.38801.0");

            _updater.InstallUpdates(false);

            Assert.Equal(Path.Combine(_root, "AppData", "CaptureBackend", "MetaWebExInterface.dll"), InstalledInterface());
            Assert.Equal(new Version(3, 1, 38801, 0), AssemblyName.GetAssemblyName(InstalledInterface()).Version);
            Assert.Equal("3.1.38801.0", TormeraInfo.Instance.CaptureBackendVersion);
            // A component that was never installed is expected to come back as an empty string,
            // not null.
            Assert.Equal("", _updater.GetInstalledAssemblyPath("CaptureEngine"));
        }

        class Listener : TormeraUpdaterListener
        {
            public string Downloaded;
            /// <summary>
            /// The callback may run on the downloader's thread; this event hands the signal to the
            /// waiting test thread.
            /// </summary>
            public readonly ManualResetEvent Notified = new ManualResetEvent(false);

            public void OnUpdateDownloaded(string componentName, string componentVersion)
            {
                Downloaded = componentName + " " + componentVersion;
                Notified.Set();
            }
        }

        [Fact]
        public void DownloadsANewerUpdateInTheBackground()
        {
            PublishUpdate("3.1.38801.0");
            _updater.InstallUpdates(false);
            PublishUpdate("3.1.38802.0");
            Listener listener = new Listener();
            _updater.AddListener(listener);

            _updater.StartDownloadingUpdates();
            // WaitOne returns false on the 30-second timeout; the result is asserted only after
            // StopDownloadingUpdates, so the downloader is stopped either way.
            bool notified = listener.Notified.WaitOne(TimeSpan.FromSeconds(30));
            _updater.StopDownloadingUpdates();

            Assert.True(notified);
            Assert.Equal("CaptureBackend 3.1.38802.0", listener.Downloaded);
            // A background download is expected to leave the installed version unchanged.
            Assert.Equal("3.1.38801.0", TormeraInfo.Instance.CaptureBackendVersion);
        }

        [Fact]
        public void KeepsWhatIsInstalledWhenAnUpdateCannotBeHad()
        {
            PublishUpdate("3.1.38799.0");
            _updater.InstallUpdates(false);
            // With the 3.1.38799.0 package, nothing is expected to be installed and the version is
            // recorded as empty.
            Assert.False(File.Exists(InstalledInterface()));
            Assert.Equal("", TormeraInfo.Instance.CaptureBackendVersion);

            PublishUpdate("3.1.38801.0");
            _updater.InstallUpdates(false);
            string updateUrl = _config.getCaptureBackendConfig().UpdateUrl;
            // The URL is saved first so it can be restored after pointing it at a file that does
            // not exist.
            _config.getCaptureBackendConfig().UpdateUrl = new Uri(Path.Combine(_root, "missing.zip")).AbsoluteUri;
            _updater.InstallUpdates(true);
            Assert.Equal("3.1.38801.0", TormeraInfo.Instance.CaptureBackendVersion);

            PublishUpdate("3.1.38802.0");
            _config.getCaptureBackendConfig().UpdateUrl = updateUrl;
            _config.getCaptureBackendConfig().UpdateEnabled = false;
            _updater.InstallUpdates(true);
            Assert.Equal("3.1.38801.0", TormeraInfo.Instance.CaptureBackendVersion);
            Assert.Equal(new Version(3, 1, 38801, 0), AssemblyName.GetAssemblyName(InstalledInterface()).Version);
            // With updates disabled, no download folder is expected under Temp.
            Assert.False(Directory.Exists(Path.Combine(_root, "Temp", "CaptureBackend", "Downloaded")));
        }
    }
}
