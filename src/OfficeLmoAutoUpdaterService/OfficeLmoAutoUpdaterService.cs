/*
 * Runs one update pass on a background thread when the Windows service starts. RunUpdatePass loads
 * the pending downloads and downloads each one. It then polls whether Word, Outlook and
 * ResearchBrowser have all closed, for up to a configured number of minutes, and installs only if
 * they have. Each DownloadAndInstallData travels from VersionDataLoader through its AutoUpdater,
 * and DownloadStatus decides whether installation is attempted. Interval and deadline are read
 * from AppSettingReader.Current for each download.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Telbeno.Lmo.AutoUpdater.BusinessLogic;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.AutoUpdater.Service
{
    /// <summary>
    /// OfficeLmoAutoUpdaterService
    /// </summary>
    public class OfficeLmoAutoUpdaterService : ServiceBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeLmoAutoUpdaterService"/> class.
        /// </summary>
        public OfficeLmoAutoUpdaterService()
        {
            ServiceName = "OfficeLmoAutoUpdaterService";
        }

        /// <summary>
        /// Starts one update pass on a background thread.
        /// </summary>
        /// <param name="args">The start arguments.</param>
        protected override void OnStart(string[] args)
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.OnStart: Starting update pass");
            // OnStart must return promptly to the service control manager, so the pass, which can
            // sleep for minutes, runs on its own thread.
            var updateThread = new Thread(this.RunUpdatePass);
            // A background thread does not keep the process alive, so stopping the service is not
            // held up by a pass still waiting.
            updateThread.IsBackground = true;
            updateThread.Start();
        }

        /// <summary>
        /// Downloads the pending update and installs it once Word, Outlook and ResearchBrowser are closed.
        /// </summary>
        public void RunUpdatePass()
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.RunUpdatePass: Reading version data");
            VersionDataLoader versionDataLoader = new VersionDataLoader();
            // Null means the version data names no download, for example an empty URL or a status
            // without a matching entry.
            if (versionDataLoader.GetDownloadAndInstallData == null)
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.RunUpdatePass: No update to download");
                return;
            }

            foreach (DownloadAndInstallData downloadAndInstallData in versionDataLoader.GetDownloadAndInstallData.Values)
            {
                BusinessLogic.AutoUpdater autoUpdater = new BusinessLogic.AutoUpdater(downloadAndInstallData);
                autoUpdater.StartDownload();
                // StartDownload reports its outcome through DownloadStatus on the shared data
                // object; anything other than Downloaded skips installation for this entry only.
                if (downloadAndInstallData.DownloadStatus != DownloadState.Downloaded)
                {
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.RunUpdatePass: Update not downloaded " + downloadAndInstallData.DownloadUri);
                    continue;
                }

                // Used as milliseconds by Thread.Sleep below.
                int installationsInterval = AppSettingReader.Current.InstallationsInterval;
                // With 3 minutes and a 10000 ms interval the loop sleeps about 18 times; with 0,
                // as in the tests, the deadline has already passed at the first check, so the
                // status is read once and never waited on.
                DateTime endTime = DateTime.Now.AddMinutes(AppSettingReader.Current.EndTimeMinutesToAdd);
                WordOutlookResearchbrowserProcessStatus processStatus = WordOutlookRbStatus.GetWordOutlookRbStatus;
                // The status is read before the first sleep, so if nothing is running the
                // installation starts without delay.
                while (processStatus != WordOutlookResearchbrowserProcessStatus.WordOutlookAndRbNotRunning && DateTime.Now < endTime)
                {
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.RunUpdatePass: Waiting for next interval " + installationsInterval + ", status is " + processStatus);
                    Thread.Sleep(installationsInterval);
                    processStatus = WordOutlookRbStatus.GetWordOutlookRbStatus;
                }

                // Checked again because the loop also ends when the deadline passes while a
                // program is still open.
                if (processStatus == WordOutlookResearchbrowserProcessStatus.WordOutlookAndRbNotRunning)
                {
                    autoUpdater.StartInstallation();
                }
                else
                {
                    // Nothing is installed in this pass; a later pass must try again.
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.RunUpdatePass: Installation waits for Word, Outlook and ResearchBrowser to close");
                }
            }
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::OfficeLmoAutoUpdaterService.RunUpdatePass: Update pass complete");
        }
    }
}
