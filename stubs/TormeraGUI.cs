// Stand-in for the suite's WPF user interface (TormeraGUI): only the members that VelraTix calls. MainWnd is
// an empty window; the dialogs show nothing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using ManagedInterfaces;

namespace TormeraGUI
{
    public class MainWnd : Window
    {
        public readonly List<ITormeraComponent> BusinessLogics = new List<ITormeraComponent>();

        public MainWnd(List<ITormeraComponent> tormeraInterfaces, TormeraKernel.TormeraView tormeraView) { }

        public void InitializeTabs(TabButtonSelectionModel tabSelectionModel) { }

        public void MainWnd_Closing(object sender, CancelEventArgs e) { }

        public static void shutDownCef() { }
    }

    public class RSSplashScreenWrapper { }
    public class GenericDialogAPIWnd4Kernel { }
    public class PickVideoStickerWindowCreator { }

    public static class Warning9Removal { public static void RemoveWarning9() { } }

    public static class LoginDialogWhenNotLoggedIn
    {
        public static void ShowLoginDialog() { }
        public static void ShowLoginDialogWithAboKey() { }
    }

    public static class MoAskDeleteFilesDialog
    {
        public static void AskDeleteFiles() { }
        public static void ShowWillDeleteLastDuplicateMsg() { }
    }

    public static class CreateAccountDialog { public static void CreateNewUserAndLogIn() { } }
    public static class TabConverterNormalView { public static void ChangeEncodingProfileDialog() { } }
    public static class CaptureAudioSettingsDialog { public static void Execute() { } }
    public static class CaptureVideoSettingsDialog { public static void Execute() { } }
    public static class MoDuplicatesDialog { public static void manageDuplicates() { } }
    public static class MovieAutotaggingDialog { public static void autotagMovie() { } }
    public static class AutoCompleteTags_SelectTagSearchMethodDialog { public static void selectMethod() { } }
    public static class AutoCompleteTags_SelectApplyTagsMethodDialog { public static void selectMethod() { } }
    public static class AutoCompleteTags_ProgressDialog { public static void launchProgressDialog() { } }
    public static class AutoCompleteTags_NewTagsDialog { public static void showNewTags() { } }
    public static class AutoCompleteTags_ManualTagsSearchDialog { public static void getArtistAndTitle() { } }
    public static class AboutBox { public static void showAbout() { } }
    public static class AskToOpenBrowserDlg { public static void ShowAskOpenBrowserDialog() { } }
    public static class NotEnoughRamToStartVideoRecordingDialog { public static void ShowNotEnoughRamToStartVideoRecordingDialog() { } }
    public static class AverageRamForVideoRecordingDialog { public static void ShowAverageRamForVideoRecordingDialog() { } }
    public static class ComputerRunningOnBatteryDialog { public static void ShowComputerRunningOnBatteryDialog() { } }
    public static class QueuedRecordingResultsDialog { public static void ShowQueuedRecordingResultsDialog() { } }
    public static class EnforceNonHsdSystemDefaultPlaybackDeviceDialog { public static void Enforce() { } }
    public static class FulfilledWishlistsDialog { public static void OnNewFulfilledWishlist() { } }
    public static class WishlistJobSettingsDialog { public static void showJobSettingsDialogFromOptions() { } }
    public static class ShowSearchResultsDuplicatesInfoDialog { public static void showDialog() { } }
}

namespace TormeraGUI.TormeraLogin
{
    public static class ShowFbLogin { public static void GetFbAccessToken() { } }
    public static class AskPassword { public static void askPassword() { } }
}

namespace TormeraGUI.UserConfirmationDialogs
{
    public static class ImportPluginInfoDlg { public static void ImportPluginInfo() { } }
}

namespace TormeraGUI.TormeraSync
{
    public class TormeraSyncUiService { }
}
