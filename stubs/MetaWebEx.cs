// Working replacement of the maker's MetaWebEx library: the updater of the CaptureBackend component, with
// only the members that CaptureBackendUpdater calls. An update is a zip of the component's files with
// MetaWebExInterface.dll at its root; the version of that assembly is the update's interface version.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;

using BelsaTra.Utils;

namespace MetaWebEx
{
    public class MetaWebExUpdater
    {
        const string InterfaceAssemblyName = "MetaWebExInterface.dll";

        readonly string _installFolder;
        readonly string _tmpFolder;
        readonly string _downloadFolder;
        readonly Version _minRequiredInterfaceVersion;

        public MetaWebExUpdater(string commonAppDataPath, string countryCode, string tmpFolder, string minRequiredInterfaceVersion)
        {
            _installFolder               = commonAppDataPath;
            _tmpFolder                   = tmpFolder;
            _downloadFolder              = Path.Combine(tmpFolder, "Downloaded");
            _minRequiredInterfaceVersion = new Version(minRequiredInterfaceVersion);
        }

        public bool DownloadUpdate(string updateUrl, string proxy, ref string interfaceVersion)
        {
            Logger.Instance().WriteLog(LogLevels.Debug, "MetaWebExUpdater::DownloadUpdate() - begin");

            bool isDownloaded = false;
            string zipPath      = Path.Combine(_tmpFolder, "Update.zip");
            string unpackFolder = Path.Combine(_tmpFolder, "Unpacked");
            try
            {
                Directory.CreateDirectory(_tmpFolder);
                using (WebClient client = new WebClient())
                {
                    if (!string.IsNullOrEmpty(proxy))
                        client.Proxy = new WebProxy(proxy);

                    client.DownloadFile(updateUrl, zipPath);
                }

                DeleteFolder(unpackFolder);
                ZipFile.ExtractToDirectory(zipPath, unpackFolder);

                Version version = GetInterfaceVersion(unpackFolder);
                if (version == null)
                    throw new FileNotFoundException("the update holds no " + InterfaceAssemblyName);

                string installedVersion = string.Empty;
                if (version >= _minRequiredInterfaceVersion && (!CheckInstalledUpdate(ref installedVersion) || version > new Version(installedVersion)))
                {
                    DeleteFolder(_downloadFolder);
                    Directory.Move(unpackFolder, _downloadFolder);
                    interfaceVersion = version.ToString();
                    isDownloaded = true;
                }
                else
                {
                    Logger.Instance().WriteLog(LogLevels.Info, "MetaWebExUpdater::DownloadUpdate() - version " + version + " is not needed.");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "MetaWebExUpdater::DownloadUpdate() - failed to download " + updateUrl + ": " + ex.Message);
            }
            finally
            {
                DeleteFolder(unpackFolder);
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
            }

            Logger.Instance().WriteLog(LogLevels.Debug, "MetaWebExUpdater::DownloadUpdate() - end");

            return isDownloaded;
        }

        public bool CheckDownloadedUpdate(ref string interfaceVersion)
        {
            return CheckUpdate(_downloadFolder, ref interfaceVersion);
        }

        public bool CheckInstalledUpdate(ref string interfaceVersion)
        {
            return CheckUpdate(_installFolder, ref interfaceVersion);
        }

        public bool InstallUpdate(ref string interfaceVersion)
        {
            Logger.Instance().WriteLog(LogLevels.Debug, "MetaWebExUpdater::InstallUpdate() - begin");

            string downloadedVersion = string.Empty;
            if (!CheckDownloadedUpdate(ref downloadedVersion))
                return false;

            try
            {
                foreach (string file in Directory.GetFiles(_downloadFolder, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(_installFolder, file.Substring(_downloadFolder.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
                DeleteFolder(_downloadFolder);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.Error, "MetaWebExUpdater::InstallUpdate() - failed to install into " + _installFolder + ": " + ex.Message);
                return false;
            }

            interfaceVersion = downloadedVersion;

            Logger.Instance().WriteLog(LogLevels.Debug, "MetaWebExUpdater::InstallUpdate() - end");

            return true;
        }

        // true, with the version, when the folder holds an interface assembly of at least the minimum version
        bool CheckUpdate(string folder, ref string interfaceVersion)
        {
            Version version = GetInterfaceVersion(folder);
            if (version == null || version < _minRequiredInterfaceVersion)
                return false;

            interfaceVersion = version.ToString();
            return true;
        }

        static Version GetInterfaceVersion(string folder)
        {
            string assemblyPath = Path.Combine(folder, InterfaceAssemblyName);
            return File.Exists(assemblyPath) ? AssemblyName.GetAssemblyName(assemblyPath).Version : null;
        }

        static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}
