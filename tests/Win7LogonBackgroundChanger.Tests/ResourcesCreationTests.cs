using System.IO;
using System.Reflection;
using Xunit;

namespace Win7LogonBackgroundChanger.Tests
{
    public class ResourcesCreationTests
    {
        private static string written(string name)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(ResourcesCreation).Assembly.Location), name);
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        [Fact]
        public void scriptsGrantAndRemoveTheRightsOnTheBackgroundsFolder()
        {
            ResourcesCreation.createCmdFile();
            string enable = written("enable background change.cmd");
            Assert.Contains("mkdir \"\\oobe\\info\\backgrounds\"", enable);
            Assert.Contains("icacls \"\\oobe\\info\\backgrounds\" /grant *S-1-5-11:(OI)(CI)M", enable);

            ResourcesCreation.createCmdDisableFile();
            string disable = written("disable background change.cmd");
            Assert.Contains("icacls \"\\oobe\\info\\backgrounds\" /remove:g *S-1-5-11", disable);
        }
    }
}
