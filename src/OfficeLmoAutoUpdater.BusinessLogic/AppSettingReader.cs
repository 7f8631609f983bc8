using System.Collections.Specialized;
using System.Configuration;

namespace Telbeno.Lmo.AutoUpdater.BusinessLogic
{
    /// <summary>
    /// AppSettingReader
    /// </summary>
    public class AppSettingReader
    {
        private static AppSettingReader m_AppSettingReaderInstance;
        private NameValueCollection m_appSettings;

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public static AppSettingReader Current
        {
            // Created on first access and reused for every later call, so the settings collection
            // is captured only once per process.
            get { return m_AppSettingReaderInstance ?? (m_AppSettingReaderInstance = new AppSettingReader()); }
        }

        private AppSettingReader()
        {
            // Every property below looks its key up in this collection on each get; nothing is
            // cached as a parsed value.
            m_appSettings = ConfigurationManager.AppSettings;
        }

        /// <summary>
        /// Gets the download retry count.
        /// </summary>
        /// <value>The download retry count.</value>
        public int DownloadRetryCount
        {
            get
            {
                int downloadRetryCount = 0;
                // A missing key (null) or non-integer text falls back to 3. Zero or negative
                // values parse and are returned unchanged.
                if (!int.TryParse(m_appSettings["downloadretrycount"], out downloadRetryCount))
                {
                    downloadRetryCount = 3;
                }
                return downloadRetryCount;
            }
        }

        /// <summary>
        /// Gets the download retry interval.
        /// </summary>
        /// <value>The download retry interval.</value>
        public int DownloadRetryInterval
        {
            get
            {
                int downloadRetryInterval = 0;
                if (!int.TryParse(m_appSettings["downloadretryinterval"], out downloadRetryInterval))
                {
                    downloadRetryInterval = 300000;
                }
                return downloadRetryInterval;
            }
        }

        /// <summary>
        /// Gets the LMO installer CMD line argument.
        /// </summary>
        /// <value>The LMO installer CMD line argument.</value>
        public string LmoInstallerCmdLineArgument
        {
            get
            {
                // No default here: an absent key returns null.
                return m_appSettings["lmoinstallercmdlineargument"];
            }
        }

        /// <summary>
        /// Gets the installations interval.
        /// </summary>
        /// <value>The installations interval.</value>
        public int InstallationsInterval
        {
            get
            {
                int installationsInterval = 10000;
                // TryParse sets the out value to 0 when it fails, so the initial 10000 is lost and
                // must be assigned again below.
                if (!int.TryParse(m_appSettings["installationsinterval"], out installationsInterval))
                {
                    installationsInterval = 10000;
                }
                return installationsInterval;
            }
        }

        /// <summary>
        /// Gets the end time minutes to add.
        /// </summary>
        /// <value>The end time minutes to add.</value>
        public int EndTimeMinutesToAdd
        {
            get
            {
                int endTimeMinutesToAdd = 3;
                // Same as above: a failed parse leaves 0, so the 3 is restored afterwards.
                if (!int.TryParse(m_appSettings["endtimeminutestoadd"], out endTimeMinutesToAdd))
                {
                    endTimeMinutesToAdd = 3;
                }
                return endTimeMinutesToAdd;
            }
        }
    }
}
