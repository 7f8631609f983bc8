/*
 * Checks which download VersionDataLoader builds from VersionData.xml: the URL for this machine's
 * bitness taken from the entry matching the update status, with paths, arguments and retry
 * settings. It also checks that an empty URL, or a status with no matching entry, gives no
 * download.
 */
using System;
using System.IO;
using Telbeno.Lmo.AutoUpdater.BusinessLogic;
using Telbeno.Lmo.Common;
using Xunit;

namespace OfficeLmoAutoUpdater.Tests
{
    public class VersionDataLoaderTests
    {
        [Fact]
        public void ReadsTheDownloadOfTheUpdateStatusForThisMachinesBitness()
        {
            TestEnvironment.WriteVersionData("http://127.0.0.1/lmo/LmoSetup64.exe", "http://127.0.0.1/lmo/LmoSetup32.exe");
            string fileName = Environment.Is64BitOperatingSystem ? "LmoSetup64.exe" : "LmoSetup32.exe";
            string downloadFolder = Path.GetDirectoryName(TestEnvironment.InstallerPath);
            // Removing the downloads folder shows that the loader creates it.
            if (Directory.Exists(downloadFolder))
            {
                Directory.Delete(downloadFolder, true);
            }

            VersionDataLoader versionDataLoader = new VersionDataLoader();

            // Exactly one entry is produced, stored under key 0.
            DownloadAndInstallData data = Assert.Single(versionDataLoader.GetDownloadAndInstallData.Values);
            Assert.Same(data, versionDataLoader.GetDownloadAndInstallData[0]);
            Assert.Equal(new Uri("http://127.0.0.1/lmo/" + fileName), data.DownloadUri);
            Assert.Equal(Path.Combine(downloadFolder, fileName), data.LocalDownloadPath);
            Assert.Equal(downloadFolder, data.WorkingDirectory);
            Assert.Equal(fileName, data.FileName);
            Assert.Equal("/quiet /norestart", data.Arguments);
            Assert.Equal(100, data.DownloadRetryInterval);
            Assert.Equal(2, data.MaxRetryCount);
            Assert.Equal(DownloadState.NotStarted, data.DownloadStatus);
            Assert.True(Directory.Exists(downloadFolder));
            // GetVersionError holds the selected entry's XML, so it contains both the status and
            // the 32-bit URL.
            Assert.Contains("status=\"update\"", versionDataLoader.GetVersionError);
            Assert.Contains("LmoSetup32.exe", versionDataLoader.GetVersionError);
        }

        [Fact]
        public void GivesNoDownloadForAnEmptyUrlOrAStatusWithoutItsEntry()
        {
            // Empty URLs give no download at all.
            TestEnvironment.WriteVersionData("", "");

            Assert.Null(new VersionDataLoader().GetDownloadAndInstallData);

            // Status "current" with no entries leaves both the download data and the version error
            // null.
            File.WriteAllText(TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml",
                "<versionconfig><versionupdate status=\"current\" /><versionupdatedata /></versionconfig>");
            VersionDataLoader versionDataLoader = new VersionDataLoader();

            Assert.Null(versionDataLoader.GetDownloadAndInstallData);
            Assert.Null(versionDataLoader.GetVersionError);
        }
    }
}
