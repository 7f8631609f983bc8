/*
 * Runs AutoUpdater against a local InstallerServer, with VersionData.xml written to point at it.
 * The tests check a successful download, retrying a missing file until it ends in Error, and
 * starting the installer only after a download.
 */
using System.IO;
using System.Threading.Tasks;
using Telbeno.Lmo.AutoUpdater.BusinessLogic;
using Xunit;

namespace OfficeLmoAutoUpdater.Tests
{
    public class AutoUpdaterTests
    {
        [Fact]
        public void DownloadsTheServedFile()
        {
            using (InstallerServer server = new InstallerServer())
            {
                // The same URL for both bitnesses, so the test is independent of the machine.
                TestEnvironment.WriteVersionData(server.Url("LmoSetup.sh"), server.Url("LmoSetup.sh"));
                DownloadAndInstallData data = new VersionDataLoader().GetDownloadAndInstallData[0];
                // Removing any earlier copy makes sure the file read below comes from this
                // download.
                File.Delete(data.LocalDownloadPath);
                AutoUpdater autoUpdater = new AutoUpdater(data);

                autoUpdater.StartDownload();

                Assert.Equal(DownloadState.Downloaded, data.DownloadStatus);
                Assert.Equal(InstallerServer.Installer, File.ReadAllText(data.LocalDownloadPath));

                // Once downloaded, another start returns at once without downloading again.
                Assert.True(Task.Run(() => autoUpdater.StartDownload()).Wait(5000));
                // A count of one shows that the second StartDownload sent no request.
                Assert.Equal(1, server.RequestCount);
            }
        }

        [Fact]
        public void TriesAMissingFileMaxRetryCountTimesAndEndsInError()
        {
            using (InstallerServer server = new InstallerServer())
            {
                // The server answers 404 to any path but /LmoSetup.sh.
                TestEnvironment.WriteVersionData(server.Url("missing/LmoSetup.sh"), server.Url("missing/LmoSetup.sh"));
                DownloadAndInstallData data = new VersionDataLoader().GetDownloadAndInstallData[0];

                new AutoUpdater(data).StartDownload();

                Assert.Equal(DownloadState.Error, data.DownloadStatus);
                // Two requests match the configured retry count of 2.
                Assert.Equal(2, server.RequestCount);
            }
        }

        [Fact]
        public void StartsTheInstallerWithItsArgumentsOnlyOnceDownloaded()
        {
            using (InstallerServer server = new InstallerServer())
            {
                TestEnvironment.WriteVersionData(server.Url("LmoSetup.sh"), server.Url("LmoSetup.sh"));
                TestEnvironment.PrepareInstaller();
                AutoUpdater autoUpdater = new AutoUpdater(new VersionDataLoader().GetDownloadAndInstallData[0]);

                autoUpdater.StartDownload();
                autoUpdater.StartInstallation();
                // The served script writes its arguments to InstallerRunPath, so the text read
                // back is the command line the installer received.
                Assert.Equal("/quiet /norestart", TestEnvironment.WaitForInstallerRun(10000));

                File.Delete(TestEnvironment.InstallerRunPath);
                // A fresh data object is still NotStarted, so StartInstallation without a download
                // must not run the installer.
                new AutoUpdater(new VersionDataLoader().GetDownloadAndInstallData[0]).StartInstallation();
                Assert.Null(TestEnvironment.WaitForInstallerRun(1000));
            }
        }
    }
}
