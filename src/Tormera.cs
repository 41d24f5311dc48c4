/*
 * Periodically downloads and installs updates for one capture backend component, handing the
 * fetch, check and install work to a MetaWebExUpdater built from configuration. TormeraUpdater
 * runs a BackgroundWorker loop that waits 5 seconds, runs one download pass, then sleeps for the
 * rest of the hour, checking for cancellation once per second. A fresh download, or one already on
 * disk, is reported to registered listeners with the component name and version. Init must run
 * before downloads or installs, because CaptureBackendUpdater reads its config and creates its
 * MetaWebExUpdater there. The file also defines trace listeners: one sends buffered trace text to
 * log4net, and another turns assertion failures into exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

using TormeraComponents;
using TormeraComponents.Utils;

using ManagedInterfaces;

using MetaWebEx;

using BelsaTra.Utils;
using BelsaTra.BaseServices.DebugUtils;

namespace VelraTix
{   
    class TormeraUpdater
    {
        /// <summary>
        /// Length of one whole loop cycle. The initial delay is taken out of it, so a cycle lasts
        /// 3600 seconds plus the time the download takes.
        /// </summary>
        const int WaitSecondsBetweenSuccessiveDownloads = 3600;
        const int DelayInitialDownloadBySeconds         = 5;

        ITormeraConfig _tormeraConfig;
        /// <summary>
        /// Access is guarded by locking the list itself. Notifications iterate a snapshot, so a
        /// listener can add or remove listeners during its callback without breaking the
        /// enumeration.
        /// </summary>
        List<TormeraUpdaterListener> _listeners = new List<TormeraUpdaterListener>();

        BackgroundWorker    _backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Created at construction, but it has no config and no MetaWebExUpdater until Init passes
        /// tormeraConfig to it.
        /// </summary>
        CaptureBackendUpdater _captureBackendUpdater = new CaptureBackendUpdater();

        public TormeraUpdater()
        {
        }

        /// <summary>
        /// Must run before StartDownloadingUpdates or InstallUpdates. Otherwise IsUpdateEnabled
        /// dereferences a null config and throws NullReferenceException.
        /// </summary>
        public void Init(ITormeraConfig tormeraConfig)
        {
            using (new ScopedTraceNET("TormeraUpdater.Init"))
            {
                _tormeraConfig = tormeraConfig;
                _captureBackendUpdater.Init(tormeraConfig);
            }
        }

        public void AddListener(TormeraUpdaterListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        public void RemoveListener(TormeraUpdaterListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }
        /// <summary>
        /// Takes a shallow snapshot under the same lock that AddListener and RemoveListener use.
        /// The result is empty when there are no listeners.
        /// </summary>
        List<TormeraUpdaterListener> CopyListeners(List<TormeraUpdaterListener> list)
        {
            List<TormeraUpdaterListener> copy = null;
            lock (_listeners)
            {
                copy = list.GetRange(0, list.Count);
            }
            return copy;
        }
        
        void NotifyListener_OnUpdateDownloaded(string componentName, string componentVersion)
        {
            foreach (TormeraUpdaterListener listener in CopyListeners(_listeners))
            {
                // AddListener accepts null, so null entries are skipped here.
                if (listener != null)
                    listener.OnUpdateDownloaded(componentName, componentVersion);
            }
        }

        /// <summary>
        /// Each call attaches the handlers again. While the worker is still busy, RunWorkerAsync
        /// throws InvalidOperationException.
        /// </summary>
        public void StartDownloadingUpdates()
        {
            _backgroundWorker.WorkerSupportsCancellation = true;

            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroundWorker_RunWorkerCompleted);

            _backgroundWorker.DoWork += new DoWorkEventHandler(_backgroundWorker_DoWork);

            // start 
            _backgroundWorker.RunWorkerAsync(this);
        }

        /// <summary>
        /// Only requests cancellation. Sleeps are split into one-second steps, so the loop notices
        /// within about a second, but a download pass already in progress runs to completion.
        /// </summary>
        public void StopDownloadingUpdates()
        {
            _backgroundWorker.CancelAsync();
        }

        void DownloadUpdates()
        {
            Logger.Instance().WriteLog(LogLevels.Info, "TormeraUpdater::DownloadUpdates() - begin");

            if (_captureBackendUpdater.IsUpdateEnabled())
            {
                string downloadedVersion = string.Empty;
                // Short-circuit evaluation means CheckDownloadedUpdate runs only when no fresh
                // download happened. As a result, listeners hear about an update already on disk
                // every cycle until something changes.
                if (_captureBackendUpdater.DownloadUpdate(ref downloadedVersion) || _captureBackendUpdater.CheckDownloadedUpdate(ref downloadedVersion))
                {
                    NotifyListener_OnUpdateDownloaded(CaptureBackendUpdater.ComponentName, downloadedVersion);                    
                }
            }
            
            Logger.Instance().WriteLog(LogLevels.Info, "TormeraUpdater::DownloadUpdates() - end");
        }
        
        public void InstallUpdates(bool forceDownload)
        {
            using (new ScopedTraceNET("TormeraUpdater.InstallUpdates"))
            {
                Logger.Instance().WriteLog(LogLevels.Info, "TormeraUpdater::InstallUpdates() - begin.");

                if (_captureBackendUpdater.IsUpdateEnabled())
                {
                    _captureBackendUpdater.InstallUpdate(forceDownload);
                }

                // Runs even when updates are disabled, so the shared version info is refreshed on
                // every install call.
                TormeraInfo.Instance.CaptureBackendVersion = _captureBackendUpdater.GetInstalledVersion();

                Logger.Instance().WriteLog(LogLevels.Info, "TormeraUpdater::InstallUpdates() - end.");
            }
        }
        
        public string GetInstalledAssemblyPath(string assemblyNameNoExt)
        {
            return _captureBackendUpdater.GetInstalledAssemblyPath(assemblyNameNoExt);
        }

        void _backgroundWorker_DoWork(Object sender, DoWorkEventArgs e)
        {
            while (!_backgroundWorker.CancellationPending)
            {
                // Worked example: total is 3600, the initial wait is min(5, 3600) = 5, and the
                // final wait is 3595. The cancellation check between the two sleeps stops a
                // download from starting after StopDownloadingUpdates.
                int totalSeconds    = WaitSecondsBetweenSuccessiveDownloads;
                int initialWaitSecs = Math.Min(DelayInitialDownloadBySeconds, totalSeconds);                
                int finalWaitSecs   = totalSeconds - initialWaitSecs;

                SleepWithCancellation(initialWaitSecs);

                if (_backgroundWorker.CancellationPending == false)
                    DownloadUpdates();

                SleepWithCancellation(finalWaitSecs);
            }
        }

        void _backgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
        }

        void SleepWithCancellation(int seconds)
        {
            // Cancellation is checked before each one-second sleep, so zero or negative seconds
            // return at once.
            for (int i = 0; i < seconds; ++i)
            {
                if (_backgroundWorker.CancellationPending)
                    break;

                System.Threading.Thread.Sleep(1000);
            }
        }
    }
    
    class CaptureBackendUpdater
    {
        public const string ComponentName               = "CaptureBackend";
        public const string InterfaceAssemblyName       = "MetaWebExInterface.dll";
        public const string MinRequiredInterfaceVersion = "3.1.38800.0";

        ITormeraConfig       _tormeraConfig       = null;
        MetaWebExUpdater     _metaWebExUpdater    = null;
        
        public CaptureBackendUpdater()
        {
        }

        public void Init(ITormeraConfig tormeraConfig)
        {
            _tormeraConfig = tormeraConfig;

            // Updates are stored in a CaptureBackend subfolder of the common app data path, which
            // matches the folder GetInterfaceAssemblyPath uses when config is present. Temporary
            // files go to a CaptureBackend subfolder of the temp folder.
            string commonAppDataPath = Path.Combine(_tormeraConfig.getCommonConfig().getCommonAppDataPath(), GetFolderName());
            string countryCode       = _tormeraConfig.getCommonConfig().getCountryCodeFromServer();
            string tmpFolder         = Path.Combine(_tormeraConfig.getCommonConfig().getTempFolder(), ComponentName);

            _metaWebExUpdater = new MetaWebExUpdater(commonAppDataPath, countryCode, tmpFolder, MinRequiredInterfaceVersion);            
        }

        /// <summary>
        /// Returns false and leaves interfaceVersion unchanged when Init has not created the
        /// updater. Otherwise both the result and the version come from MetaWebExUpdater.
        /// </summary>
        public bool DownloadUpdate(ref string interfaceVersion)
        {
            bool isDownloaded = false;

            Logger.Instance().WriteLog(LogLevels.Debug, "CaptureBackendUpdater::DownloadUpdate() - begin");

            if (_metaWebExUpdater != null)
            {
                string updateUrl = _tormeraConfig.getCaptureBackendConfig().UpdateUrl;
                string proxy     = _tormeraConfig.getCommonConfig().getTormeraHttpProxy();

                isDownloaded = _metaWebExUpdater.DownloadUpdate(updateUrl, proxy, ref interfaceVersion);
            }

            Logger.Instance().WriteLog(LogLevels.Debug, "CaptureBackendUpdater::DownloadUpdate() - end");

            return isDownloaded;
        }

        public bool CheckDownloadedUpdate(ref string interfaceVersion)
        {
            // Has no null guard, unlike DownloadUpdate, so it requires Init to have run.
            return _metaWebExUpdater.CheckDownloadedUpdate(ref interfaceVersion);
        }
        
        public void InstallUpdate(bool forceDownload)
        {
            Logger.Instance().WriteLog(LogLevels.Debug, "CaptureBackendUpdater::InstallUpdates() - begin.");

            if (_metaWebExUpdater != null)
            {
                string install_curr_version = string.Empty;
                // Downloads only when forced or when no installed update is found. The version is
                // reset afterwards because CheckInstalledUpdate may have written into it.
                if (forceDownload || !_metaWebExUpdater.CheckInstalledUpdate(ref install_curr_version))
                {
                    string updateUrl        = _tormeraConfig.getCaptureBackendConfig().UpdateUrl;
                    string proxy            = _tormeraConfig.getCommonConfig().getTormeraHttpProxy();
                    install_curr_version    = string.Empty;
                    // The result is ignored. The CheckDownloadedUpdate call that follows alone
                    // decides whether an install is attempted.
                    _metaWebExUpdater.DownloadUpdate(updateUrl, proxy, ref install_curr_version);
                }

                string downloaded_version = string.Empty;
                if (_metaWebExUpdater.CheckDownloadedUpdate(ref downloaded_version))
                {
                    // Worked example: the budget drops 1000 ms per retry, and the loop breaks only
                    // once it is below zero. That allows up to 11 sleeps, about 11 seconds, after
                    // which installation proceeds whether or not the other process has exited.
                    int  maxWaitMs           = 10000;
                    int  sleepingMs          = 1000; 

                    // wait for other tormera processes that are currently running
                    while (ProcessUtils.IsAnotherTormeraProcessOfSameVersionStillRunning())
                    {
                        Logger.Instance().WriteLog(LogLevels.Debug, "CaptureBackendUpdater::InstallUpdates() - another instance of Tormera is still running, it will retry in 1sec.");
                        System.Threading.Thread.Sleep(sleepingMs);
                        maxWaitMs -= sleepingMs;
                        if (maxWaitMs < 0)
                            break;
                    }

                    if (_metaWebExUpdater.InstallUpdate(ref downloaded_version) == false)
                        Logger.Instance().WriteLog(LogLevels.Error, "CaptureBackendUpdater::InstallUpdates() - failed to install the update for unknown reason.");
                }
            }

            Logger.Instance().WriteLog(LogLevels.Debug, "CaptureBackendUpdater::InstallUpdates() - end.");
        }
        
        public string GetInstalledVersion()
        {
            string installedVersion = string.Empty;
            // When an installed version is found it also writes the shared TormeraInfo.
            // TormeraUpdater.InstallUpdates assigns the returned value right after this, so an
            // empty string overwrites the version when nothing is installed.
            if (_metaWebExUpdater.CheckInstalledUpdate(ref installedVersion))
                TormeraInfo.Instance.CaptureBackendVersion = installedVersion;

            return installedVersion;
        }

        public string GetInstalledAssemblyPath(string assemblyNameNoExt)
        {
            string assemblyPath = "";
            // Only the interface assembly maps to a path. For example, "MetaWebExInterface"
            // returns the full DLL path, while null, empty or any other name returns the empty
            // string.
            if (string.IsNullOrEmpty(assemblyNameNoExt))
                return assemblyPath;

            string interfaceAssemblyNameNoExt = Path.GetFileNameWithoutExtension(InterfaceAssemblyName);
            if (string.IsNullOrEmpty(interfaceAssemblyNameNoExt))
                return assemblyPath;

            if (assemblyNameNoExt == interfaceAssemblyNameNoExt)
                assemblyPath = GetInterfaceAssemblyPath();

            return assemblyPath;
        }

        public bool IsUpdateEnabled()
        {
            return _tormeraConfig.getCaptureBackendConfig().UpdateEnabled;
        }
        
        static string GetFolderName()
        {
            return ComponentName;
        }

        public string GetInterfaceAssemblyPath()
        {
            // Builds the common app data folder, then CaptureBackend, then MetaWebExInterface.dll.
            return Path.Combine(Path.Combine(GetCommonAppDataPath(), GetFolderName()), InterfaceAssemblyName); 
        }

        public string GetCommonAppDataPath()
        {
            string commonAppDataPath = "";
            // Without Init, this falls back to the machine-wide application data folder plus a
            // subfolder suffixed with the generation from GenUtils. That lets the path be computed
            // before config exists.
            if (_tormeraConfig != null)
            {
                commonAppDataPath = _tormeraConfig.getCommonConfig().getCommonAppDataPath();
            }
            else
            {
                commonAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                commonAppDataPath = Path.Combine(commonAppDataPath, @"BelsaTra\Tormera_" + GenUtils.GetVelraTixGeneration());
            }

            return commonAppDataPath;
        }
    }

    public class DebugTraceListener : System.Diagnostics.TraceListener 
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DebugTraceListener).Name);

        /// <summary>
        /// Holds the text from Write calls until the next WriteLine. It starts as null, and
        /// appending to null yields just the message.
        /// </summary>
        private string buffer;

        public override void WriteLine(string message)
        {
            logger.Debug(buffer + message);
            // Text is re-emitted through Trace only when this listener is not registered there, so
            // other registered listeners still see it. When it is registered, this avoids an
            // endless loop back into itself.
            if (!System.Diagnostics.Trace.Listeners.Contains(this))
                System.Diagnostics.Trace.WriteLine(buffer + message);
            // Cleared so the next line starts empty.
            buffer = null;
        }

        public override void Write(string message)
        {
            buffer += message;
        }
    }

    class AssertionFailedException : Exception
    {
        public AssertionFailedException(string message) : base(message) {}
    }

    class RsTraceListener : System.Diagnostics.DefaultTraceListener
    {
        /// <summary>
        /// Trace.Assert and Debug.Assert route failures through Fail. When this listener is
        /// installed, a failed assertion throws AssertionFailedException carrying the message
        /// instead of using the default handling.
        /// </summary>
        public override void Fail(string message)
        {
            throw new AssertionFailedException(message);
        }
    }
}
