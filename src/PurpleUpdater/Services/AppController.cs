namespace PurpleUpdater.Services
{
	/// <summary>
	/// Held by the view models; nothing in the program calls into it yet.
	/// </summary>
	internal sealed class AppController
	{
	}
}
