using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points ProgramData, the home folder, the Mono registry and TEMP at a fresh temporary
    /// folder before any test touches them.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root;

        static TestEnv()
        {
            Root = Path.Combine(Path.GetTempPath(), "suite-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            foreach (string name in new[] { "ProgramData", "HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "TEMP", "TMPDIR" })
            {
                string dir = Path.Combine(Root, name);
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable(name, dir);
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        /// <summary>
        /// Gives the shared-memory blocks a fresh event folder, so that listeners left by earlier
        /// tests in this process hear none of the next test's commands.
        /// </summary>
        public static void NewShareMemoryFolder()
        {
            ObdeDex.OtoCopyContext.getDirectoryShareMemory();
            typeof(ObdeDex.OtoCopyContext).GetField("_DirectoryShareMemory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, NewDir("sharememory"));
        }

        public static string NewDir(string name)
        {
            string dir = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
