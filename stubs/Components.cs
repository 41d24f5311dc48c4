// Stand-in for the suite's business-logic components and their UI callbacks: only the members that
// VelraTix calls.
using System;

using BelsaTra.Utils;
using ManagedInterfaces;
using TormeraComponents;

namespace Dashboard
{
    public class DashboardTormeraComponent : ITormeraComponent { }
}

namespace AutoRip
{
    public class AutoRipTormeraComponent : SingletonComponent<AutoRipTormeraComponent> { }
}

namespace Wishlist
{
    public class WishlistTormeraComponent : SingletonComponent<WishlistTormeraComponent> { }
}

namespace Podcast
{
    public class PodcastTormeraComponent : ITormeraComponent { }
}

namespace TVPrograms
{
    public class TVProgramsTormeraComponent : ITormeraComponent { }
}

namespace Converter
{
    public class ConverterTormeraComponent : SingletonComponent<ConverterTormeraComponent> { }
}

namespace SearchMusic
{
    public class SearchMusicTormeraComponent : SingletonComponent<SearchMusicTormeraComponent> { }
}

namespace MusicTelevision
{
    public class MusicTelevisionTormeraComponent : ITormeraComponent { }
}

namespace DVDRip
{
    public class DVDRipTormeraComponent : ITormeraComponent { }
}

namespace MOPComponent
{
    public class MOPTormeraComponent : ITormeraComponent
    {
        public object getMoInterfaceForPPQ()
        {
            return this;
        }
    }
}

namespace PostProcessing
{
    public class PostProcessingComponent : ITormeraComponent
    {
        public PostProcessingComponent(object moInterfaceForPPQ) { }
    }
}

namespace Options
{
    public class OptionsTormeraComponent : SingletonComponent<OptionsTormeraComponent> { }
}

namespace GlobalPlayer
{
    public class GlobalPlayerComponent : ITormeraComponent { }
}

namespace PluginsManager
{
    public static class PluginsManagerUICallbacks
    {
        public static Action actionImportPluginInfoDlg;
    }
}

namespace Capture
{
    public class CaptureTormeraComponent : SingletonComponent<CaptureTormeraComponent>, TormeraUpdaterListener
    {
        public void OnUpdateDownloaded(string componentName, string componentVersion)
        {
            Logger.Instance().WriteLog(LogLevels.Info, "CaptureTormeraComponent::OnUpdateDownloaded() - " + componentName + " " + componentVersion + " waits to be installed at the next start.");
        }
    }

    public static class CaptureUICallbacks
    {
        public static Action ShowAskToOpenBrowserDialog, ShowNotEnoughRamToStartVideoRecordingDialog, ShowAverageRamForVideoRecordingDialog,
            ShowComputerRunningOnBatteryDialog, ShowQueuedRecordingResultsDialog, EnforceNonHsdSystemDefaultPlaybackDeviceDialog;
        public static object PickVideoStickerWindowCreator;
    }
}
