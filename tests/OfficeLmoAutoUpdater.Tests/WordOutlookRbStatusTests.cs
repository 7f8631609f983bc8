/*
 * Checks that the status reports nothing running on a clean machine, and AtleaseOneRunning while a
 * process named WINWORD runs.
 */
using Telbeno.Lmo.AutoUpdater.BusinessLogic;
using Xunit;

namespace OfficeLmoAutoUpdater.Tests
{
    public class WordOutlookRbStatusTests
    {
        [Fact]
        public void IsAtleastOneRunningWhileWordRuns()
        {
            Assert.Equal(WordOutlookResearchbrowserProcessStatus.WordOutlookAndRbNotRunning, WordOutlookRbStatus.GetWordOutlookRbStatus);

            using (new FakeWord())
            {
                Assert.Equal(WordOutlookResearchbrowserProcessStatus.AtleaseOneRunning, WordOutlookRbStatus.GetWordOutlookRbStatus);
            }
        }
    }
}
