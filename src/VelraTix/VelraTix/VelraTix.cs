/*
 * Starts the desktop WPF application and runs it until shutdown. Main first sets up logging, WPF
 * tracing, config keys, GUI callbacks and app-wide WPF settings. It then builds the managed kernel
 * and config, and fills in geolocation. If the kernel agrees to start, it installs updates,
 * creates the feature components allowed by the tab selection model, and initializes the skin and
 * business logic. It then shows the main window modally and tears everything down after it closes.
 * A static updater is shared by Main and the assembly resolver. A registry debug flag enables
 * resource checks over the merged dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Diagnostics;

using TormeraComponents;

using ManagedInterfaces;
using DebugUtils = BelsaTra.BaseServices.DebugUtils;


namespace VelraTix
{
    public partial class VelraTix : Application
    {
        /// <summary>
        /// Each component field stays null unless CreateTormeraComponents sets it. Dashboard, MOP,
        /// PPQ and Options are always set there; the others depend on the tab selection model. Main
        /// reads componentCapture again later to add and remove it as an updater listener.
        /// </summary>
        private Dashboard.DashboardTormeraComponent componentDashboard;
        private AutoRip.AutoRipTormeraComponent componentAutoRip;
        private Wishlist.WishlistTormeraComponent componentWishlist;
        private Podcast.PodcastTormeraComponent componentPodcasts;
        private TVPrograms.TVProgramsTormeraComponent componentTVPrograms;
        private Converter.ConverterTormeraComponent componentConverter;
        private Capture.CaptureTormeraComponent componentCapture;
        private SearchMusic.SearchMusicTormeraComponent componentSearchMusic;
        private MusicTelevision.MusicTelevisionTormeraComponent componentMusicTelevision;
        private DVDRip.DVDRipTormeraComponent componentDVDRip;
        private MOPComponent.MOPTormeraComponent componentMOP;
        private PostProcessing.PostProcessingComponent componentPPQ;
        private Options.OptionsTormeraComponent componentOptions;

        /// <summary>
        /// WPF windows and the dispatcher need a single-threaded apartment, so the entry point must
        /// keep this attribute.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            //Animation frame rate 25
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(Timeline),
                new FrameworkPropertyMetadata { DefaultValue = 25 });

            // The resolver is hooked before any feature assemblies are touched. Any assembly that
            // fails normal probing during startup can then be served from an installed update.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveEventHandler;

            //needed to prevent a crash in BindableObject when called from a thread within TormeraGUIServices 
            new ManagedInterfaces.BindableObject();

            DateTime mainEnteredTime = DateTime.Now;
            int mainEnteredTimeInMS = System.Environment.TickCount;

            // The thread name "UI" set on the next line marks the dispatcher thread that runs the
            // whole startup sequence and later the ShowDialog loop.
            Utils.TormeraThreadPools.SetMinWorkerThreads(32);
            Thread.CurrentThread.Name = "UI";

            // Logging is configured before WPF tracing, so any later step can already write to the
            // log.
            InitLogging();
            InitWpfDebugTracing();

            RegisterConfigKeys();

            // The dialog callbacks are installed before the kernel and components initialize, so
            // any of them can already raise a dialog during startup.
            InitializeGUICallbacks();

            BelsaTra.Utils.UIDispatcher.Initialize();

            TormeraInfo.Instance.TormeraKind = "PC";

            // Clearing removes the default listener, so Debug output reaches only the
            // RsTraceListener.
            Debug.Listeners.Clear();
            Debug.Listeners.Add(new RsTraceListener());

            // This scope measures startup up to the point just before the main window is shown,
            // where it is disposed.
            DebugUtils.ScopedTraceNET trace = new DebugUtils.ScopedTraceNET("TOP BEFORE ShowDialog");

            VelraTix app = new VelraTix();

            // Exceptions that escape the dispatcher go to the handler below, which logs them and
            // swallows only one specific kind.
            app.DispatcherUnhandledException += App_DispatcherUnhandledException;

            // With explicit shutdown, splash screens or dialogs that close before the main window
            // exists cannot end the application. CreateMainWindow later switches to
            // OnLastWindowClose.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            //init app-wide zoom factor as 1, so the ZoomControls are zoomed/scaled accordingly
            app.Resources["appZoom"] = 1.0;

            BelsaTra.Utils.CursorUtils.InitCustomCursors();

            TormeraGUI.Warning9Removal.RemoveWarning9();

            // The kernel gets the entry timestamps right after construction, before any of its
            // initialization runs.
            TormeraKernel.ManagedKernel managedKernel = new TormeraKernel.ManagedKernel();

            managedKernel.SetMainEnteredTime(mainEnteredTime, mainEnteredTimeInMS);

            TormeraConfig.TormeraConfig tormeraConfig = new TormeraConfig.TormeraConfig();

            // The views-mode singleton is given the common config before the kernel is
            // initialized.
            TormeraComponents.BroadcastViewsMode.Instance.setConfig(tormeraConfig.getCommonConfig());

            // on windows store we ask the windows store for our license state and join it with our own licenses
            if (ManagedConfig.ConfigUpdate.Instance.PartnerId == "xyz")
                TormeraComponents.TormeraInfo.Instance.WindowsStoreLicenses.UnionWith(TormeraComponents.WindowsStoreUtils.getLicensesFromWindowsStore());

            // TormeraInfo is filled with version and language before the events facade and the
            // kernel initialize.
            TormeraComponents.TormeraInfo.Instance.AppVersion = managedKernel.getOwnAppVersionString();
            TormeraComponents.TormeraInfo.Instance.Language = tormeraConfig.getCommonConfig().getLanguage();

            TormeraComponents.TormeraEvents.TormeraEventsFacade.InitInstance(tormeraConfig.getCommonConfig(), false);

            BelsaTra.Utils.LanguageSupport.CurrentLanguage = tormeraConfig.getCommonConfig().getLanguage();

            UserConfirmationDialogsManager.InitializeUserConfirmationDialogsManager(tormeraConfig);

            // Every later WebRequest without its own proxy uses the configured HTTP proxy,
            // including geolocation and the updater.
            WebRequest.DefaultWebProxy = tormeraConfig.getTormeraHttpProxy();

            TormeraComponents.Utils.SplashScreenHelper.Instance = new TormeraGUI.RSSplashScreenWrapper();

            // The app icon comes from the kernel's current view, so it can only be read after
            // InitializeTormeraKernel.
            managedKernel.InitializeTormeraKernel(tormeraConfig);
            initCurrentAppIcon(managedKernel.getCurrentTormeraView().getCurrentAppIconUri());

            //defer geolocation until config is initialized
            if (tormeraConfig.getCommonConfig().getDebugSkipCountryUpdateFromServer() != 1)
            {
                // The country code, country name, latitude and longitude found here are written
                // into the common config. The whole lookup is skipped when the debug value equals
                // 1.
                using (new DebugUtils.ScopedTraceNET("TormeraComponents.Utils.GeoLocation"))
                {
                    TormeraComponents.Utils.GeoLocation geolocation = new TormeraComponents.Utils.GeoLocation();
                    geolocation.Initialize(BelsaTra.Utils.LanguageSupport.CurrentLanguage);

                    tormeraConfig.getCommonConfig().setCountryCodeFromServer(geolocation.CountryCode);
                    tormeraConfig.getCommonConfig().setCountryNameFromServer(geolocation.CountryName);
                    tormeraConfig.getCommonConfig().setLatitudeFromServer(geolocation.Latitude);
                    tormeraConfig.getCommonConfig().setLongitudeFromServer(geolocation.Longitude);
                }
            }

            int iAppExitCode = -1;
            // When start is refused, every step up to DestroyAllComponentDlls is skipped. The
            // kernel still exits and the application still shuts down.
            if (managedKernel.VerifyIfAppShouldStart())
            {
                // The updater is initialized with the config and installs pending updates before
                // any component is created. The hidden-start flag from the kernel is passed to the
                // installer.
                _updater.Init(tormeraConfig);

                _updater.InstallUpdates(managedKernel.IsStartedHiddenByICE());

                managedKernel.StartUDESession();

                managedKernel.InitDPISettings();

                managedKernel.StartSplashScreenIfRequired();

                app.CreateTormeraComponents(managedKernel.getTabSelectionModel());

                if (managedKernel.InitializeCurrentConfiguration())
                {
                    managedKernel.AddComponentDlls(app.componentsDlls);

                    managedKernel.initializeComponentsAndInterfaces(new TormeraGUI.GenericDialogAPIWnd4Kernel());

                    tormeraConfig.WriteConfigKeysToLog();

                    // The command line runs before the skin is initialized. Its return value is
                    // used as the exit code even if skin or business-logic setup fails afterwards.
                    iAppExitCode = managedKernel.executeCommandLineAtAppStart();

                    if (managedKernel.initSkin())
                    {
                        // Resources are loaded only after initSkin succeeds, using the skin name
                        // currently set in the common config.
                        LoadResources(tormeraConfig.getCommonConfig().getCurrentSkin());

                        if(managedKernel.initAllBusinessLogics(new TormeraGUI.TormeraSync.TormeraSyncUiService()))
                        {
                            DebugUtils.ScopedTraceNET traceShowDialog = new DebugUtils.ScopedTraceNET("WPF_before_ShowDialog");
                            app.CreateMainWindow(managedKernel);
                            traceShowDialog.Dispose();

                            trace.Dispose();

                            if (app.componentCapture != null)
                                _updater.AddListener(app.componentCapture);

                            _updater.StartDownloadingUpdates();

                            managedKernel.StartShowDialogInitProfiling();
                            // ShowDialog blocks this thread and pumps the dispatcher until the
                            // main window closes. Everything after it is shutdown work.
                            app.MainWindow.ShowDialog();
                            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_INFO, "Main: ShowDialog() loop exited");

                            // Kernel GUI cleanup and CEF shutdown run only after the window loop
                            // has exited.
                            managedKernel.afterGuiWasClosed();

                            TormeraGUI.MainWnd.shutDownCef();

                            if (app.componentCapture != null)
                                _updater.RemoveListener(app.componentCapture);

                            //stop timer to prevent an unhandled exception if this runs while so far unhandled exceptions make us shutdown Tormera/cause frame leaks
                            _updater.StopDownloadingUpdates(); 
                        }
                    }

                    // Components are uninitialized whenever InitializeCurrentConfiguration
                    // succeeded, even if skin or business-logic setup failed later.
                    managedKernel.uninitializeComponents();
                }
                tormeraConfig.UninitializeRSConfig();

                // Component DLLs are destroyed even when InitializeCurrentConfiguration returned
                // false.
                managedKernel.DestroyAllComponentDlls();
            }
            managedKernel.ExitTormeraKernel(); //normal exit

            // Shutdown is called explicitly with the computed exit code. This is required because
            // the shutdown mode may still be OnExplicitShutdown on the failure paths.
            app.Shutdown(iAppExitCode);
        }

        /// <summary>
        /// Configures log4net from Tormera.xml through the kernel. Immediate flushing is enabled
        /// only when the registry value is the string "1". A missing value is null, and a DWORD
        /// value is boxed as an int, so the as-string cast makes both null and flushing stays
        /// unchanged.
        /// </summary>
        private static void InitLogging() 
        {
            TormeraKernel.ManagedKernel.InitLog4net("Tormera.xml");

            var immediateFlush = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\BelsaTra\\DebugSettings", "ImmediateFlush", null) as string;
            if (immediateFlush == "1")
            {
                BelsaTra.Utils.Logger.SetImmediateFlush(true);
            }
        }

        /// <summary>
        /// Every listed WPF trace source is set to Warning, so warnings, errors and critical events
        /// are emitted while lower levels are suppressed.
        /// </summary>
        private static void InitWpfDebugTracing()
        {
            SetTraceLevel(PresentationTraceSources.AnimationSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.DataBindingSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.DependencyPropertySource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.DocumentsSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.FreezableSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.HwndHostSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.MarkupSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.NameScopeSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.ResourceDictionarySource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.RoutedEventSource, SourceLevels.Warning);
            SetTraceLevel(PresentationTraceSources.ShellSource, SourceLevels.Warning);
        }

        /// <summary>
        /// Clearing first drops any listeners the source already had, so its output goes only to
        /// the DebugTraceListener.
        /// </summary>
        private static void SetTraceLevel(System.Diagnostics.TraceSource source, System.Diagnostics.SourceLevels level)
        {
            source.Listeners.Clear();
            source.Listeners.Add(new DebugTraceListener());
            source.Switch.Level = level;
        }

        /// <summary>
        /// Dictionaries are loaded in order: general resources, component and buy-now dictionaries,
        /// task dialog, utils, then the named skin. The optional resource checks run only after all
        /// of them are in place.
        /// </summary>
        private static void LoadResources(string skinName)
        {
            using (new DebugUtils.ScopedTraceNET("VelraTix.LoadResources"))
            {
                // general graphics resources
                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraResources", "AllResources.xaml");

                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraComponents", "TormeraSessions/LoginStringResources.xaml");

                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraComponents", "Capture/DefaultSourcesData.xaml");
                //Buy Now (Reporting / BuyNowControl)
                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraComponents", "DialogAPI/Dialogs/BuyNowResources.xaml");
                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraComponents", "DialogAPI/Dialogs/PreBuyNowResources.xaml");
                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraComponents", "DialogAPI/Dialogs/BuyNowStyles.xaml");
                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TormeraComponents", "DialogAPI/Dialogs/BuyNowProductDataTempl.xaml");

                // graphics resources for taskdialog
                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("TaskDialog", "ResourceDictionaries/Common.xaml");

                BelsaTra.Utils.GUIUtils.LoadResourceDictionary("Utils", "UtilsResources.xaml");

                //load resources defined in skin
                BelsaTra.RSControls.SkinHelper.LoadSkin(skinName, default(ETabButtonsSelection?));
                // The default 0 is an int and a DWORD value is boxed as an int, so the as-string
                // cast gives null. The checks run only for a string value of exactly "1".
                if (Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\BelsaTra\\DebugSettings", "TryCheckResources", 0) as string == "1")
                {
                    ReportDuplicateKeys();
                    TryCheckResources();
                }
            }
        }

        //find duplicate resource keys in the dictionaries
        static void ReportDuplicateKeys()
        {
            // Keys of the application dictionary seed the set, and Cast<string> requires all of
            // them to be strings. Merged dictionaries are then scanned in order, with OfType
            // skipping non-string keys. The first occurrence of a key is kept and each later one
            // is logged; for example, "X" in dictionaries 0 and 2 gives one warning at dictionary
            // 2. Nested merged dictionaries are not visited.
            var merged = System.Windows.Application.Current.Resources.MergedDictionaries;
            var keyHash = new HashSet<string>(System.Windows.Application.Current.Resources.Keys.Cast<string>());
            for (int i = 0; i < merged.Count; i++)
            {
                foreach (string key in merged[i].Keys.OfType<string>())
                {
                    if (keyHash.Contains(key))
                    {
                        tryCheckResourcesLogger.WarnFormat("duplicate resource key defined: {0}", key);
                    }
                    else
                        keyHash.Add(key);
                }
            }
        }

        //find non-implicit styles, and instantiate them, diagnose problems
        static void TryCheckResources()
        {
            // Each key of each top-level merged dictionary is fetched and checked as style, image
            // and brush. Any exception is counted, logged with the key and breaks into an attached
            // debugger. okCount counts keys that raised nothing, whatever their type.
            using (new DebugUtils.ScopedTraceNET("VelraTix.TryCheckResources"))
            {
                int okCount = 0;
                int failedCount = 0;
                foreach (ResourceDictionary rd in System.Windows.Application.Current.Resources.MergedDictionaries)
                {
                    foreach (object key in rd.Keys)
                    {
                        try
                        {
                            CheckStyle(rd, key);
                            CheckImage(rd, key);
                            CheckSolidColorBrush(rd, key);
                            okCount++;
                        }
                        catch (Exception ex)
                        {
                            failedCount++;
                            tryCheckResourcesLogger.ErrorFormat("exception for '{0}': {1}", key, ex.Message);
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }
                        }
                    }
                }
                tryCheckResourcesLogger.InfoFormat("TryCheckResources ok={0} failed={1}", okCount, failedCount);
            }
        }

        /// <summary>
        /// Fetching the entry through the indexer and reading Color makes the brush materialize, so
        /// a broken XAML definition throws into TryCheckResources' catch. Non-brush entries pass
        /// through unchanged.
        /// </summary>
        static void CheckSolidColorBrush(ResourceDictionary rd, object key)
        {
            SolidColorBrush brush = rd[key] as SolidColorBrush;

            if (brush != null)
            {
                Color c = brush.Color;
            }
        }

        /// <summary>
        /// Reading Width of a BitmapImage needs the image decoded, which makes a bad image source
        /// throw into TryCheckResources' catch.
        /// </summary>
        static void CheckImage(ResourceDictionary rd, object key)
        {
            System.Windows.Media.Imaging.BitmapImage bi = rd[key] as System.Windows.Media.Imaging.BitmapImage;

            if (bi != null)
            {
                double width = bi.Width;
            }
        }

        /// <summary>
        /// Only entries that are Style instances are passed on to the instantiation check.
        /// </summary>
        static void CheckStyle(ResourceDictionary rd, object key)
        {
            Style st = rd[key] as Style;
            if (st != null)
            {
                CheckStyle(st);
            }
        }

        static void CheckStyle(string key)
        {
            CheckStyle(BelsaTra.Utils.GUIUtils.GetResource(key, null) as Style);
        }

        /// <summary>
        /// An element of the style's target type is created and the style is assigned to it, so
        /// WPF's validation of the style against the element can throw. Panel is abstract and would
        /// always fail in TryCreate, so StackPanel stands in for it. When creation fails, the style
        /// is not applied.
        /// </summary>
        static void CheckStyle(Style st)
        {
            Type targetType = st.TargetType;

            //Panels cannot be insantiated, fall back to StackPanel
            if (st.TargetType == typeof(Panel))
            {
                targetType = typeof(StackPanel);
            }

            FrameworkElement fe = TryCreate(targetType) as FrameworkElement;
            if (fe != null)
            {
                fe.Style = st;
            }
        }

        //set of TargetTypes for which creation failed, so error is only logged once
        static HashSet<Type> foundTypes = new HashSet<Type>();

        /// <summary>
        /// Needs a public parameterless constructor. Abstract types, or types whose constructor
        /// throws, give null after the first failure for that type is logged.
        /// </summary>
        static object TryCreate(Type targetType)
        {
            try
            {
                return Activator.CreateInstance(targetType);
            }
            catch (Exception ex)
            {
                if (!foundTypes.Contains(targetType))
                {
                    tryCheckResourcesLogger.WarnFormat("failed for targetType '{0}': {1}", targetType, ex.Message);
                    foundTypes.Add(targetType);
                }
                return null;
            }
        }

        /// <summary>
        /// Every dispatcher exception is logged at critical level with its full text. Only
        /// exceptions whose string form contains CreatePixelFormatInfo are marked handled so the
        /// dispatcher keeps running; all others stay unhandled.
        /// </summary>
        static private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_CRIT, "UNHANDLED EXCEPTION: " + e.Exception);

            if (e.Exception.ToString().Contains("CreatePixelFormatInfo"))
                e.Handled = true;
        }

        // this event handler is used to find an assembly
        // that was installed by an update
        static Assembly AssemblyResolveEventHandler(Object sender, ResolveEventArgs args)
        {
            Assembly result = null;

            // try to find a newer version in the update configuration
            int commaIndex = args.Name.IndexOf(",");
            string assemblyNameShort = commaIndex >= 0 ? args.Name.Substring(0, commaIndex) : args.Name;

            string assemblyPath = _updater.GetInstalledAssemblyPath(assemblyNameShort);
            if (!string.IsNullOrEmpty(assemblyPath))
            {
                using (new DebugUtils.ScopedTraceNET("Assembly.LoadFrom " + assemblyPath))
                {
                    result = Assembly.LoadFrom(assemblyPath);
                }
            }

            return result;
        }

        /// <summary>
        /// The config store is opened under "BelsaTra" with a key name that includes the product
        /// generation, for example Tormera_ followed by the generation value. It must be
        /// initialized before the component configs register their values.
        /// </summary>
        static void RegisterConfigKeys()
        {
            // initialize config
            BelsaTra.BaseServicesNet.Config.Instance.Init("BelsaTra", 
                                                               String.Format("Tormera_{0}", BelsaTra.Utils.GenUtils.GetVelraTixGeneration()), true);

            // ask all component configs to register their keys
            ManagedConfig.CMusicFinderConfig.Instance.RegisterConfigValues();
            ManagedConfig.WishlistJobSettingsConfig.Instance.RegisterConfigValues();
            ManagedConfig.TVProgramsConfig.Instance.RegisterConfigValues();
            ManagedConfig.MusicTelevisionConfig.Instance.RegisterConfigValues();
            ManagedConfig.JobLimitConfig.Instance.RegisterConfigValues();
            ManagedConfig.ActionIDsConfig.Instance.RegisterConfigValues();
            ManagedConfig.VisibleTabsConfig.Instance.RegisterConfigValues();
            ManagedConfig.CSearchMusicConfig.Instance.RegisterConfigValues();
            ManagedConfig.ConfigUpdate.Instance.RegisterConfigValues();
            ManagedConfig.NewsTabConfig.Instance.RegisterConfigValues();
            ManagedConfig.AnywhereConfig.Instance.RegisterConfigValues();
            ManagedConfig.CaptureConfig.Instance.RegisterConfigValues();
            ManagedConfig.PostProcessingConfig.Instance.RegisterConfigValues();
            ManagedConfig.FeedbackConfig.Instance.RegisterConfigValues();
            ManagedConfig.CommonConfig.Instance.RegisterConfigValues();
            ManagedConfig.LicenseManagerConfig.Instance.RegisterConfigValues();
        }

        /// <summary>
        /// Filled by CreateTormeraComponents and handed to the kernel. When both the record and
        /// downloader tabs are valid, the same capture instance is added twice.
        /// </summary>
        private List<ITormeraComponent> componentsDlls = new List<ITormeraComponent>();

        public VelraTix()
        {
        }

        /// <summary>
        /// Dashboard, PPQ, MOP, Options and a global player are always added. MOP must exist first
        /// because PPQ is built from its interface. The other components are added only for valid
        /// tabs. For example, a model with only the record tab valid also adds Converter and
        /// Capture.
        /// </summary>
        private void CreateTormeraComponents(TabButtonSelectionModel currentTabs)
        {
            using (new DebugUtils.ScopedTraceNET("CreateTormeraComponents"))
            {
                componentDashboard = new Dashboard.DashboardTormeraComponent();
                componentMOP = new MOPComponent.MOPTormeraComponent();
                componentPPQ = new PostProcessing.PostProcessingComponent(componentMOP.getMoInterfaceForPPQ());

                componentOptions = Options.OptionsTormeraComponent.Instance();

                componentsDlls.Add(componentDashboard);
                componentsDlls.Add(componentPPQ);
                componentsDlls.Add(componentMOP);
                componentsDlls.Add(componentOptions);
                componentsDlls.Add(new GlobalPlayer.GlobalPlayerComponent());

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_WISHLIST))
                {
                    componentWishlist = Wishlist.WishlistTormeraComponent.Instance();
                    componentsDlls.Add(componentWishlist);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_AUTORIP))
                {
                    componentAutoRip = AutoRip.AutoRipTormeraComponent.Instance();
                    componentsDlls.Add(componentAutoRip);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_PODCASTS))
                {
                    componentPodcasts = new Podcast.PodcastTormeraComponent();
                    componentsDlls.Add(componentPodcasts);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_TVPROGRAMS))
                {
                    componentTVPrograms = new TVPrograms.TVProgramsTormeraComponent();
                    componentsDlls.Add(componentTVPrograms);
                }

                if ((currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_CONVERTER)) ||
                    (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_RECORD)) ||
                    (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_DOWNLOADER))
                    )
                {
                    componentConverter = Converter.ConverterTormeraComponent.Instance();
                    componentsDlls.Add(componentConverter);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_RECORD))
                {
                    // The record and downloader branches share one capture field, so the null
                    // checks make them reuse the same instance.
                    if (componentCapture == null)
                    {
                        componentCapture = Capture.CaptureTormeraComponent.Instance();
                    }
                    componentsDlls.Add(componentCapture);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_DOWNLOADER))
                {
                    if (componentCapture == null)
                    {
                        componentCapture = Capture.CaptureTormeraComponent.Instance();
                    }
                    componentsDlls.Add(componentCapture);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_SEARCH))
                {
                    componentSearchMusic = SearchMusic.SearchMusicTormeraComponent.Instance();
                    componentsDlls.Add(componentSearchMusic);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_MUSICTELEVISION))
                {
                    componentMusicTelevision = new MusicTelevision.MusicTelevisionTormeraComponent();
                    componentsDlls.Add(componentMusicTelevision);
                }

                if (currentTabs.isValidComponent(ETabButtonsSelection.TAB_BUTTONS_DVDRIP))
                {
                    componentDVDRip = new DVDRip.DVDRipTormeraComponent();
                    componentsDlls.Add(componentDVDRip);
                }
            }
        }

        /// <summary>
        /// Builds the main window from the kernel's interfaces and current view, sets up its tabs
        /// and registers it with the kernel. Load, render, closing and close events are then wired,
        /// with pre- and post-session feedback on ContentRendered and Closed. Finally it becomes
        /// MainWindow, and closing the last window now ends the application.
        /// </summary>
        private void CreateMainWindow(TormeraKernel.ManagedKernel managedKernel)
        {
            using (new DebugUtils.ScopedTraceNET("VelraTix.CreateMainWindow"))
            {
                TormeraGUI.MainWnd newWindow = new TormeraGUI.MainWnd(managedKernel.GetTormeraInterfaces(), managedKernel.getCurrentTormeraView());

                newWindow.InitializeTabs(managedKernel.getTabSelectionModel());
                managedKernel.InitializeTormeraWindow(newWindow);

                newWindow.Loaded += managedKernel.OnMainWnd_Loaded;
                newWindow.ContentRendered += TormeraComponents.Feedback.Instance.TriggerPreSessionFeedback;
                newWindow.Closing += newWindow.MainWnd_Closing;
                newWindow.Closed += TormeraComponents.Feedback.Instance.TriggerPostSessionFeedback;

                LinkWpfToBusinessLogic(newWindow);

                MainWindow = newWindow;

                ShutdownMode = ShutdownMode.OnLastWindowClose;
            }
        }

        /// <summary>
        /// Shared by all resource-check methods, so their messages go to one log4net logger named
        /// TryCheckResources.
        /// </summary>
        static log4net.ILog tryCheckResourcesLogger = log4net.LogManager.GetLogger("TryCheckResources");

        static TormeraUpdater _updater = new TormeraUpdater();

        /// <summary>
        /// Plugs GUI dialog methods into static callback slots of the component, plugin, capture
        /// and wishlist layers, which invoke the dialogs through these slots. Main runs this before
        /// the kernel and components initialize.
        /// </summary>
        private static void InitializeGUICallbacks()
        {
            TormeraComponents.TormeraGUICallbacks.Action_ShowFeatureActivationDlg = BelsaTra.LicenseDialogs.FeatureActivationDlg.ShowFeatureActivationDlg;
            TormeraComponents.TormeraGUICallbacks.Action_ShowLicenseEditDialog = BelsaTra.LicenseDialogs.LicenseEditDlg.ShowLicenseEditDialog;
            // TormeraSyncCore and Login
            TormeraComponents.TormeraGUICallbacks.Action_OpenLoginDialog = TormeraGUI.LoginDialogWhenNotLoggedIn.ShowLoginDialog;
            TormeraComponents.TormeraGUICallbacks.Action_CreateNewUserAndLogIn = TormeraGUI.CreateAccountDialog.CreateNewUserAndLogIn;
            TormeraComponents.TormeraGUICallbacks.Action_GetFacebookAccessToken = TormeraGUI.TormeraLogin.ShowFbLogin.GetFbAccessToken;
            TormeraComponents.TormeraGUICallbacks.Action_ShowLoginDialogWithAboKey = TormeraGUI.LoginDialogWhenNotLoggedIn.ShowLoginDialogWithAboKey;
            TormeraComponents.TormeraGUICallbacks.Action_AskPassword = TormeraGUI.TormeraLogin.AskPassword.askPassword;
            //Converter
            TormeraComponents.TormeraGUICallbacks.Action_ChangeEncodingProfileDialog = TormeraGUI.TabConverterNormalView.ChangeEncodingProfileDialog;
            // capturing
            TormeraComponents.TormeraGUICallbacks.Action_ShowCaptureAudioSettingsDialog = TormeraGUI.CaptureAudioSettingsDialog.Execute;
            TormeraComponents.TormeraGUICallbacks.Action_ShowCaptureVideoSettingsDialog = TormeraGUI.CaptureVideoSettingsDialog.Execute;

            // post-processing
            TormeraComponents.TormeraGUICallbacks.Action_MoAskDeleteFiles = TormeraGUI.MoAskDeleteFilesDialog.AskDeleteFiles;
            TormeraComponents.TormeraGUICallbacks.Action_MoShowWillDeleteLastDuplicateMsg = TormeraGUI.MoAskDeleteFilesDialog.ShowWillDeleteLastDuplicateMsg;
            TormeraComponents.TormeraGUICallbacks.Action_ManageDuplicates = TormeraGUI.MoDuplicatesDialog.manageDuplicates;
            TormeraComponents.TormeraGUICallbacks.Action_AutotagMovie = TormeraGUI.MovieAutotaggingDialog.autotagMovie;

            // tagging
            TormeraComponents.TormeraGUICallbacks.Action_SelectTagSearchMethod = TormeraGUI.AutoCompleteTags_SelectTagSearchMethodDialog.selectMethod;
            TormeraComponents.TormeraGUICallbacks.Action_SelectApplyTagsMethod = TormeraGUI.AutoCompleteTags_SelectApplyTagsMethodDialog.selectMethod;
            TormeraComponents.TormeraGUICallbacks.Action_LaunchAutotaggerProgressDialog = TormeraGUI.AutoCompleteTags_ProgressDialog.launchProgressDialog;
            TormeraComponents.TormeraGUICallbacks.Action_ShowNewTagsFromInternetDialog = TormeraGUI.AutoCompleteTags_NewTagsDialog.showNewTags;
            TormeraComponents.TormeraGUICallbacks.Action_ShowManualTagsSearchDialog = TormeraGUI.AutoCompleteTags_ManualTagsSearchDialog.getArtistAndTitle;

            // the about box
            TormeraComponents.TormeraGUICallbacks.Action_ShowAbout = TormeraGUI.AboutBox.showAbout;

            // Plugins
            PluginsManager.PluginsManagerUICallbacks.actionImportPluginInfoDlg = TormeraGUI.UserConfirmationDialogs.ImportPluginInfoDlg.ImportPluginInfo;

            // Capture
            Capture.CaptureUICallbacks.ShowAskToOpenBrowserDialog = TormeraGUI.AskToOpenBrowserDlg.ShowAskOpenBrowserDialog;
            Capture.CaptureUICallbacks.ShowNotEnoughRamToStartVideoRecordingDialog = TormeraGUI.NotEnoughRamToStartVideoRecordingDialog.ShowNotEnoughRamToStartVideoRecordingDialog;
            Capture.CaptureUICallbacks.ShowAverageRamForVideoRecordingDialog = TormeraGUI.AverageRamForVideoRecordingDialog.ShowAverageRamForVideoRecordingDialog;
            Capture.CaptureUICallbacks.ShowComputerRunningOnBatteryDialog = TormeraGUI.ComputerRunningOnBatteryDialog.ShowComputerRunningOnBatteryDialog;
            Capture.CaptureUICallbacks.ShowQueuedRecordingResultsDialog = TormeraGUI.QueuedRecordingResultsDialog.ShowQueuedRecordingResultsDialog;
            // This slot takes a creator object instead of a method, unlike the others.
            Capture.CaptureUICallbacks.PickVideoStickerWindowCreator = new TormeraGUI.PickVideoStickerWindowCreator();
            Capture.CaptureUICallbacks.EnforceNonHsdSystemDefaultPlaybackDeviceDialog = TormeraGUI.EnforceNonHsdSystemDefaultPlaybackDeviceDialog.Enforce;

            // Product activation dialog
            TormeraComponents.TormeraGUICallbacks.Action_ShowProductActivationDialog = BelsaTra.LicenseDialogs.ProductActivationDlg.ShowProductActivationDialog;

            // Fulfilled Wishlist notifications
            WishlistItem.actionOnFulfilledWishlist = TormeraGUI.FulfilledWishlistsDialog.OnNewFulfilledWishlist;

            // Wishlist
            TormeraComponents.TormeraGUICallbacks.Action_ShowWishlistSettingsDialogFromOptions = TormeraGUI.WishlistJobSettingsDialog.showJobSettingsDialogFromOptions;
            TormeraComponents.TormeraGUICallbacks.Action_ShowSearchResultsDuplicatesInfo = TormeraGUI.ShowSearchResultsDuplicatesInfoDialog.showDialog;
        }

        // init current app icon from appIconUri
        private static void initCurrentAppIcon(Uri appIconUri)
        {
            if (null != appIconUri)
            {
                TormeraComponents.TormeraInfo.Instance.AppIconUri = appIconUri;

                // set as global window icon
                BelsaTra.RSControls.WPFWindow.setAppIconUri(appIconUri);

                try
                {
                    // load System.Drawing.Icon for unmanaged dialogs
                    StreamResourceInfo srInfo = Application.GetResourceStream(appIconUri);
                    System.IO.Stream iconStream = srInfo.Stream;
                    TormeraComponents.TormeraInfo.Instance.AppIconForUnmanagedDialogs = new System.Drawing.Icon(iconStream,
                        BelsaTra.Utils.User32.GetSystemMetrics(BelsaTra.Utils.User32.SystemMetrics.SM_CXSMICON),
                        BelsaTra.Utils.User32.GetSystemMetrics(BelsaTra.Utils.User32.SystemMetrics.SM_CYSMICON));
                }
                catch (Exception)
                { }
            }
        }
    }
}
