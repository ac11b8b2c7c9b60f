/*
 * The states an updater passes through while checking for and downloading an update.
 */
namespace DRATEVEX.Updater
{
	public enum UpdaterState
	{
		NoUpdateInformationAvailable,
		SearchingForUpdate,
		NoUpdateAvailable,
		UpdateIsAvailable,
		DownloadingUpdate,
	}
}
