/*
 * Events an updater reports, with explicit codes 0 to 7 that stay fixed if members are reordered.
 */
namespace Presenter.Updater
{
    internal enum UpdaterEvent
    {
        Unknow = 0,
        DownloadStarted = 1,
        DownloadProcess = 2,
        DownloadCompleted = 3,
        Busy = 4,
        GetVersionError = 5,
        LastestEquiped = 6,
        LastestDownloaded = 7
    }
}
