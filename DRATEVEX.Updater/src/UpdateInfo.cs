namespace DRATEVEX.Updater
{
	/// <summary>
	/// The content of {AssemblyName}/info.json on the update server: the version offered and the file to download.
	/// </summary>
	public class UpdateInfo
	{
		public int Major { get; set; }
		public int Minor { get; set; }
		public int Revision { get; set; }
		public string Filename { get; set; }
	}
}
