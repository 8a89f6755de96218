/*
 * Declares the updater's shared result and option types: one exception that carries only a
 * message, and four enums, each nested in an otherwise empty class.
 */
using System;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PurpleUpdater
{
    public class DownloadRemindLaterConfigCouldNotBeParsedException : Exception
    {
        public DownloadRemindLaterConfigCouldNotBeParsedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The enum is nested, so callers write the qualified form, for example
    /// RecheckForUpdatesStatus.Status.NewVersionIsAvailable.
    /// </summary>
    public class RecheckForUpdatesStatus
    {
        public enum Status
        {
            StillOnOldVersion,
            AppVersionIsSameOrNewer,
            NewVersionIsAvailable,
            FailedToGetTargetVersion,
            FailedToGetAssemblyVersion
        }
    }

    public class UpdateToNewVersionStatus
    {
        public enum Status
        {
            Succeeded,
            Failed,
            Aborted
        }
    }

    public class ArchiveFormat
    {
        public enum Format
        {
            Zip,
            Msi
        }
    }

    /// <summary>
    /// Inside this namespace, OperatingSystem resolves to this class, not System.OperatingSystem.
    /// </summary>
    public class OperatingSystem
    {
        public enum OS
        {
            Windows,
            Linux,
            Mac
        }
    }
}
