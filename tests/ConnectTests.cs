using BrateNix;
using Connect;
using ConnectServer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class ConnectTests
    {
        private const string HedgeKey = @"HKEY_CURRENT_USER\Software\Hedge";

        /// <summary>
        /// Points License/ApiServer at the address and starts the program's Connect side afresh,
        /// as a restart does: the static state is set up again from the settings.
        /// </summary>
        internal static void Start(string apiServer, bool enabled)
        {
            Registry.SetValue(HedgeKey, "LicenseApiServer", apiServer, RegistryValueKind.String);
            Registry.SetValue(HedgeKey, "ConnectEnabled", enabled ? 1 : 0, RegistryValueKind.DWord);
            typeof(SettingProvider).GetField("m_HedgeServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SettingProvider.Instance, string.Empty);
            typeof(ConnectClientProvider).TypeInitializer.Invoke(null, null);
            // The settings dialog asks for the name before Connect is first enabled.
            ConnectClientProvider.NewClientName = "Cart";
        }

        internal static void CleanUp()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Hedge"))
            {
                foreach (string name in new[] { "LicenseApiServer", "ConnectEnabled", "ConnectClientName", "ConnectClientId", "ConnectCookies", "ConnectSourceCounter" })
                {
                    key.DeleteValue(name, false);
                }
            }
            typeof(SettingProvider).GetField("m_HedgeServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SettingProvider.Instance, string.Empty);
            typeof(ConnectClientProvider).TypeInitializer.Invoke(null, null);
            ConnectClientProvider.NewClientName = null;
        }

        private static T WaitFor<T>(Func<T> read) where T : class
        {
            var watch = Stopwatch.StartNew();
            T value;
            while ((value = read()) == null && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            return value;
        }

        [Fact]
        public async Task ClientRegistersReportsATransferAndResetsItsIdentity()
        {
            using (var server = new ConnectApiServer())
            {
                try
                {
                    Start(server.Address, true);

                    var connect = ConnectClientProvider.Instance;
                    string clientId = connect.ClientId;
                    Assert.Equal("Cart", (string)server.GetClient(clientId)["name"]);
                    Assert.Equal(clientId, Registry.GetValue(HedgeKey, "ConnectClientId", null));

                    Guid card = Guid.NewGuid();
                    Guid transfer = Guid.NewGuid();
                    await connect.AddSource(card, "A001", SourceType.REMOVABLE);
                    JObject source = Assert.Single(server.GetSources(clientId));
                    Assert.Equal("Win_Removable", (string)source["type"]);
                    Assert.Equal((int)SourceState.ACTIVE, (int)source["state"]);
                    string sourceId = (string)source["id"];

                    await connect.UpdateTransfer(card, "A001", SourceType.REMOVABLE, transfer, false, 0, 50, 100, TransferStatus.PROCESSING);
                    JObject progress = WaitFor(() => server.GetEvents(sourceId).SingleOrDefault());
                    Assert.Equal("A001", (string)progress["title"]);
                    Assert.Equal((int)EventState.COPYING, (int)progress["transfer_state"]);
                    Assert.Equal(0.5, (double)progress["transfer_progress"]);
                    Assert.Equal("Transferring 50%", (string)progress["message"]);

                    await connect.UpdateTransfer(card, "A001", SourceType.REMOVABLE, transfer, false, 0, 100, 100, TransferStatus.SUCCEEDED);
                    JObject completed = WaitFor(() => server.GetEvents(sourceId).SingleOrDefault(e => (int)e["transfer_state"] == (int)EventState.COMPLETED));
                    Assert.NotNull(completed);
                    Assert.Equal(1.0, (double)completed["transfer_progress"]);
                    Assert.Equal("1", (string)completed["push"]);
                    Assert.Equal("Completed", (string)completed["message"]);

                    await connect.ResetClient();
                    string newClientId = ConnectClientProvider.Instance.ClientId;
                    Assert.NotEqual(clientId, newClientId);
                    Assert.Equal(newClientId, Registry.GetValue(HedgeKey, "ConnectClientId", null));
                    Assert.Equal((int)SourceState.INACTIVE, (int)Assert.Single(server.GetSources(clientId))["state"]);
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        [Fact]
        public void ConnectStaysOffUntilEnabledAndRetriesAnUnreachableServer()
        {
            int port = ConnectApiServer.FreePort();
            try
            {
                Start("http://127.0.0.1:" + port, false);
                Assert.Null(ConnectClientProvider.Instance);

                Start("http://127.0.0.1:" + port, true);
                Assert.Null(ConnectClientProvider.Instance);
                Assert.Null(Registry.GetValue(HedgeKey, "ConnectClientId", null));

                using (var server = new ConnectApiServer(port))
                {
                    string clientId = ConnectClientProvider.Instance.ClientId;
                    Assert.NotNull(server.GetClient(clientId));
                    Assert.Equal(clientId, Registry.GetValue(HedgeKey, "ConnectClientId", null));
                }
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public async Task IdentitySurvivesARestartAndListsItsSubscribers()
        {
            using (var server = new ConnectApiServer())
            {
                try
                {
                    Start(server.Address, true);
                    string clientId = ConnectClientProvider.Instance.ClientId;
                    Start(server.Address, true);
                    var connect = ConnectClientProvider.Instance;
                    Assert.Equal(clientId, connect.ClientId);

                    server.Subscribe(server.AddClient("Connect", "Phone"), clientId);
                    ConnectClient phone = Assert.Single(await connect.GetConnectedClients());
                    Assert.Equal("Phone", phone.Name);
                    Assert.True(await connect.DisconnectClient(phone));
                    Assert.Empty(await connect.GetConnectedClients());
                    Assert.False(await connect.DisconnectClient(phone));
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        [Fact]
        public async Task SourcesTakeTheNextSortIndexAndUnknownSourcesAreRegisteredOnTheirFirstUpdate()
        {
            using (var server = new ConnectApiServer())
            {
                try
                {
                    Registry.SetValue(HedgeKey, "ConnectSourceCounter", 5, RegistryValueKind.DWord);
                    Start(server.Address, true);
                    var connect = ConnectClientProvider.Instance;
                    Guid card = Guid.NewGuid();
                    Guid folder = Guid.NewGuid();

                    await connect.AddSource(card, "A001", SourceType.REMOVABLE);
                    await connect.UpdateTransfer(folder, "Day 1", SourceType.FOLDER, Guid.NewGuid(), false, 0, 0, 10, TransferStatus.QUEUED);
                    await connect.DeactivateSource(card);

                    JObject[] sources = server.GetSources(connect.ClientId).OrderBy(source => (int)source["sort_index"]).ToArray();
                    Assert.Equal(new[] { 5, 6 }, sources.Select(source => (int)source["sort_index"]));
                    Assert.Equal(7, Registry.GetValue(HedgeKey, "ConnectSourceCounter", null));
                    Assert.Equal((int)SourceState.INACTIVE, (int)sources[0]["state"]);
                    Assert.Equal("Win_Folder", (string)sources[1]["type"]);
                    JObject queued = WaitFor(() => server.GetEvents((string)sources[1]["id"]).SingleOrDefault());
                    Assert.Equal("Queued", (string)queued["message"]);
                }
                finally
                {
                    CleanUp();
                }
            }
        }

        [Fact]
        public void EventFollowsTheTransfersOfItsSource()
        {
            // Report every 5 % of progress, with no minimum and no periodic interval.
            var source = new ConnectSource(5, 0, 0) { Id = "source", Name = "A001" };
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();

            // With checkpoints the preprocessed bytes count as half of the work.
            source.UpdateTransfer(first, true, 100, 50, 100, TransferStatus.PROCESSING, false);
            Assert.True(source.UpdateEvent());
            Assert.Equal(0.75, source.ConnectEvent.Progress);
            Assert.Equal(EventState.COPYING, source.ConnectEvent.State);

            source.UpdateTransfer(first, true, 100, 52, 100, TransferStatus.PROCESSING, false);
            Assert.False(source.UpdateEvent());

            source.UpdateTransfer(second, true, 0, 0, 100, TransferStatus.FAILED, false);
            Assert.True(source.UpdateEvent());
            Assert.Equal(EventState.COPYING_FAILED, source.ConnectEvent.State);
            Assert.False(source.ConnectEvent.SendAsPushNotification);

            source.UpdateTransfer(first, true, 100, 100, 100, TransferStatus.SUCCEEDED, false);
            Assert.True(source.UpdateEvent());
            Assert.Equal(EventState.FAILED, source.ConnectEvent.State);
            Assert.Equal(1, source.ConnectEvent.Progress);
            Assert.True(source.ConnectEvent.SendAsPushNotification);
            Assert.Equal("Completed with issues", source.ConnectEvent.Message);

            // A transfer canceled by the user is left out: the rest completed.
            source.UpdateTransfer(second, true, 0, 0, 100, TransferStatus.CANCELED, true);
            Assert.True(source.UpdateEvent());
            Assert.Equal(EventState.COMPLETED, source.ConnectEvent.State);
            Assert.Equal("Completed", source.ConnectEvent.Message);
        }
    }
}
