/*
 * Checks whether processes named WINWORD, OUTLOOK and ResearchBrowser are running and folds the
 * three answers into one status value. Each read of GetWordOutlookRbStatus queries the processes
 * again. Only three values come back: none running, all three running, or AtleaseOneRunning for
 * any mix.
 */
using System.Diagnostics;

namespace Telbeno.Lmo.AutoUpdater.BusinessLogic
{
    /// <summary>
    /// WordOutlookResearchbrowserProcessStatus
    /// </summary>
    public enum WordOutlookResearchbrowserProcessStatus
    {
        /// <summary>
        /// WordOutlookAndRbNotRunning
        /// </summary>
        WordOutlookAndRbNotRunning,

        /// <summary>
        /// WordOutlookAndRbRunning
        /// </summary>
        WordOutlookAndRbRunning,

        /// <summary>
        /// WordRunning
        /// </summary>
        WordRunning,

        /// <summary>
        /// OutlookRunning
        /// </summary>
        OutlookRunning,

        /// <summary>
        /// ResearchbrowserRunning
        /// </summary>
        ResearchbrowserRunning,

        /// <summary>
        /// AtleaseOneRunning
        /// </summary>
        AtleaseOneRunning,

        /// <summary>
        /// None
        /// </summary>
        None
    }

    /// <summary>
    /// WordOutlookRbStatus
    /// </summary>
    public static class WordOutlookRbStatus
    {
        /// <summary>
        /// Gets the get word outlook rb status.
        /// </summary>
        /// <value>The get word outlook rb status.</value>
        public static WordOutlookResearchbrowserProcessStatus GetWordOutlookRbStatus
        {
            // The per-application values WordRunning, OutlookRunning and ResearchbrowserRunning
            // are only intermediate results here and are never returned, nor is None.
            get
            {
                var wordStatus = WordOutlookResearchbrowserProcessStatus.None;
                Process[] wordProcessResult = Telbeno.Lmo.Common.Helpers.GetProcessesByName("WINWORD");
                // A null result from the helper and an empty array both count as not running.
                if (wordProcessResult != null && wordProcessResult.Length > 0)
                {
                    wordStatus = WordOutlookResearchbrowserProcessStatus.WordRunning;
                }

                var outlookStatus = WordOutlookResearchbrowserProcessStatus.None;
                Process[] outlookProcessResult = Telbeno.Lmo.Common.Helpers.GetProcessesByName("OUTLOOK");
                if (outlookProcessResult != null && outlookProcessResult.Length > 0)
                {
                    outlookStatus = WordOutlookResearchbrowserProcessStatus.OutlookRunning;
                }

                var researchbrowserStatus = WordOutlookResearchbrowserProcessStatus.None;
                Process[] researchbrowserProcessResult = Telbeno.Lmo.Common.Helpers.GetProcessesByName("ResearchBrowser");
                if (researchbrowserProcessResult != null && researchbrowserProcessResult.Length > 0)
                {
                    researchbrowserStatus = WordOutlookResearchbrowserProcessStatus.ResearchbrowserRunning;
                }

                // Example: Word and Outlook running without ResearchBrowser matches neither of the
                // first two tests and yields AtleaseOneRunning; so does any single application
                // running alone.
                var processStatus = WordOutlookResearchbrowserProcessStatus.None;
                if ((wordStatus == WordOutlookResearchbrowserProcessStatus.None)
                    && (outlookStatus == WordOutlookResearchbrowserProcessStatus.None)
                    && (researchbrowserStatus == WordOutlookResearchbrowserProcessStatus.None))
                {
                    // Nothing running
                    processStatus = WordOutlookResearchbrowserProcessStatus.WordOutlookAndRbNotRunning;
                }
                else if ((wordStatus == WordOutlookResearchbrowserProcessStatus.WordRunning)
                         && (outlookStatus == WordOutlookResearchbrowserProcessStatus.OutlookRunning)
                         && (researchbrowserStatus == WordOutlookResearchbrowserProcessStatus.ResearchbrowserRunning))
                {
                    // Everything running
                    processStatus = WordOutlookResearchbrowserProcessStatus.WordOutlookAndRbRunning;
                }
                else
                {
                    // Some, but not all, of the applications are running
                    processStatus = WordOutlookResearchbrowserProcessStatus.AtleaseOneRunning;
                }

                return processStatus;
            }
        }
    }
}
