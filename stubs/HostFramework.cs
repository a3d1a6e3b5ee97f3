// Plain stand-in for the host application's extensibility framework: the host loads a plug-in,
// hands it an app context and takes its modules; an output module runs on finished files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace TechSmith.ExtensibilityFramework
{
    /// <summary>
    /// A module that a plug-in hands to the host
    /// </summary>
    public interface IFeatureModule
    {
    }

    /// <summary>
    /// What the host gives its plug-ins: a settings folder and the plug-in context
    /// </summary>
    public interface IAppContextProvider
    {
        string SettingsRoot { get; }
        IPluginContext PluginContext { get; }
    }
}

namespace TechSmith.ExtensibilityFramework.Plugins
{
    public interface IPluginContext
    {
        IntPtr GetParentWindowHwnd();
    }

    /// <summary>
    /// The host's own context: a settings folder and the handle of its main window
    /// </summary>
    public sealed class HostAppContext : IAppContextProvider, IPluginContext
    {
        private readonly IntPtr _parentHwnd;

        public HostAppContext(string settingsRoot, IntPtr parentHwnd)
        {
            SettingsRoot = settingsRoot;
            _parentHwnd = parentHwnd;
        }

        public string SettingsRoot { get; }
        public IPluginContext PluginContext => this;
        public IntPtr GetParentWindowHwnd() => _parentHwnd;
    }

    public abstract class TechSmithPlugin
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract Icon PluginIcon { get; }

        protected IAppContextProvider ContextProvider { get; private set; }

        protected abstract IEnumerable<IFeatureModule> CreateModules(string moduleId);

        /// <summary>
        /// How the host loads the plug-in: the context first, then the modules for one module id
        /// </summary>
        public List<IFeatureModule> LoadModules(IAppContextProvider contextProvider, string moduleId)
        {
            ContextProvider = contextProvider;
            return CreateModules(moduleId).ToList();
        }
    }
}

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    public enum OutputResult
    {
        Success,
        Error,
        Canceled,
        Cancel = Canceled,
    }

    public sealed class OutputResultInfo
    {
        public OutputResult Result { get; set; }
        public string Message { get; set; }
        public string ClipboardData { get; set; }
        public List<string> OutputLocations { get; set; }
        public Action OpenOutputDestinationAction { get; set; }
    }

    public interface IOutputListener
    {
        void ReportOutputProgress(int percent, int fileIndex);
    }

    /// <summary>
    /// A produced file's format, by the extensions it is saved under
    /// </summary>
    public sealed class FileFormat
    {
        private readonly string[] _extensions;

        public FileFormat(params string[] extensions)
        {
            _extensions = extensions;
        }

        public IEnumerable<string> GetExtensions() => _extensions;
    }

    public sealed class FileMetadata
    {
        public FileMetadata(string filePath, FileFormat format)
        {
            FilePath = filePath;
            Format = format;
        }

        public string FilePath { get; }
        public FileFormat Format { get; }
    }

    public enum MenuItemOutputTiming
    {
        None,
        OnExpanded,
    }

    public interface IOutputMenuItem
    {
    }

    public sealed class ButtonOutputMenuItem : IOutputMenuItem
    {
        public ButtonOutputMenuItem(string text, Action action, MenuItemOutputTiming timing = MenuItemOutputTiming.None)
        {
            Text = text;
            Action = action;
            Timing = timing;
        }

        public string Text { get; }
        public Action Action { get; }
        public MenuItemOutputTiming Timing { get; }
    }

    public sealed class SeparatorOutputMenuItem : IOutputMenuItem
    {
    }

    public abstract class TechSmithOutput : IFeatureModule
    {
        protected TechSmithOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
        {
            PluginContext = appContextProvider.PluginContext;
            SettingsDirectory = Directory.CreateDirectory(Path.Combine(appContextProvider.SettingsRoot, plugin.Name, moduleId)).FullName;
        }

        public string SettingsDirectory { get; }
        public IPluginContext PluginContext { get; }

        public virtual bool CanCancel => false;
        public virtual bool CanReportProgress => false;
        public virtual bool CanShowOptions => false;
        public virtual bool HasMenu => false;

        public virtual List<IOutputMenuItem> GetMenu() => new List<IOutputMenuItem>();

        public virtual void ShowOptions()
        {
        }

        protected static OutputResultInfo CancelledResult => new OutputResultInfo { Result = OutputResult.Canceled };

        protected abstract Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken);

        /// <summary>
        /// How the host runs the output on its finished files
        /// </summary>
        public Task<OutputResultInfo> RunOutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
        {
            return OutputAsync(files, listener, cancelToken);
        }
    }
}
