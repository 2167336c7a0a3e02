using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.RENLABEX.Client.Platinum;
using Torritix.RENLABEX.Platinum.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Xunit;

namespace Tests.Platinum
{
    public class PlatinumClientSdkTests
    {
        private static PlatinumClientSdk StartSdk(AgentStandIn agent)
        {
            var sdk = new PlatinumClientSdk(agent);
            agent.Add(sdk);
            agent.Start();
            return sdk;
        }

        [Fact]
        public async Task Calls_ReachTheAgentsHandler_AndReturnItsTransmissionIds()
        {
            var agent = new AgentStandIn("SupportAssist", "4.0");
            var handler = new TestHandler();
            agent.Add(handler);
            agent.Start();  // the handler runs before the plug-in is loaded
            PlatinumClientSdk sdk = StartSdk(agent);
            var updated = new List<TransmissionId>();
            sdk.TransmissionStatusUpdated += (sender, e) => updated.Add(e.Status.Id);
            var appId = new ClientAppId(Guid.NewGuid());

            await sdk.InitializeAsync(appId);
            TransmissionId logged = await sdk.LogEventAsync("Burn", DataClassificationId.Internal);
            TransmissionId beat = await sdk.HeartbeatAsync(DataClassificationId.Public);
            var status = await sdk.GetTransmissionStatusAsync(logged);

            Assert.Equal(logged, status.Id);
            Assert.Equal(TransmissionState.Queued, status.State);
            Assert.Equal(new[] { logged, beat }, updated);
            Assert.Equal(new[] { "Burn", "Heartbeat" }, handler.Sent.Select(s => s.What));
            var client = handler.Sent.First().Configuration.ClientInfo;
            Assert.Equal((appId, "SupportAssist", "4.0"), (client.ClientAppId, client.ApplicationName, client.ApplicationVersion));
            Assert.True(handler.Registered.ContainsKey(appId));
        }

        [Fact]
        public async Task InitializeAsync_RefusedClientThrows_AlreadyRegisteredClientIsServed()
        {
            var agent = new AgentStandIn("SupportAssist", "4.0");
            var handler = new TestHandler();
            agent.Add(handler);
            var appId = new ClientAppId(Guid.NewGuid());

            await Assert.ThrowsAsync<ArgumentNullException>(() => StartSdk(agent).InitializeAsync(null));
            await StartSdk(agent).InitializeAsync(appId);
            PlatinumClientSdk second = StartSdk(agent);
            await second.InitializeAsync(appId);
            await second.LogEventAsync("Second", DataClassificationId.Internal);
            handler.RefuseRegistration = true;
            var refused = await Assert.ThrowsAsync<DtpException>(() => StartSdk(agent).InitializeAsync(new ClientAppId(Guid.NewGuid())));

            Assert.Equal("Unauthorized client application", refused.Message);
            Assert.Equal("Second", handler.Sent.Single().What);
        }

        [Fact]
        public async Task InitializeAsync_WaitsUntilTheHandlerRuns()
        {
            var agent = new AgentStandIn("SupportAssist", "4.0");
            var handler = new TestHandler(running: false);
            agent.Add(handler);
            PlatinumClientSdk sdk = StartSdk(agent);
            var states = new List<InitializationState>();
            sdk.InitializationStateNotification += (sender, e) => states.Add(e.CurrentState);

            Task initializing = sdk.InitializeAsync(new ClientAppId(Guid.NewGuid()));
            await Task.Delay(1500);
            Assert.False(initializing.IsCompleted);
            handler.Run();
            await initializing;

            Assert.Equal(InitializationState.Initialized, states.Last());
            Assert.Equal(InitializationState.Initialized, await sdk.GetCurrentInitializationStateAsync());
        }

        [Fact]
        public async Task RemotePluginProxy_FailsBeforeTheHandlerIsLoadedOrRunning()
        {
            var agent = new AgentStandIn("SupportAssist", "4.0");
            var proxy = RemotePluginProxy.Create<IPlatinumClientRequestHandler>(agent);
            ((RemotePluginProxy)(object)proxy).InitializationTimeout = TimeSpan.FromMilliseconds(300);
            ((RemotePluginProxy)(object)proxy).AvailabilityTimeout = TimeSpan.FromMilliseconds(300);
            var appId = new ClientAppId(Guid.NewGuid());

            var notLoaded = await Assert.ThrowsAsync<InvalidOperationException>(() => proxy.RegisterAsync(appId, default));
            var handler = new TestHandler(running: false);
            agent.Add(handler);
            agent.Start();
            var notRunning = await Assert.ThrowsAsync<InvalidOperationException>(() => proxy.RegisterAsync(appId, default));
            handler.Run();

            Assert.Equal("Service not initialized.", notLoaded.Message);
            Assert.Equal("Service not available.", notRunning.Message);
            Assert.True(await proxy.RegisterAsync(appId, default));
        }
    }
}
