/*
 * Hosts the buttons that search for and download updates on the Updater supplied as the
 * DataContext; both handlers assume that it is set.
 */
namespace DRATEVEX.Updater.WPF
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for UpdaterControl.xaml
	/// </summary>
	public partial class UpdaterControl : UserControl
	{
		public UpdaterControl()
		{
			InitializeComponent();
		}

		public Updater Updater => DataContext as Updater;

		private async void OnDownloadUpdates(object sender, RoutedEventArgs e)
		{
			await Updater.DownloadAndInstall();
		}

		private async void OnSearchUpdates(object sender, RoutedEventArgs e)
		{
			await Updater.SearchUpdates();
		}
	}
}
