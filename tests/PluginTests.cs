/*
 * The test builds the plug-in against a new temp settings path and loads the module named
 * "SharePointOutput". It checks that exactly one SharePointOutput comes back and that the plug-in
 * icon is 16 pixels wide. It then checks the module's menu, in order: a title button with no
 * action, shown when expanded; a separator; an Account button; and an Options button. The two
 * action buttons are matched by the name of the method their Action calls.
 */
using System;
using System.IO;
using System.Linq;
using CommonManagedRes;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;

namespace SharePoint.Tests
{
    public class PluginTests
    {
        [Fact]
        public void HostLoadsTheOutputModuleWithItsIconAndMenu()
        {
            var plugin = new SharePointPlugin();
            var context = new HostAppContext(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), IntPtr.Zero);

            var module = Assert.IsType<SharePointOutput>(Assert.Single(plugin.LoadModules(context, "SharePointOutput")));
            // The icon is disposed as soon as its width has been read.
            using (var icon = plugin.PluginIcon)
                Assert.Equal(16, icon.Width);

            var menu = module.GetMenu();
            Assert.Equal(4, menu.Count);
            var output = Assert.IsType<ButtonOutputMenuItem>(menu[0]);
            Assert.Equal(PluginResources.SharePoint_SharePointMenuTitle, output.Text);
            Assert.Equal(MenuItemOutputTiming.OnExpanded, output.Timing);
            Assert.Null(output.Action);
            Assert.IsType<SeparatorOutputMenuItem>(menu[1]);
            var account = Assert.IsType<ButtonOutputMenuItem>(menu[2]);
            // Each tuple checks a button's text and its target method together in one assertion.
            Assert.Equal((PluginResources.MenuTextAccount, "ShowAccountWindow"), (account.Text, account.Action.Method.Name));
            var options = Assert.IsType<ButtonOutputMenuItem>(menu[3]);
            Assert.Equal((PluginResources.MenuTextOptions, nameof(SharePointOutput.ShowOptions)), (options.Text, options.Action.Method.Name));
        }
    }
}
