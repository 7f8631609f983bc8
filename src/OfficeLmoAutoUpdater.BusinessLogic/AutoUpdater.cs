/*
 * Downloads one installer described by a DownloadAndInstallData object and, once it is on disk,
 * launches it. StartDownload hands Download to Retry. Each Download attempt increments the shared
 * RetryCount, runs DownloadFile on a separate thread, joins it, and then reads the DownloadStatus
 * that DownloadFile wrote to the same data object. Retry sleeps DownloadRetryInterval between
 * failed attempts and stops on success or when RetryCount reaches MaxRetryCount. StartInstallation
 * only starts the process when the status is Downloaded, so it has to follow a successful
 * StartDownload; otherwise it just logs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.AutoUpdater.BusinessLogic
{
    /// <summary>
    /// AutoUpdater
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// Shared state for every step: the retry counters, the download target, and the
        /// DownloadStatus that DownloadFile writes and that Download, Retry and StartInstallation
        /// read. The caller's object is held by reference, so the caller sees the final status and
        /// RetryCount.
        /// </summary>
        private DownloadAndInstallData m_DownloadAndInstallData;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoUpdater"/> class.
        /// </summary>
        /// <param name="downloadAndInstallData">The download and install data.</param>
        public AutoUpdater(DownloadAndInstallData downloadAndInstallData)
        {
            m_DownloadAndInstallData = downloadAndInstallData;
        }

        /// <summary>
        /// Starts the download.
        /// </summary>
        public void StartDownload()
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartDownload: Start called");
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartDownload: Calling: Retry for the first time");
            // Blocks the calling thread until all attempts end. With the default settings of 3
            // retries and 300000 ms, a run of failures takes three tries and two five-minute
            // waits.
            Retry(this.Download);
        }

        /// <summary>
        /// Loops until retryMethod returns true or RetryCount reaches MaxRetryCount. The count is
        /// only advanced inside Download, so the loop relies on retryMethod doing that. Example
        /// with MaxRetryCount 3 and every attempt failing: count 1, sleep; count 2, sleep; count 3,
        /// then 3 &lt; 3 is false, so there is no sleep and the loop ends.
        /// </summary>
        private void Retry(Func<bool> retryMethod)
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Retry: Retry called");
            bool result = false;
            do
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Retry: Calling method to download updates");
                result = retryMethod.Invoke();
                // The sleep is skipped after the last allowed attempt, so a final failure returns
                // straight away.
                if (!result && m_DownloadAndInstallData.RetryCount < m_DownloadAndInstallData.MaxRetryCount)
                {
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Retry: Waiting for next interval " + m_DownloadAndInstallData.DownloadRetryInterval);
                    try
                    {
                        // Thread.Sleep rejects negative values other than -1 with
                        // ArgumentOutOfRangeException. That exception is logged and the next
                        // attempt starts with no wait; a value of -1 blocks indefinitely.
                        Thread.Sleep(m_DownloadAndInstallData.DownloadRetryInterval);
                    }
                    catch (ArgumentOutOfRangeException argumentOutOfRangeException)
                    {
                        AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Retry: Exception occurred");
                        AddInTrace.WriteException(argumentOutOfRangeException);
                    }
                }
            }
            while (result == false && m_DownloadAndInstallData.RetryCount < m_DownloadAndInstallData.MaxRetryCount);

            // Only logs the outcome; callers learn it from DownloadStatus on the data object.
            if (result == true)
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Retry: Update download successful");
            }
            else
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Retry: Update download unsuccessful");
            }
        }

        /// <summary>
        /// Makes one attempt and reports whether the file is now present. An already Downloaded
        /// status returns true without counting an attempt. When RetryCount has reached
        /// MaxRetryCount it returns false without trying, so a MaxRetryCount of 0 means no download
        /// is ever made.
        /// </summary>
        private bool Download()
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Download: Download called");
            bool result = m_DownloadAndInstallData.DownloadStatus == DownloadState.Downloaded;
            try
            {
                if ((m_DownloadAndInstallData.DownloadStatus != DownloadState.Downloaded) &&
                    (m_DownloadAndInstallData.RetryCount < m_DownloadAndInstallData.MaxRetryCount))
                {
                    // Counted before the attempt, so a try that throws below still uses up one
                    // retry.
                    m_DownloadAndInstallData.RetryCount++;
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Download: Starting download " + m_DownloadAndInstallData.DownloadUri + " . Retry count is : " + m_DownloadAndInstallData.RetryCount);
                    // DownloadFile runs on its own thread, but Join makes this call wait for it,
                    // so the status read below is the one that thread left behind.
                    var downloadThread = new Thread(new ParameterizedThreadStart(this.DownloadFile));
                    downloadThread.Start(m_DownloadAndInstallData);
                    downloadThread.Join();
                    // Any status other than Error counts as success.
                    if (m_DownloadAndInstallData.DownloadStatus == DownloadState.Error)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (ThreadStateException threadStateException)
            {
                // Failures to create, start or join the worker thread are logged and count as a
                // failed attempt, which Retry may repeat.
                result = false;
                AddInTrace.WriteException(threadStateException);
            }
            catch (OutOfMemoryException outOfMemoryException)
            {
                result = false;
                AddInTrace.WriteException(outOfMemoryException);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                result = false;
                AddInTrace.WriteException(invalidOperationException);
            }
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.Download: Download complete is " + result.ToString());
            return result;
        }

        /// <summary>
        /// Thread body. It takes the data as object because ParameterizedThreadStart requires that,
        /// and it returns without touching any status when given anything other than a
        /// DownloadAndInstallData.
        /// </summary>
        private void DownloadFile(object data)
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.DownloadFile: Triggering file download");
            DownloadAndInstallData downloadAndInstallData = data as DownloadAndInstallData;

            if (downloadAndInstallData == null)
            {
                return;
            }

            // Set before the transfer; each exit path below replaces it with Downloaded or Error.
            downloadAndInstallData.DownloadStatus = DownloadState.Downloading;

            using (WebClient client = new WebClient())
            {
                try
                {
                    // Blocks until the whole file is written to LocalDownloadPath. The target
                    // folder must already exist; for data built by VersionDataLoader, that class
                    // creates it.
                    client.DownloadFile(downloadAndInstallData.DownloadUri,
                        downloadAndInstallData.LocalDownloadPath);

                    this.UpdateDownloadStatus(downloadAndInstallData,
                        DownloadState.Downloaded);
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.DownloadFile: Download successful " + downloadAndInstallData.DownloadUri.ToString());
                }
                catch (ArgumentNullException argumentNullException)
                {
                    // Argument, network and unsupported-path failures each set Error and return,
                    // so Download reports false and Retry may try again.
                    AddInTrace.WriteException(argumentNullException);
                    this.UpdateDownloadStatus(downloadAndInstallData,
                        DownloadState.Error);
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.DownloadFile: Error occurred in file download " + downloadAndInstallData.DownloadUri.ToString() + ", Error: " + argumentNullException.StackTrace);
                    return;
                }
                catch (WebException webException)
                {
                    AddInTrace.WriteException(webException);
                    this.UpdateDownloadStatus(downloadAndInstallData,
                        DownloadState.Error);
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.DownloadFile: Error occurred in file download " + downloadAndInstallData.DownloadUri.ToString() + ", Error: " + webException.StackTrace);
                    return;
                }
                catch (NotSupportedException notSupportEx)
                {
                    AddInTrace.WriteException(notSupportEx);
                    this.UpdateDownloadStatus(downloadAndInstallData,
                        DownloadState.Error);
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.DownloadFile: Error occurred in file download " + downloadAndInstallData.DownloadUri.ToString() + ", Error: " + notSupportEx.StackTrace);
                    return;
                }
            }
            // Reached only after a successful transfer, since every catch returns.
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.DownloadFile: File download triggered");
        }

        /// <summary>
        /// Starts the installation.
        /// </summary>
        public void StartInstallation()
        {
            // Launches the downloaded installer without waiting for it to exit. Nothing is started
            // unless the status is Downloaded, so calling this before a successful StartDownload
            // only logs.
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: StartInstallation called");
            if (m_DownloadAndInstallData.DownloadStatus == DownloadState.Downloaded)
            {
                using (Process process = new Process())
                {
                    // For data built by VersionDataLoader, FileName holds only the file name and
                    // WorkingDirectory its folder, both split from LocalDownloadPath.
                    process.StartInfo.WorkingDirectory = m_DownloadAndInstallData.WorkingDirectory;
                    process.StartInfo.FileName = m_DownloadAndInstallData.FileName;
                    process.StartInfo.Arguments = m_DownloadAndInstallData.Arguments;
                    // The runas verb asks the shell to start the installer with elevation.
                    process.StartInfo.Verb = "runas";
                    try
                    {
                        AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: Triggering installer from " + m_DownloadAndInstallData.LocalDownloadPath);
                        // Disposing the Process object at the end of the using block only releases
                        // this handle; the installer keeps running.
                        process.Start();
                    }
                    catch (ObjectDisposedException objectDisposedException)
                    {
                        AddInTrace.WriteException(objectDisposedException);
                        AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: Error occurred while installing " + m_DownloadAndInstallData.LocalDownloadPath + ", Error: " + objectDisposedException.StackTrace);
                        return;
                    }
                    catch (System.ComponentModel.Win32Exception win32Exception)
                    {
                        // A Win32Exception arises when the file cannot be started, for example
                        // when it is not in WorkingDirectory. Like the other failures, it is
                        // logged and the method returns without retrying.
                        AddInTrace.WriteException(win32Exception);
                        AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: Error occurred while installing " + m_DownloadAndInstallData.LocalDownloadPath + ", Error: " + win32Exception.StackTrace);
                        return;
                    }
                    catch (InvalidOperationException invalidOperationException)
                    {
                        AddInTrace.WriteException(invalidOperationException);
                        AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: Error occurred while installing " + m_DownloadAndInstallData.LocalDownloadPath + ", Error: " + invalidOperationException.StackTrace);
                        return;
                    }
                }
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: Triggered installer from " + m_DownloadAndInstallData.LocalDownloadPath);
            }
            else
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::AutoUpdater.StartInstallation: The file was not downloaded. Hence, cannot start installation.");
            }
        }

        /// <summary>
        /// Writes the state to this instance's data object after checking that the given object is
        /// not null. DownloadFile passes that same object, received from Download, so the change is
        /// visible to Download after Join.
        /// </summary>
        private void UpdateDownloadStatus(DownloadAndInstallData downloadAndInstallData, DownloadState downloadState)
        {
            if (downloadAndInstallData != null)
            {
                m_DownloadAndInstallData.DownloadStatus = downloadState;
            }
        }
    }
}
