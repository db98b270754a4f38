using Xunit;

namespace Tests
{
    public class ConnectorTests
    {
        private const string Exe = "OneNoteNativeConnector.exe";

        [Fact]
        public void StartWithoutOneNoteRepliesNotInstalled()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = new HelperProcess(Exe, home))
            {
                Assert.Equal("<connectorcomm><response result=\"failure\"><error>OneNote is not installed.</error></response></connectorcomm>", connector.Read());
            }
        }

        [Fact]
        public void StartWithRegisteredOneNoteAnswersRequests()
        {
            using (TestHome home = new TestHome())
            {
                Assert.Equal(0, HelperProcess.Run("OneNote.exe", home));
                using (HelperProcess connector = new HelperProcess(Exe, home))
                {
                    connector.Send("<connectorcomm><request><updatedocument><file>a.iml</file><identifier>X</identifier></updatedocument></request></connectorcomm>");
                    Assert.Equal("<connectorcomm><response result=\"success\"><identifier>X</identifier></response></connectorcomm>", connector.Read());
                }
            }
        }
    }
}
