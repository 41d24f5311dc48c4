// Stand-in for BelsaTra's shared libraries (BelsaTra.Utils, BaseServices, BaseServicesNet, RSControls,
// LicenseDialogs): only the members that VelraTix calls. Logging goes to log4net.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

using log4net;
using log4net.Appender;

using ManagedInterfaces;

namespace BelsaTra.Utils
{
    public enum LogLevels
    {
        Debug,
        Info,
        Error,
        LOG_INFO,
        LOG_CRIT
    }

    public class Logger
    {
        static readonly Logger instance = new Logger();

        readonly ILog _log = LogManager.GetLogger("Tormera");

        public static Logger Instance()
        {
            return instance;
        }

        public static void SetImmediateFlush(bool immediateFlush)
        {
            foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
            {
                TextWriterAppender writer = appender as TextWriterAppender;
                if (writer != null)
                    writer.ImmediateFlush = immediateFlush;
            }
        }

        public void WriteLog(LogLevels level, string message)
        {
            switch (level)
            {
                case LogLevels.Debug:
                    _log.Debug(message);
                    break;
                case LogLevels.Error:
                    _log.Error(message);
                    break;
                case LogLevels.LOG_CRIT:
                    _log.Fatal(message);
                    break;
                default:
                    _log.Info(message);
                    break;
            }
        }
    }

    public static class GenUtils
    {
        // the generation is the major version of the running program
        public static int GetVelraTixGeneration()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(GenUtils).Assembly).GetName().Version.Major;
        }
    }

    public static class ProcessUtils
    {
        public static bool IsAnotherTormeraProcessOfSameVersionStillRunning()
        {
            Process current = Process.GetCurrentProcess();
            string version = current.MainModule.FileVersionInfo.FileVersion;
            foreach (Process other in Process.GetProcessesByName(current.ProcessName))
            {
                if (other.Id != current.Id && other.MainModule.FileVersionInfo.FileVersion == version)
                    return true;
            }
            return false;
        }
    }

    public static class UIDispatcher
    {
        public static void Initialize() { }
    }

    public static class LanguageSupport
    {
        public static string CurrentLanguage { get; set; }
    }

    public static class CursorUtils
    {
        public static void InitCustomCursors() { }
    }

    public static class GUIUtils
    {
        // the resource assemblies of the suite are not part of this repository
        public static void LoadResourceDictionary(string assemblyName, string path)
        {
            Logger.Instance().WriteLog(LogLevels.Debug, "GUIUtils::LoadResourceDictionary() - not available: " + assemblyName + "/" + path);
        }

        public static object GetResource(string key, object defaultValue)
        {
            return Application.Current.TryFindResource(key) ?? defaultValue;
        }
    }

    public static class User32
    {
        public enum SystemMetrics
        {
            SM_CXSMICON = 49,
            SM_CYSMICON = 50
        }

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetrics index);
    }
}

namespace BelsaTra.BaseServices.DebugUtils
{
    public class ScopedTraceNET : IDisposable
    {
        readonly string _scopeName;
        readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public ScopedTraceNET(string scopeName)
        {
            _scopeName = scopeName;
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, scopeName + " - begin");
        }

        public void Dispose()
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Debug, _scopeName + " - end (" + _stopwatch.ElapsedMilliseconds + " ms)");
        }
    }
}

namespace BelsaTra.BaseServicesNet
{
    public class Config
    {
        public static readonly Config Instance = new Config();

        public void Init(string companyName, string productName, bool perMachine) { }
    }
}

namespace BelsaTra.RSControls
{
    public static class WPFWindow
    {
        public static void setAppIconUri(Uri appIconUri) { }
    }

    public static class SkinHelper
    {
        // the skins of the suite are not part of this repository
        public static void LoadSkin(string skinName, ETabButtonsSelection? tab) { }
    }
}

namespace BelsaTra.LicenseDialogs
{
    // the licence dialogs are not part of this repository: they show nothing and activate nothing
    public static class FeatureActivationDlg
    {
        public static void ShowFeatureActivationDlg() { }
    }

    public static class LicenseEditDlg
    {
        public static void ShowLicenseEditDialog() { }
    }

    public static class ProductActivationDlg
    {
        public static void ShowProductActivationDialog() { }
    }
}
