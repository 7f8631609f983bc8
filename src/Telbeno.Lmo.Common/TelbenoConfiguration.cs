using System;
using System.Globalization;
using System.IO;

namespace Telbeno.Lmo.Common
{
    /// <summary>
    /// TelbenoConfiguration
    /// </summary>
    public class TelbenoConfiguration
    {
        private static TelbenoConfiguration m_TelbenoConfigurationInstance;
        /// <summary>
        /// The roaming application data of the account the process runs as, so a service reads its
        /// own account's folder.
        /// </summary>
        private readonly string m_TelbenoUserFolderPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}ZalsaRen{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.DirectorySeparatorChar);

        /// <summary>
        /// Gets the telbeno configuration instance.
        /// </summary>
        /// <value>The telbeno configuration instance.</value>
        public static TelbenoConfiguration TelbenoConfigurationInstance
        {
            // Created on first use without a lock; concurrent first calls may build two instances,
            // and both hold the same path.
            get { return m_TelbenoConfigurationInstance ?? (m_TelbenoConfigurationInstance = new TelbenoConfiguration()); }
        }

        /// <summary>
        /// Private, so the only instance comes from TelbenoConfigurationInstance.
        /// </summary>
        private TelbenoConfiguration()
        {
        }

        /// <summary>
        /// Gets the telbeno user folder path, ending in the directory separator.
        /// </summary>
        /// <value>The telbeno user folder path.</value>
        public string TelbenoUserFolderPath
        {
            get { return m_TelbenoUserFolderPath; }
        }
    }
}
