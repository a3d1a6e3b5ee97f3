using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharePoint;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace SharePointExample
{
    /// <summary>
    /// Does the host's part and no more: loads the plug-in, lists its module's menu and, given a
    /// file, runs the module's output on it
    /// </summary>
    internal static class Program
    {
        private sealed class ConsoleListener : IOutputListener
        {
            public void ReportOutputProgress(int percent, int fileIndex) => Console.WriteLine("Progress: " + percent + "%");
        }

        private static int Main(string[] args)
        {
            var plugin = new SharePointPlugin();
            var context = new HostAppContext(Path.Combine(Path.GetTempPath(), "SharePointExample"), IntPtr.Zero);
            var module = (TechSmithOutput)plugin.LoadModules(context, "SharePointOutput").Single();

            Console.WriteLine("Plug-in: " + plugin.Name + " " + plugin.Id);
            using (var icon = plugin.PluginIcon)
                Console.WriteLine("Icon: " + icon.Width + "x" + icon.Height);
            Console.WriteLine("Menu:");
            foreach (var item in module.GetMenu())
                Console.WriteLine(item is ButtonOutputMenuItem button ? "  " + button.Text : "  ----");

            if (args.Length == 0)
                return 0;

            try
            {
                var file = new FileMetadata(Path.GetFullPath(args[0]), new FileFormat(Path.GetExtension(args[0])));
                var result = module.RunOutputAsync(new[] { file }, new ConsoleListener(), CancellationToken.None).GetAwaiter().GetResult();
                Console.WriteLine("Result: " + result.Result);
                Console.WriteLine("Message: " + result.Message);
                Console.WriteLine("ClipboardData: " + result.ClipboardData);
                return result.Result == OutputResult.Success ? 0 : 1;
            }
            catch (Exception e)
            {
                Console.WriteLine("Stopped: " + e.GetType().Name + ": " + e.Message);
                return 1;
            }
        }
    }
}
