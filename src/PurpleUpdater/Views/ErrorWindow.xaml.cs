using System.Windows;

namespace PurpleUpdater.Views
{
	public partial class ErrorWindow : Window
	{
	}
}
