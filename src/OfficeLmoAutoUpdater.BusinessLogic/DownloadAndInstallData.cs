using System;

namespace Telbeno.Lmo.AutoUpdater.BusinessLogic
{
    /// <summary>
    /// DownloadState
    /// </summary>
    public enum DownloadState
    {
        /// <summary>
        /// NotStarted
        /// </summary>
        NotStarted,

        /// <summary>
        /// Downloading
        /// </summary>
        Downloading,

        /// <summary>
        /// Downloaded
        /// </summary>
        Downloaded,

        /// <summary>
        /// Error
        /// </summary>
        Error
    }

    /// <summary>
    /// DownloadType
    /// </summary>
    public enum DownloadType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// LmoUpdate
        /// </summary>
        LmoUpdate,

        /// <summary>
        /// Other
        /// </summary>
        Other,

        /// <summary>
        /// Nuance
        /// </summary>
        Nuance
    }

    /// <summary>
    /// InstallerType
    /// </summary>
    public enum InstallerType
    {
        /// <summary>
        /// ExeInstaller
        /// </summary>
        ExeInstaller,

        /// <summary>
        /// MsiInstaller
        /// </summary>
        MsiInstaller
    }

    /// <summary>
    /// DownloadAndInstallData
    /// </summary>
    public class DownloadAndInstallData
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the download URI.
        /// </summary>
        /// <value>The download URI.</value>
        public Uri DownloadUri { get; set; }

        /// <summary>
        /// Gets or sets the local download path.
        /// </summary>
        /// <value>The local download path.</value>
        public string LocalDownloadPath { get; set; }

        /// <summary>
        /// Gets or sets the download status.
        /// </summary>
        /// <value>The download status.</value>
        public DownloadState DownloadStatus { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>The retry count.</value>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the download error.
        /// </summary>
        /// <value>The download error.</value>
        public string DownloadError { get; set; }

        /// <summary>
        /// Gets or sets the type of the download.
        /// </summary>
        /// <value>The type of the download.</value>
        public DownloadType DownloadType { get; set; }

        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        public string Arguments { get; set; }

        /// <summary>
        /// Gets or sets the download retry interval.
        /// </summary>
        /// <value>The download retry interval.</value>
        public int DownloadRetryInterval { get; set; }

        /// <summary>
        /// Gets or sets the maximum retry count.
        /// </summary>
        /// <value>The maximum retry count.</value>
        public int MaxRetryCount { get; set; }

        /// <summary>
        /// Gets or sets the type of the installer.
        /// </summary>
        /// <value>The type of the installer.</value>
        public InstallerType InstallerType { get; set; }

        /// <summary>
        /// Gets or sets the working directory.
        /// </summary>
        /// <value>The working directory.</value>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is download required.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is download required; otherwise, <c>false</c>.
        /// </value>
        public bool IsDownloadRequired { get; set; }
    }
}
