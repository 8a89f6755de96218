using System.Windows;

namespace PurpleUpdater.Views
{
	public partial class InstallWindow : Window
	{
	}
}
