/*
 * Reads the user's VersionData.xml once, in the constructor, and turns it into at most one
 * download entry for an update installer. The constructor loads the XML and takes the status
 * attribute of versionconfig/versionupdate. It then picks the versionerror element with the same
 * status. ReadDownloadLinks chooses the 64- or 32-bit URL for the operating system, and
 * PrepareDownloadData fills a DownloadAndInstallData from that URL and from AppSettingReader.
 * GetLocalDownloadPath and GetFileName place the target file in a shared downloads folder, which
 * CreateDownloadFolder creates. Without the file, the matching versionerror or a URL,
 * GetDownloadAndInstallData returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.AutoUpdater.BusinessLogic
{
    /// <summary>
    /// VersionDataLoader
    /// </summary>
    public class VersionDataLoader
    {
        /// <summary>
        /// Plain concatenation, so TelbenoUserFolderPath has to end with a directory separator for
        /// this to name a file inside that folder.
        /// </summary>
        private readonly string m_VersionDataXmlPath = TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml";
        /// <summary>
        /// The common application data folder followed by ZalsaRen and Downloads. It ends in a
        /// separator, so GetLocalDownloadPath can append a file name directly.
        /// </summary>
        private readonly string m_DownloadPath = string.Format(CultureInfo.CurrentCulture, "{0}{1}ZalsaRen{1}Downloads{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.DirectorySeparatorChar);
        private XDocument m_VersionDocument;
        private XElement m_VersionUpdate;
        private XElement m_VersionError;
        private string m_VersionStatus;
        /// <summary>
        /// Keyed by the entry's Id. It stays null unless PrepareDownloadData gets a non-empty URL,
        /// and otherwise holds exactly one entry, with key 0.
        /// </summary>
        private Dictionary<int, DownloadAndInstallData> m_DownloadAndInstallData;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionDataLoader"/> class.
        /// </summary>
        public VersionDataLoader()
        {
            // Without the file, every field above stays null and no download folder is created.
            if (File.Exists(m_VersionDataXmlPath))
            {
                using (FileStream inputStream = new FileStream(m_VersionDataXmlPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // A DTD in the file makes the load fail with an XmlException rather than being
                    // processed, and with no resolver no external resources are fetched.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(inputStream, readerSettings))
                    {
                        m_VersionDocument = XDocument.Load(reader);
                    }
                }

                // The file must contain versionconfig/versionupdate with a status attribute;
                // otherwise the next line throws NullReferenceException out of the constructor.
                m_VersionUpdate = m_VersionDocument.XPathSelectElement("versionconfig/versionupdate");

                m_VersionStatus = m_VersionUpdate.Attribute("status").Value;

                // Picks the versionerror whose status attribute equals the one just read; for
                // example, status 2 selects versionerror[@status='2']. No match leaves
                // m_VersionError null.
                m_VersionError = m_VersionDocument.XPathSelectElement(string.Format(CultureInfo.CurrentCulture, "versionconfig/versionupdatedata/versionerror[@status='{0}']", m_VersionStatus));

                // The folder is created after the links are read, whether or not a download entry
                // resulted.
                this.ReadDownloadLinks();
                this.CreateDownloadFolder();
            }
        }

        /// <summary>
        /// Gets the get version error.
        /// </summary>
        /// <value>The get version error.</value>
        public string GetVersionError
        {
            get
            {
                // Returns the whole versionerror element as XML text, or null when none matched or
                // no file was loaded.
                return m_VersionError?.ToString();
            }
        }

        /// <summary>
        /// Gets the get download and install data.
        /// </summary>
        /// <value>The get download and install data.</value>
        public Dictionary<int, DownloadAndInstallData> GetDownloadAndInstallData
        {
            get
            {
                return m_DownloadAndInstallData;
            }
        }

        /// <summary>
        /// Reads the download links.
        /// </summary>
        private void ReadDownloadLinks()
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.ReadDownloadLinks: Reading download links");
            // Wrapping the element in a new document makes it the root, so the relative XPath
            // versionerror can find it. When m_VersionError is null, nothing is added and
            // downloadsNode comes back null.
            XDocument downloadLinks = new XDocument(m_VersionError);
            XElement downloadsNode = downloadLinks.XPathSelectElement("versionerror");
            XElement downloadUrl;
            if (downloadsNode == null)
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.ReadDownloadLinks: Download URL's not found in versiondata.xml");
                return;
            }

            // The choice follows the operating system, not whether this process is 64-bit; element
            // names are matched case-sensitively.
            if (Environment.Is64BitOperatingSystem)
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.ReadDownloadLinks: Reading 64 bit download URL");
                downloadUrl = downloadsNode.Element("download64Url");
            }
            else
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.ReadDownloadLinks: Reading 32 bit download URL");
                downloadUrl = downloadsNode.Element("download32Url");
            }
            if (downloadUrl == null)
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.ReadDownloadLinks: Download URL is not found in versiondata.xml");
                return;
            }
            // Only the chosen element's text is passed on; an empty element yields no entry.
            this.PrepareDownloadData(downloadUrl.Value, DownloadType.LmoUpdate);
        }

        /// <summary>
        /// Prepares the download data.
        /// </summary>
        /// <param name="downloadUri">The download URI.</param>
        /// <param name="downloadType">Type of the download.</param>
        private void PrepareDownloadData(string downloadUri,
            DownloadType downloadType)
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.PrepareDownloadData: Populating download data");
            if (string.IsNullOrEmpty(downloadUri))
            {
                return;
            }
            // A new dictionary is made on each call, so only one entry exists. Count is 0 here,
            // which gives the entry Id 0 and key 0.
            m_DownloadAndInstallData = new Dictionary<int, DownloadAndInstallData>();

            DownloadAndInstallData downloadInstallData = new DownloadAndInstallData();
            downloadInstallData.Id = m_DownloadAndInstallData.Count;
            downloadInstallData.DownloadType = downloadType;
            // An invalid or relative URL string throws UriFormatException, which propagates out of
            // the constructor.
            downloadInstallData.DownloadUri = new Uri(downloadUri);
            downloadInstallData.LocalDownloadPath = this.GetLocalDownloadPath(downloadInstallData.DownloadUri, downloadType);
            downloadInstallData.DownloadStatus = DownloadState.NotStarted;
            // Settings are copied once. Unparseable retry values fall back to 3 attempts and
            // 300000 ms in AppSettingReader, while a missing argument setting leaves Arguments
            // null.
            downloadInstallData.Arguments = AppSettingReader.Current.LmoInstallerCmdLineArgument;
            downloadInstallData.DownloadRetryInterval = AppSettingReader.Current.DownloadRetryInterval;
            downloadInstallData.MaxRetryCount = AppSettingReader.Current.DownloadRetryCount;
            downloadInstallData.InstallerType = InstallerType.ExeInstaller;
            // Split from the local path so that StartInstallation can run the file by name from
            // its own folder.
            downloadInstallData.WorkingDirectory = Path.GetDirectoryName(downloadInstallData.LocalDownloadPath);
            downloadInstallData.FileName = Path.GetFileName(downloadInstallData.LocalDownloadPath);
            downloadInstallData.IsDownloadRequired = true;

            m_DownloadAndInstallData.Add(m_DownloadAndInstallData.Count, downloadInstallData);
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.PrepareDownloadData: Download data populated");
        }

        /// <summary>
        /// Gets the local download path.
        /// </summary>
        /// <param name="downloadUri">The download URI.</param>
        /// <param name="downloadType">Type of the download.</param>
        /// <returns></returns>
        private string GetLocalDownloadPath(Uri downloadUri,
            DownloadType downloadType)
        {
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.GetLocalDownloadPath: Preparing local download path for file");
            string fileName = GetFileName(downloadUri);
            if (string.IsNullOrEmpty(fileName))
            {
                try
                {
                    // Path.GetTempFileName creates an empty file in the temp folder, and only its
                    // name is kept. An IOException drops through to the random-name fallback.
                    fileName = Path.GetFileName(Path.GetTempFileName());
                    AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.GetLocalDownloadPath: Prepared temporary download file name");
                }
                catch (IOException ioException)
                {
                    fileName = null;
                }
            }
            else
            {
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.GetLocalDownloadPath: Download file name extracted from URL");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                Random random = new Random();
                // For example, Next() returning 12345 with LmoUpdate gives tmp12345LmoUpdate.exe.
                fileName = string.Format(CultureInfo.CurrentCulture, "tmp{0}{1}.exe", random.Next(), downloadType.ToString());
                AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.GetLocalDownloadPath: Prepared temporary download file name");
            }

            string localDownloadPath = m_DownloadPath + fileName;
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.GetLocalDownloadPath: Download file path prepared");
            return localDownloadPath;
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="downloadUri">The download URI.</param>
        /// <returns></returns>
        private static string GetFileName(Uri downloadUri)
        {
            // Returns the last entry of the URL's Segments as it stands. A null URL, or an
            // ArgumentException or IndexOutOfRangeException while reading the segments, gives
            // null.
            AddInTrace.WriteLine("OfficeLmoAutoUpdaterService::VersionDataLoader.GetFileName: Preparing local download file name");
            if (downloadUri == null)
            {
                return null;
            }

            string fileName = null;
            try
            {
                fileName = downloadUri.Segments[downloadUri.Segments.Length - 1];
            }
            catch (ArgumentException argumentEx)
            {
                fileName = null;
            }
            catch (IndexOutOfRangeException indexOutOfRangeEx)
            {
                fileName = null;
            }
            return fileName;
        }

        /// <summary>
        /// Creates the download folder.
        /// </summary>
        private void CreateDownloadFolder()
        {
            // CreateDirectory also creates any missing parent folders; the Exists check only skips
            // the call when the folder is already there.
            if (!Directory.Exists(m_DownloadPath))
            {
                Directory.CreateDirectory(m_DownloadPath);
            }
        }
    }
}
