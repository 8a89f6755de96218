namespace PurpleUpdater.Data
{
	/// <summary>
	/// Held by InstallViewModel; nothing in the program calls into it yet.
	/// </summary>
	internal sealed class LauncherContext
	{
	}
}
