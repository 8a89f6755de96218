/*
 * Keeps the state an install view binds to: a progress value, a status, and started and completed
 * flags, which are announced through PropertyChanged. It also exposes an install command and holds
 * the services that command works with. A cancellation source is the only resource it releases,
 * through a Dispose that can be called more than once.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using PurpleUpdater.Commands;
using PurpleUpdater.Data.Json;
using PurpleUpdater.Data.Native;
using PurpleUpdater.Enums;
using PurpleUpdater.Services;
using PurpleUpdater.Support;
using TinyUpdater.NetStandard;

namespace PurpleUpdater.ViewModels
{
	internal sealed partial class InstallViewModel : INotifyPropertyChanged, IDisposable
	{
		readonly IInstallService                       _installService;
		readonly Data.LauncherContext                  _context;
		readonly FileLogger                            _fileLogger;
		readonly AppController                         _appController;
		readonly LauncherExecutionService              _launcherExecutionService;
		readonly VcRuntimeService                      _vcRuntimeService;
		readonly CancellationTokenSource               _cancellationTokenSource;
		bool                                           _disposed;
		bool                                           _isStarted;
		bool                                           _isCompleted;
		int                                            _progress;
		InstallProgressStatus                          _status;

		public event PropertyChangedEventHandler       PropertyChanged;
		public ICommand                                InstallCommand { get; }

		public void Dispose()
		{
			// Repeat calls return here, so the token source is disposed at most once.
			if (_disposed)
			{
				return;
			}
			// Once the source is disposed, calling Cancel on it throws ObjectDisposedException.
			_cancellationTokenSource?.Dispose();
			_disposed = true;
		}
	}
}
