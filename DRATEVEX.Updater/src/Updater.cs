/*
 * Checks a web server for a newer build of an assembly, then downloads and launches its installer.
 * SearchUpdates fetches info.json from under the base URL plus the assembly name. Assigning the
 * result to LastUpdateInfo compares it with the running version and sets State, which notifies
 * listeners that every property changed. DownloadAndInstall needs that info first: it saves the
 * named file to the Downloads folder, starts it and raises CloseForUpdate, and any exception
 * clears the info.
 */
namespace DRATEVEX.Updater
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using DRATEVEX.Pc_Utils;
	using Flurl.Http;


	public class Updater : INotifyPropertyChanged
	{
		public event EventHandler UpdatesSearched;
		public event EventHandler CloseForUpdate;

		readonly string baseUrl;
		readonly string name;

		readonly Version currentVersion;
		private UpdaterState state = UpdaterState.NoUpdateInformationAvailable;
		private UpdateInfo lastUpdateInfo;
		public UpdaterState State
		{
			get => state;
			set
			{
				if (value == state)
				{
					return;
				}
				state = value;
				// Passing null tells listeners that all properties changed, so the derived flags
				// such as IsUpdateAvailable and InProgress refresh together.
				OnPropertyChanged(null);
			}
		}

		public bool IsUpdateAvailable => state == UpdaterState.UpdateIsAvailable;

		public bool IsSearching => state == UpdaterState.SearchingForUpdate;

		public bool IsDownloading => state == UpdaterState.DownloadingUpdate;

		public bool InProgress => IsDownloading || IsSearching;

		public DateTime LastUpdateCheck { get; set; } = DateTime.MinValue;
		public string AvailableVersion { get; private set; }

		public UpdateInfo LastUpdateInfo
		{
			get => lastUpdateInfo;
			set
			{
				lastUpdateInfo = value;
				LastUpdateCheck = DateTime.Now;
				if (lastUpdateInfo == null)
				{
					State = UpdaterState.NoUpdateInformationAvailable;
					return;
				}

				AvailableVersion = $"{lastUpdateInfo.Major}.{lastUpdateInfo.Minor}.{lastUpdateInfo.Revision}";

				// Compares major first, then minor, then the info's Revision against the running
				// version's Build field; for example, running 1.2.3 and offered 1.2.4 gives an
				// update, while running 1.3.0 and offered 1.2.9 does not.
				var isUpdateAvailable = lastUpdateInfo.Major > currentVersion.Major ||
				                        lastUpdateInfo.Major == currentVersion.Major &&
				                        lastUpdateInfo.Minor > currentVersion.Minor ||
				                        lastUpdateInfo.Major == currentVersion.Major &&
				                        lastUpdateInfo.Minor == currentVersion.Minor &&
				                        lastUpdateInfo.Revision > currentVersion.Build;
				State = isUpdateAvailable ? UpdaterState.UpdateIsAvailable : UpdaterState.NoUpdateAvailable;
			}
		}

		public Updater(string baseUrl, System.Reflection.Assembly assembly, string defName = "")
		{
			this.baseUrl = baseUrl;
			// Ensuring a trailing slash lets the name be appended directly when building request
			// URLs.
			if (!this.baseUrl.EndsWith("/"))
			{
				this.baseUrl += "/";
			}

			name = assembly?.GetName().Name ?? defName;
			currentVersion = assembly?.GetName().Version ?? new Version(0, 0, 0);
		}


		public async Task SearchUpdates()
		{
			try
			{
				State = UpdaterState.SearchingForUpdate;
				LastUpdateInfo = await(baseUrl + name + "/info.json")
					.GetJsonAsync<UpdateInfo>();
			}
			catch
			{
				// Any fetch or parse failure clears the info, which also sets State back to
				// NoUpdateInformationAvailable.
				LastUpdateInfo = null;
			}

			OnUpdatesSearched();
		}

		public async Task<bool> DownloadAndInstall()
		{
			var info = lastUpdateInfo;
			if (info == null)
			{
				return false;
			}
			try
			{
				State = UpdaterState.DownloadingUpdate;
				var fileName = Path.GetFileName(info.Filename);
				// Only a bare file name is accepted, so a server-supplied path cannot place the
				// download outside the Downloads folder.
				if (string.IsNullOrEmpty(fileName) || fileName != info.Filename || fileName == "." || fileName == "..")
				{
					State = UpdaterState.UpdateIsAvailable;
					return false;
				}
				var downloadFolder = KnownFolders.GetPath(KnownFolder.Downloads);
				var targetFile = Path.Combine(downloadFolder, fileName);
				await(baseUrl + name + "/" + fileName).DownloadFileAsync(downloadFolder, fileName);
				if (File.Exists(targetFile))
				{
					State = UpdaterState.UpdateIsAvailable;
					// The shell opens the file with its associated program, and listeners are then
					// asked to close the application.
					Process.Start(new ProcessStartInfo(targetFile) { UseShellExecute = true });
					OnCloseForUpdate();
					return true;
				}
			}
			catch (Exception)
			{
				LastUpdateInfo = null;
				return false;
			}
			State = UpdaterState.UpdateIsAvailable;
			return false;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}


		protected virtual void OnUpdatesSearched()
		{
			UpdatesSearched?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnCloseForUpdate()
		{
			CloseForUpdate?.Invoke(this, EventArgs.Empty);
		}
	}
}
