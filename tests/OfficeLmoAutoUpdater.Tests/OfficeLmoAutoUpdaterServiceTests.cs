/*
 * Runs two update passes against a local server. During the first, a fake Word process is running.
 * Because the deadline setting is 0, that pass downloads but does not install. The second pass
 * runs after Word exits and installs.
 */
using System.IO;
using Telbeno.Lmo.AutoUpdater.Service;
using Xunit;

namespace OfficeLmoAutoUpdater.Tests
{
    public class OfficeLmoAutoUpdaterServiceTests
    {
        [Fact]
        public void UpdatePassDownloadsTheUpdateAndInstallsItOnceWordIsClosed()
        {
            using (InstallerServer server = new InstallerServer())
            {
                TestEnvironment.WriteVersionData(server.Url("LmoSetup.sh"), server.Url("LmoSetup.sh"));
                TestEnvironment.PrepareInstaller();

                using (new FakeWord())
                {
                    new OfficeLmoAutoUpdaterService().RunUpdatePass();
                }
                // The empty placeholder from PrepareInstaller now holds the served script, so the
                // download happened.
                Assert.Equal(InstallerServer.Installer, File.ReadAllText(TestEnvironment.InstallerPath));
                // Word was running, so the first pass did not start the installer.
                Assert.Null(TestEnvironment.WaitForInstallerRun(1000));

                new OfficeLmoAutoUpdaterService().RunUpdatePass();
                Assert.Equal("/quiet /norestart", TestEnvironment.WaitForInstallerRun(10000));
            }
        }
    }
}
