// Plain stand-in for the client-framework agent (Torritix.Client.Framework), the host program that loads
// plug-ins such as 016's PlatinumClientSdk and the Platinum request handler that lives in the agent.
// It holds the interfaces the plug-ins see, and Agent: a minimal host that holds plug-ins, starts them
// (OnStartPlugin, then PluginsStarted with the plug-ins just started) and finds them by type.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Common
{
    /// <summary>Any plug-in of the agent.</summary>
    public interface IFrameworkPlugin
    {
    }

    /// <summary>A plug-in that reports its condition (running or not).</summary>
    public interface IFrameworkPluginConditionNotification
    {
        event EventHandler PluginConditionChangeHandler;

        Task<PluginCondition> CurrentConditionAsync();
    }

    public interface ILog
    {
        void Info(string message);

        void Error(Exception exception, string message);
    }

    public enum PluginResolution
    {
        /// <summary>Only plug-ins that are loaded already.</summary>
        CheckLoaded
    }

    public class PluginsStartedEventArgs : EventArgs
    {
        public PluginsStartedEventArgs(IEnumerable<IFrameworkPlugin> changedPlugins)
        {
            ChangedPlugins = changedPlugins;
        }

        public IEnumerable<IFrameworkPlugin> ChangedPlugins { get; }
    }
}

namespace Torritix.Client.Framework.Common.PluginConditions
{
    public class PluginCondition
    {
    }

    public class PluginRunningCondition : PluginCondition
    {
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public string Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public bool AllowDynamicResolving { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public string Support { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyKnownTypesAttribute : Attribute
    {
        public DependencyKnownTypesAttribute(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; }
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent
    {
        IPluginManager PluginManager { get; }

        string ProductName { get; }

        string ProductVersion { get; }

        object CreateLog(string logId, Type owner);

        IFrameworkPlugin FindPluginByType(Type pluginType);
    }

    /// <summary>A plug-in that the agent starts and stops.</summary>
    public interface IAgentPlugin
    {
        AgentPluginInfo GetAgentPluginInfo();

        void OnStartPlugin();

        void OnStopPlugin();
    }

    public interface IPluginManager
    {
        event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        T FindPluginByType<T>(PluginResolution resolution) where T : IFrameworkPlugin;

        IFrameworkPlugin FindPluginByType(Type pluginType, PluginResolution resolution);

        Task<T> FindPluginByTypeAsync<T>() where T : IFrameworkPlugin;
    }

    public class AgentPluginInfo
    {
        public string PluginName;
        public Guid PluginGuid;
        public string PluginVersion;
        public string PluginDescription;
        public string PluginApiVersion;
        public bool PluginEnabled;
    }
}

namespace Torritix.Client.Framework.Agent
{
    /// <summary>The agent of this process, once it has started; null in a program that runs without one.</summary>
    public static class AgentInstance
    {
        public static IAgent Current { get; set; }
    }

    /// <summary>The host: holds the plug-ins handed to Add and starts them with Start.</summary>
    public class AgentStandIn : IAgent, IPluginManager
    {
        private readonly List<IFrameworkPlugin> _plugins = new List<IFrameworkPlugin>();
        private readonly HashSet<IFrameworkPlugin> _started = new HashSet<IFrameworkPlugin>();

        public AgentStandIn(string productName, string productVersion)
        {
            ProductName = productName;
            ProductVersion = productVersion;
        }

        public event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        public IPluginManager PluginManager => this;

        public string ProductName { get; }

        public string ProductVersion { get; }

        public object CreateLog(string logId, Type owner) => new TraceLog(logId);

        public void Add(IFrameworkPlugin plugin)
        {
            lock (_plugins) _plugins.Add(plugin);
        }

        /// <summary>Starts the plug-ins not started yet, then tells every listener which ones started.</summary>
        public void Start()
        {
            AgentInstance.Current = this;
            List<IFrameworkPlugin> starting;
            lock (_plugins) starting = _plugins.Where(_started.Add).ToList();
            foreach (IAgentPlugin plugin in starting.OfType<IAgentPlugin>())
            {
                plugin.OnStartPlugin();
            }

            PluginsStarted?.Invoke(this, new PluginsStartedEventArgs(starting));
        }

        public IFrameworkPlugin FindPluginByType(Type pluginType) => FindPluginByType(pluginType, PluginResolution.CheckLoaded);

        public T FindPluginByType<T>(PluginResolution resolution) where T : IFrameworkPlugin
            => (T)FindPluginByType(typeof(T), resolution);

        public IFrameworkPlugin FindPluginByType(Type pluginType, PluginResolution resolution)
        {
            lock (_plugins) return _started.FirstOrDefault(pluginType.IsInstanceOfType);
        }

        public Task<T> FindPluginByTypeAsync<T>() where T : IFrameworkPlugin
            => Task.FromResult(FindPluginByType<T>(PluginResolution.CheckLoaded));

        private class TraceLog : ILog
        {
            private readonly string _logId;

            public TraceLog(string logId)
            {
                _logId = logId;
            }

            public void Info(string message) => Trace.TraceInformation("{0}: {1}", _logId, message);

            public void Error(Exception exception, string message) => Trace.TraceError("{0}: {1}: {2}", _logId, message, exception);
        }
    }
}
