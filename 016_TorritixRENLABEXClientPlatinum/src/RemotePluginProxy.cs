/*
 * Builds a runtime proxy for a framework plugin interface that forwards each call to the plugin
 * found through the agent's plugin manager, after waiting for that plugin to exist and report a
 * running condition. Create wires the proxy to plugin-start and condition-change events and
 * captures any plugin already loaded; those handlers keep _service and _serviceState current.
 * Invoke blocks the calling thread on ValidateAsync, which polls both fields within two timeouts,
 * then calls the real plugin's method and rethrows the inner exception of reflection failures.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.RENLABEX.Client.Platinum
{
    public class RemotePluginProxy : DispatchProxy
    {
        /// <summary>
        /// Each timeout bounds its own wait in ValidateAsync, so one call can wait up to their sum,
        /// 20 seconds with these defaults.
        /// </summary>
        public TimeSpan InitializationTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan AvailabilityTimeout { get; set; } = TimeSpan.FromSeconds(10);

        private Type _pluginType;
        private IAgent _agent;
        private IFrameworkPlugin _service;
        private PluginCondition _serviceState;

        internal static TService Create<TService>(IAgent agent)
            where TService : IFrameworkPlugin
        {
            // DispatchProxy.Create returns an object implementing TService whose calls route to
            // Invoke; the cast recovers the proxy instance so its fields can be set.
            var service = Create<TService, RemotePluginProxy>();

            var pluginProxy = service as RemotePluginProxy;
            agent.PluginManager.PluginsStarted += pluginProxy.PluginManager_PluginsStarted;

            pluginProxy._pluginType = typeof(TService);
            pluginProxy._agent = agent;

            pluginProxy._service = agent.PluginManager.FindPluginByType<TService>(PluginResolution.CheckLoaded);
            if (pluginProxy._service is IFrameworkPluginConditionNotification runningService)
            {
                runningService.PluginConditionChangeHandler += pluginProxy.Condition_PluginConditionChangeHandler;
                // Called once directly so the current condition is read now rather than only after
                // the next change.
                pluginProxy.Condition_PluginConditionChangeHandler(runningService, EventArgs.Empty);
            }

            return service;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Takes the last CancellationToken argument, or default if the method has none, so the
            // caller's token can also end the waits.
            var cancellationToken = args?.OfType<CancellationToken>().LastOrDefault() ?? default;
            ValidateAsync(cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();

            try
            {
                return targetMethod.Invoke(_service, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so callers see the plugin's own exception;
                // rethrowing it this way resets its stack trace.
                throw ex.InnerException ?? ex;
            }
        }

        private async Task ValidateAsync(CancellationToken ct)
        {
            if (!await WaitForConditionAsync(InitializationTimeout, () => _service != null, ct).ConfigureAwait(false))
            {
                throw new InvalidOperationException("Service not initialized.");
            }

            if (!await WaitForConditionAsync(AvailabilityTimeout, () => _serviceState is PluginRunningCondition, ct).ConfigureAwait(false))
            {
                throw new InvalidOperationException("Service not available.");
            }
        }

        private async Task<bool> WaitForConditionAsync(TimeSpan timeout, Func<bool> condition, CancellationToken ct)
        {
            if (condition())
            {
                return true;
            }

            // Linking means either the caller's token or the timeout ends the loop; both land in
            // the catch and return false, so caller cancellation surfaces as a not-initialized or
            // not-available error rather than a cancellation.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCts.CancelAfter(timeout);

            try
            {
                while (true)
                {
                    timeoutCts.Token.ThrowIfCancellationRequested();

                    if (condition())
                    {
                        return true;
                    }

                    // Polls every 200 ms, so a 10-second timeout allows about 50 checks.
                    await Task.Delay(TimeSpan.FromMilliseconds(200), timeoutCts.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private async void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.ChangedPlugins == null)
            {
                return;
            }

            if (!e.ChangedPlugins.Any())
            {
                return;
            }

            // Reacts only when a started plugin's runtime type is assignable to the proxied
            // interface.
            if (!e.ChangedPlugins.Any(plugin =>
            {
                return _pluginType.IsAssignableFrom(plugin.GetType());
            }))
            {
                return;
            }

            _service = _agent.PluginManager.FindPluginByType(_pluginType, PluginResolution.CheckLoaded);

            if (_service is IFrameworkPluginConditionNotification notifyingService)
            {
                notifyingService.PluginConditionChangeHandler += Condition_PluginConditionChangeHandler;
                _serviceState = await notifyingService.CurrentConditionAsync().ConfigureAwait(false);
            }
        }

        private async void Condition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            if (!(_service is IFrameworkPluginConditionNotification notifyingService))
            {
                return;
            }

            _serviceState = await notifyingService.CurrentConditionAsync().ConfigureAwait(false);
        }
    }
}
