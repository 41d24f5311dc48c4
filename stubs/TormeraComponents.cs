// Stand-in for the suite's ManagedInterfaces and TormeraComponents libraries: only the members that
// VelraTix calls.
using System;
using System.Collections.Generic;
using System.Globalization;

using ManagedConfig;

namespace ManagedInterfaces
{
    public interface ITormeraConfig
    {
        CommonConfig getCommonConfig();
        CaptureBackendConfig getCaptureBackendConfig();
    }

    public interface TormeraUpdaterListener
    {
        void OnUpdateDownloaded(string componentName, string componentVersion);
    }

    public interface ITormeraComponent
    {
    }

    public class BindableObject
    {
    }

    public enum ETabButtonsSelection
    {
        TAB_BUTTONS_WISHLIST,
        TAB_BUTTONS_AUTORIP,
        TAB_BUTTONS_PODCASTS,
        TAB_BUTTONS_TVPROGRAMS,
        TAB_BUTTONS_CONVERTER,
        TAB_BUTTONS_RECORD,
        TAB_BUTTONS_DOWNLOADER,
        TAB_BUTTONS_SEARCH,
        TAB_BUTTONS_MUSICTELEVISION,
        TAB_BUTTONS_DVDRIP
    }

    public class TabButtonSelectionModel
    {
        // every tab is shown
        readonly HashSet<ETabButtonsSelection> _validComponents = new HashSet<ETabButtonsSelection>((ETabButtonsSelection[])Enum.GetValues(typeof(ETabButtonsSelection)));

        public bool isValidComponent(ETabButtonsSelection tab)
        {
            return _validComponents.Contains(tab);
        }
    }
}

namespace TormeraComponents
{
    public class TormeraInfo
    {
        public static readonly TormeraInfo Instance = new TormeraInfo();

        public string CaptureBackendVersion { get; set; }
        public string TormeraKind { get; set; }
        public string AppVersion { get; set; }
        public string Language { get; set; }
        public HashSet<string> WindowsStoreLicenses { get; } = new HashSet<string>();
        public Uri AppIconUri { get; set; }
        public System.Drawing.Icon AppIconForUnmanagedDialogs { get; set; }
    }

    public static class WindowsStoreUtils
    {
        // an app store stand-in: it grants no licence
        public static HashSet<string> getLicensesFromWindowsStore()
        {
            return new HashSet<string>();
        }
    }

    public class BroadcastViewsMode
    {
        public static readonly BroadcastViewsMode Instance = new BroadcastViewsMode();

        public void setConfig(CommonConfig commonConfig) { }
    }

    public class Feedback
    {
        public static readonly Feedback Instance = new Feedback();

        public void TriggerPreSessionFeedback(object sender, EventArgs e) { }

        public void TriggerPostSessionFeedback(object sender, EventArgs e) { }
    }

    public static class UserConfirmationDialogsManager
    {
        public static void InitializeUserConfirmationDialogsManager(ManagedInterfaces.ITormeraConfig tormeraConfig) { }
    }

    public class WishlistItem
    {
        public static Action actionOnFulfilledWishlist;
    }

    public static class TormeraGUICallbacks
    {
        public static Action Action_ShowFeatureActivationDlg, Action_ShowLicenseEditDialog, Action_OpenLoginDialog,
            Action_CreateNewUserAndLogIn, Action_GetFacebookAccessToken, Action_ShowLoginDialogWithAboKey, Action_AskPassword,
            Action_ChangeEncodingProfileDialog, Action_ShowCaptureAudioSettingsDialog, Action_ShowCaptureVideoSettingsDialog,
            Action_MoAskDeleteFiles, Action_MoShowWillDeleteLastDuplicateMsg, Action_ManageDuplicates, Action_AutotagMovie,
            Action_SelectTagSearchMethod, Action_SelectApplyTagsMethod, Action_LaunchAutotaggerProgressDialog,
            Action_ShowNewTagsFromInternetDialog, Action_ShowManualTagsSearchDialog, Action_ShowAbout,
            Action_ShowProductActivationDialog, Action_ShowWishlistSettingsDialogFromOptions, Action_ShowSearchResultsDuplicatesInfo;
    }

    // a component that the suite keeps once
    public class SingletonComponent<T> : ManagedInterfaces.ITormeraComponent where T : new()
    {
        static readonly T instance = new T();

        public static T Instance()
        {
            return instance;
        }
    }
}

namespace TormeraComponents.TormeraEvents
{
    public static class TormeraEventsFacade
    {
        public static void InitInstance(CommonConfig commonConfig, bool isService) { }
    }
}

namespace TormeraComponents.Utils
{
    public static class SplashScreenHelper
    {
        public static object Instance;
    }

    // the suite asks its server; the stand-in takes the country of this machine's culture
    public class GeoLocation
    {
        public string CountryCode { get; private set; }
        public string CountryName { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public void Initialize(string language)
        {
            CountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            CountryName = RegionInfo.CurrentRegion.EnglishName;
        }
    }
}
