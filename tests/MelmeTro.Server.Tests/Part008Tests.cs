using System.IO;
using System.Reflection;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part008Tests
    {
        private static string LogText()
        {
            string log = Path.Combine(Path.GetDirectoryName(typeof(ExecPSCommand.PSExec).Assembly.Location), "SolutionInstallation.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        private static int Run(params string[] args)
        {
            MethodInfo main = typeof(ExecPSCommand.PSExec).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void RemoveSolutionComposesQuotedCommandsInOrder()
        {
            int before = LogText().Length;
            int rc = Run("remove_spsolution", "o'brien.wsp");
            string log = LogText().Substring(before);
            Assert.Equal(0, rc);
            int uninstall = log.IndexOf("Invoking PS command: Uninstall-SPSolution -Identity 'o''brien.wsp' -AllWebApplications");
            int job = log.IndexOf("Invoking PS command: Start-SPAdminJob");
            int remove = log.IndexOf("Invoking PS command: Remove-SPSolution -Identity 'o''brien.wsp'");
            Assert.True(uninstall >= 0 && uninstall < job && job < remove, log);
        }

        [Fact]
        public void UnknownOrMissingCommandExitsWithOne()
        {
            Assert.Equal(1, Run("deploy_everything"));
            Assert.Equal(1, Run());
        }
    }
}
