using System.IO;
using Xunit;

namespace PelreLia.Tests {
    [Collection("App")]
    public class MainWindowTests {
        private readonly AppFixture app;

        public MainWindowTests(AppFixture app) { this.app = app; }

        [Fact]
        public void StartMakesTheDataFolderAndMainWindow() {
            Assert.True(File.Exists(Path.Combine(TestData.Dir, "config.json")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(TestData.Dir, "logs")));
            Assert.True(app.Form.Visible);
            Assert.True(app.Core.Connected);
        }
    }
}
