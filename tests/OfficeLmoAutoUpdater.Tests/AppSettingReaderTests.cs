/*
 * Checks that AppSettingReader.Current returns the five values from the test project's
 * configuration, and that a configuration with bad or missing keys yields the defaults. The second
 * check runs in a separate AppDomain, which has its own static state and its own configuration
 * file.
 */
using System;
using System.IO;
using Telbeno.Lmo.AutoUpdater.BusinessLogic;
using Xunit;

namespace OfficeLmoAutoUpdater.Tests
{
    public class AppSettingReaderTests
    {
        [Fact]
        public void ReadsTheFiveSettingsFromTheConfig()
        {
            AppSettingReader settings = AppSettingReader.Current;

            Assert.Equal(2, settings.DownloadRetryCount);
            Assert.Equal(100, settings.DownloadRetryInterval);
            Assert.Equal("/quiet /norestart", settings.LmoInstallerCmdLineArgument);
            Assert.Equal(100, settings.InstallationsInterval);
            // Zero makes the service's wait loop give up at once, which the service test relies
            // on.
            Assert.Equal(0, settings.EndTimeMinutesToAdd);
        }

        [Fact]
        public void FallsBackToDefaultsWhereAKeyIsMissingOrNotANumber()
        {
            string configFile = Path.GetTempFileName();
            // downloadretrycount is not a number, installationsinterval is empty and the other
            // three keys are missing.
            File.WriteAllText(configFile, "<configuration><appSettings><add key=\"downloadretrycount\" value=\"three\" /><add key=\"installationsinterval\" value=\"\" /></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("defaults", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });

            // DoCallBack runs ReadSettings inside the new domain; its result comes back as a
            // single string through the domain's data slots.
            domain.DoCallBack(ReadSettings);

            // Reads as retry count 3, retry interval 300000, empty installer argument, interval
            // 10000 and 3 minutes to wait.
            Assert.Equal("3 300000 [] 10000 3", domain.GetData("settings"));
            AppDomain.Unload(domain);
        }

        private static void ReadSettings()
        {
            AppSettingReader settings = AppSettingReader.Current;
            AppDomain.CurrentDomain.SetData("settings", string.Format("{0} {1} [{2}] {3} {4}", settings.DownloadRetryCount, settings.DownloadRetryInterval, settings.LmoInstallerCmdLineArgument, settings.InstallationsInterval, settings.EndTimeMinutesToAdd));
        }
    }
}
