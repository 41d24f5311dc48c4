// Stand-in for the suite's kernel (TormeraKernel), its configuration (TormeraConfig, ManagedConfig) and
// its thread pools (Utils): only the members that VelraTix calls. The kernel's start gates let the start go on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;

using BelsaTra.Utils;
using ManagedInterfaces;

namespace TormeraKernel
{
    public class TormeraView
    {
        // the stand-in has no skin, so no icon of its own
        public Uri getCurrentAppIconUri()
        {
            return null;
        }
    }

    public class ManagedKernel
    {
        readonly List<ITormeraComponent> _componentDlls = new List<ITormeraComponent>();
        readonly TabButtonSelectionModel _tabSelectionModel = new TabButtonSelectionModel();
        readonly TormeraView _currentTormeraView = new TormeraView();
        bool _isStartedHiddenByICE = false;

        public static void InitLog4net(string configFileName)
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFileName)));
        }

        public void SetMainEnteredTime(DateTime mainEnteredTime, int mainEnteredTimeInMS) { }

        public string getOwnAppVersionString()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        public void InitializeTormeraKernel(TormeraConfig.TormeraConfig tormeraConfig) { }

        public TormeraView getCurrentTormeraView()
        {
            return _currentTormeraView;
        }

        public bool VerifyIfAppShouldStart()
        {
            return true;
        }

        public bool IsStartedHiddenByICE()
        {
            return _isStartedHiddenByICE;
        }

        public void StartUDESession() { }

        public void InitDPISettings() { }

        public void StartSplashScreenIfRequired() { }

        public TabButtonSelectionModel getTabSelectionModel()
        {
            return _tabSelectionModel;
        }

        public bool InitializeCurrentConfiguration()
        {
            return true;
        }

        public void AddComponentDlls(List<ITormeraComponent> componentDlls)
        {
            _componentDlls.AddRange(componentDlls);
        }

        public void initializeComponentsAndInterfaces(TormeraGUI.GenericDialogAPIWnd4Kernel dialogAPI) { }

        public int executeCommandLineAtAppStart()
        {
            return Environment.ExitCode;
        }

        public bool initSkin()
        {
            return true;
        }

        public bool initAllBusinessLogics(TormeraGUI.TormeraSync.TormeraSyncUiService syncUiService)
        {
            return true;
        }

        public void StartShowDialogInitProfiling() { }

        public void afterGuiWasClosed() { }

        public void uninitializeComponents() { }

        public void DestroyAllComponentDlls()
        {
            _componentDlls.Clear();
        }

        public void ExitTormeraKernel() { }

        public List<ITormeraComponent> GetTormeraInterfaces()
        {
            return _componentDlls;
        }

        public void InitializeTormeraWindow(TormeraGUI.MainWnd mainWnd) { }

        public void OnMainWnd_Loaded(object sender, RoutedEventArgs e) { }
    }
}

namespace TormeraConfig
{
    public class TormeraConfig : ITormeraConfig
    {
        readonly ManagedConfig.CaptureBackendConfig _captureBackendConfig = new ManagedConfig.CaptureBackendConfig();

        public ManagedConfig.CommonConfig getCommonConfig()
        {
            return ManagedConfig.CommonConfig.Instance;
        }

        public ManagedConfig.CaptureBackendConfig getCaptureBackendConfig()
        {
            return _captureBackendConfig;
        }

        public IWebProxy getTormeraHttpProxy()
        {
            string proxy = getCommonConfig().getTormeraHttpProxy();
            return string.IsNullOrEmpty(proxy) ? WebRequest.DefaultWebProxy : new WebProxy(proxy);
        }

        public void WriteConfigKeysToLog()
        {
            Logger.Instance().WriteLog(LogLevels.Info, "CommonAppDataPath=" + getCommonConfig().CommonAppDataPath + " TempFolder=" + getCommonConfig().TempFolder
                + " TormeraHttpProxy=" + getCommonConfig().TormeraHttpProxy + " CaptureBackend.UpdateUrl=" + _captureBackendConfig.UpdateUrl
                + " CaptureBackend.UpdateEnabled=" + _captureBackendConfig.UpdateEnabled);
        }

        public void UninitializeRSConfig() { }
    }
}

namespace ManagedConfig
{
    // a configuration kept once; the stand-in registers no keys
    public class ComponentConfig<T> where T : new()
    {
        public static readonly T Instance = new T();

        public void RegisterConfigValues() { }
    }

    public class CMusicFinderConfig : ComponentConfig<CMusicFinderConfig> { }
    public class WishlistJobSettingsConfig : ComponentConfig<WishlistJobSettingsConfig> { }
    public class TVProgramsConfig : ComponentConfig<TVProgramsConfig> { }
    public class MusicTelevisionConfig : ComponentConfig<MusicTelevisionConfig> { }
    public class JobLimitConfig : ComponentConfig<JobLimitConfig> { }
    public class ActionIDsConfig : ComponentConfig<ActionIDsConfig> { }
    public class VisibleTabsConfig : ComponentConfig<VisibleTabsConfig> { }
    public class CSearchMusicConfig : ComponentConfig<CSearchMusicConfig> { }
    public class NewsTabConfig : ComponentConfig<NewsTabConfig> { }
    public class AnywhereConfig : ComponentConfig<AnywhereConfig> { }
    public class CaptureConfig : ComponentConfig<CaptureConfig> { }
    public class PostProcessingConfig : ComponentConfig<PostProcessingConfig> { }
    public class FeedbackConfig : ComponentConfig<FeedbackConfig> { }
    public class LicenseManagerConfig : ComponentConfig<LicenseManagerConfig> { }

    public class ConfigUpdate : ComponentConfig<ConfigUpdate>
    {
        public string PartnerId { get; set; }
    }

    public class CaptureBackendConfig
    {
        public string UpdateUrl { get; set; } = string.Empty;
        public bool UpdateEnabled { get; set; } = true;
    }

    public class CommonConfig : ComponentConfig<CommonConfig>
    {
        public string CommonAppDataPath { get; set; } = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BelsaTra"), "Tormera_" + GenUtils.GetVelraTixGeneration());
        public string TempFolder { get; set; } = Path.GetTempPath();
        public string TormeraHttpProxy { get; set; } = string.Empty;
        public string Language { get; set; } = CultureInfo.CurrentUICulture.Name;
        public string CurrentSkin { get; set; } = string.Empty;
        public int DebugSkipCountryUpdateFromServer { get; set; }
        public string CountryCodeFromServer { get; private set; } = string.Empty;

        public string getCommonAppDataPath() { return CommonAppDataPath; }
        public string getTempFolder() { return TempFolder; }
        public string getTormeraHttpProxy() { return TormeraHttpProxy; }
        public string getLanguage() { return Language; }
        public string getCurrentSkin() { return CurrentSkin; }
        public int getDebugSkipCountryUpdateFromServer() { return DebugSkipCountryUpdateFromServer; }
        public string getCountryCodeFromServer() { return CountryCodeFromServer; }
        public void setCountryCodeFromServer(string countryCode) { CountryCodeFromServer = countryCode; }
        public void setCountryNameFromServer(string countryName) { }
        public void setLatitudeFromServer(double latitude) { }
        public void setLongitudeFromServer(double longitude) { }
    }
}

namespace Utils
{
    public static class TormeraThreadPools
    {
        public static void SetMinWorkerThreads(int minWorkerThreads)
        {
            int workerThreads, completionPortThreads;
            ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
            ThreadPool.SetMinThreads(minWorkerThreads, completionPortThreads);
        }
    }
}
