namespace PurpleUpdater.Enums
{
	/// <summary>
	/// Install state held by InstallViewModel; nothing in the program sets it yet.
	/// </summary>
	internal enum InstallProgressStatus
	{
	}
}
