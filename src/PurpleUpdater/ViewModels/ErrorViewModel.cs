/*
 * Carries what an error view shows and acts on: a title, a result text, a close command, the app
 * controller and exit code -1.
 */
using System.Windows;
using System.Windows.Input;
using PurpleUpdater.Commands;
using PurpleUpdater.Services;
using PurpleUpdater.Support;

namespace PurpleUpdater.ViewModels
{
	internal sealed class ErrorViewModel
	{
		const int ErrorExitCode = -1;

		readonly AppController          _appController;
		readonly string                 _errorTitle;
		readonly string                 _errorResult;
		readonly ICommand               _closeCommand;
	}
}
