using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PluginTests
{
    /// <summary>D1/M1: the log files of both plug-ins (each plug-in has its own LogFile) in their logs folders.</summary>
    [Collection("Plugins")]
    public class LogFileTests
    {
        public LogFileTests(PluginHost host) { }

        /// <summary>probe.log of the plug-in's LogFile: its addToLog and shutdown.</summary>
        private static Tuple<Action<string>, Action> NewLog(string pluginDir, int count)
        {
            if (pluginDir == PluginHost.DaltedorDir)
            {
                var log = new DALTEDOR.Global.LogFile("probe", 99, count);
                return Tuple.Create<Action<string>, Action>(log.addToLog, log.shutdown);
            }
            var other = new MibeTo.Global.LogFile("probe", 99, count);
            return Tuple.Create<Action<string>, Action>(other.addToLog, other.shutdown);
        }

        /// <summary>The logs folder without any probe files, and the path of probe.log in it.</summary>
        private static string Clean(string pluginDir)
        {
            string logs = Path.Combine(pluginDir, "logs");
            foreach (string file in Directory.GetFiles(logs, "probe*"))
                File.Delete(file);
            if (Directory.Exists(Path.Combine(logs, "probe.log")))
                Directory.Delete(Path.Combine(logs, "probe.log"));
            return Path.Combine(logs, "probe.log");
        }

        [Fact]
        public void LogsKeepWritingWhenTheOldLogCannotBeArchivedOrTheFileOpened()
        {
            foreach (string dir in new[] { PluginHost.DaltedorDir, PluginHost.MibeToDir })
            {
                // the archive names of the next seconds are taken: the start cannot archive the old log
                string probe = Clean(dir);
                File.WriteAllText(probe, "alt\n");
                for (int s = 0; s < 3; s++)
                    File.WriteAllText(Path.Combine(dir, "logs", "probe." + DateTime.Now.AddSeconds(s).ToString("20yyMMddHHmmss") + ".log"), "");
                var log = NewLog(dir, 9);
                log.Item1("erste Zeile");
                log.Item2();
                Assert.Contains("erste Zeile", File.ReadAllText(probe));

                // count 0 keeps no archives
                Clean(dir);
                File.WriteAllText(probe, "alt\n");
                File.WriteAllText(Path.Combine(dir, "logs", "probe.20200101000000.log"), "");
                log = NewLog(dir, 0);
                log.Item1("neu");
                log.Item2();
                Assert.Equal(new[] { probe }, Directory.GetFiles(Path.Combine(dir, "logs"), "probe*"));
                Assert.DoesNotContain("alt", File.ReadAllText(probe));

                // a folder holds the log's name: the lines cannot be written, and callers go on
                Clean(dir);
                Directory.CreateDirectory(probe);
                log = NewLog(dir, 9);
                var caller = new Thread(() => { log.Item1("a"); Thread.Sleep(100); log.Item1("b"); }) { IsBackground = true };
                caller.Start();
                Assert.True(caller.Join(3000), dir);
                log.Item2();
                Clean(dir);
            }
            // a name too short for a log file makes none, and shuts down as well
            new DALTEDOR.Global.LogFile("kurz").shutdown();
        }
    }
}
