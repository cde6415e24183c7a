using System;
using System.Linq;
using Common.Imc;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Himsa.Noah.Modules;
using Microsoft.Win32;
using Xunit;

namespace Noah.Tests
{
    public class ConnectionTests : HostFixture
    {
        /// <summary>
        /// Empty IModuleController, used only as the controller that CreateImcServerWrapper is
        /// expected to keep.
        /// </summary>
        class Controller : IModuleController
        {
        }

        [Fact]
        public void ConnectShowsTheHostsCurrentPatient()
        {
            var database = Helper.CreateDatabase();

            // The fixture selected Ada Lovelace on the host before any connection, so the client
            // shown after connecting is expected to carry those names.
            Assert.Equal(ConnectionResult.Success, database.Connect());
            Assert.Equal("Ada", database.SelectedClient.FirstName);
            Assert.Equal("Lovelace", database.SelectedClient.LastName);
            // The module side is expected to be unable to rename the host's patient: setting a
            // name throws.
            Assert.Throws<NotImplementedException>(() => database.SelectedClient.LastName = "Byron");
        }

        [Fact]
        public void InstallAndVersionComeFromTheRegistry()
        {
            // HostFixture's static constructor wrote version 4.12.1 under NoahKey, and that string
            // is expected back as a Version.
            Assert.True(NewHelper(Module).IsNoahInstalled);
            Assert.Equal(new Version(4, 12, 1), NoahHelper.NoahVersion);

            Registry.LocalMachine.DeleteSubKeyTree(NoahKey);
            try
            {
                var helper = NewHelper(Module);
                Assert.False(helper.IsNoahInstalled);
                Assert.Equal(ConnectionResult.NotInstalled, helper.Connect());
            }
            finally
            {
                // Every test of the run shares the registry, so the key is written back even when
                // an assertion fails.
                InstallNoah();
            }
        }

        [Fact]
        public void EachConnectResult()
        {
            // Module 9 of the same vendor is registered, so only the host's single-connection rule
            // can refuse it.
            var other = NewHelper(9);
            other.RegisterModule(Vendor, 9, "Other", "1.0");
            var database = Helper.CreateDatabase();
            Assert.Equal(ConnectionResult.Success, database.Connect());

            Assert.Equal(ConnectionResult.NoConnection, other.CreateDatabase().Connect());

            Assert.True(database.Disconnect());
            Assert.False(database.IsConnected);
            // Module 10 was never registered, so the host answers ErrorNotRegistered, expected as
            // Failure; after the disconnect, module 9 is free to connect.
            Assert.Equal(ConnectionResult.Failure, NewHelper(10).Connect());
            Assert.Equal(ConnectionResult.Success, other.Connect());
        }

        [Fact]
        public void HostCallbacksReachTheDatabase()
        {
            var database = Connect();
            bool canSwitch = false;
            // The delegate reads canSwitch through the closure, so flipping the local changes what
            // the host gets from CanSwitchPatient without subscribing again.
            database.CanSwitchClientFunc += () => canSwitch;

            Assert.False(NoahHost.SelectPatient(new Patient()));
            canSwitch = true;
            Assert.True(NoahHost.SelectPatient(new Patient()));

            // No accept callback is set, yet the connected module is expected to accept the host's
            // disconnect request and drop its connection.
            Assert.True(NoahHost.RequestDisconnect());
            Assert.False(database.IsConnected);
        }

        [Fact]
        public void SelectClientTakesTheHostUsersPick()
        {
            var database = Helper.CreateDatabase();
            // Before Connect, SelectClient is expected to fail.
            Assert.False(database.SelectClient());
            database.Connect();

            NoahHost.Pick = new Patient { FirstName = "Grace" };
            Assert.True(database.SelectClient());
            Assert.Equal("Grace", database.SelectedClient.FirstName);

            NoahHost.Pick = null;
            Assert.False(database.SelectClient());

            NoahHost.Pick = Patient;
            // With the module's own switch callback refusing, SelectClient is expected to fail and
            // keep Grace selected, even though the host offers the fixture's patient.
            database.CanSwitchClientFunc += () => false;
            Assert.False(database.SelectClient());
            Assert.Equal("Grace", database.SelectedClient.FirstName);
        }

        [Fact]
        public void UserDataIsTheHostUsersSetupForThisModule()
        {
            // The name is set on the host's User before connecting, and the module is expected to
            // report it.
            NoahHost.User.Name = "Dr. Hopper";
            var database = Connect();

            Helper.SetUserData(database, new byte[] { 1, 2 });

            Assert.Equal("Dr. Hopper", Helper.GetUserName(database));
            Assert.Equal(new byte[] { 1, 2 }, Helper.GetUserData(database));
            database.Disconnect();
            // Module 9 connects as the same host user but is expected to see no data, so user data
            // is kept per module.
            var other = NewHelper(9);
            other.RegisterModule(Vendor, 9, "Other", "1.0");
            var otherDatabase = other.CreateDatabase();
            otherDatabase.Connect();
            Assert.Null(other.GetUserData(otherDatabase));
        }

        [Fact]
        public void RegisterModuleListsTheSupportedDataTypes()
        {
            Assert.False(Helper.RegisterModule(Vendor, Module, "Tests", "1.0"));
            Helper.UnRegisterModule(Vendor, Module);

            // Audiometry and Tympanometry are expected to give one protocol listing the (code,
            // format) pairs (1,400), (1,500), (3,500) and (4,500), plus an IMC server entry.
            Assert.True(Helper.RegisterModule(Vendor, Module, "Tests", "1.0", new[] { ModuleId.Audiometry, ModuleId.Tympanometry }));
            var data = NoahHost.Registered.Single();
            var types = data.Protocols.Single().DataTypes.Select(t => (t.DataTypeCode, t.DataFmtStd));
            Assert.Equal(new[] { ((short)1, (short)400), ((short)1, (short)500), ((short)3, (short)500), ((short)4, (short)500) }, types);
            Assert.NotNull(data.IMCServer);

            Helper.UnRegisterModule(Vendor, Module);
            // DPOAE alone is expected to make action data types 15 and 16 and to register no IMC
            // server.
            Assert.True(Helper.RegisterModule(Vendor, Module, "Tests", "1.0", new[] { ModuleId.DPOAE }));
            Assert.Equal(new short[] { 15, 16 }, NoahHost.Registered.Single().ActionMake.Select(t => t.DataTypeCode));
            Assert.Null(NoahHost.Registered.Single().IMCServer);
        }

        [Fact]
        public void ImcWrapperIsMadeOnceFromTheLaunchInfo()
        {
            var controller = new Controller();
            // The fixture's helper was made while NoahHost.ImcClient was null, and it is expected
            // to report no IMC launch and make no wrapper.
            Assert.False(Helper.IsLauchedWithImc);
            Assert.Null(Helper.CreateImcServerWrapper(controller));
            Helper.Disconnect();

            NoahHost.ImcClient = new object();
            var helper = NewHelper(Module);
            Assert.True(helper.IsLauchedWithImc);
            var wrapper = Assert.IsType<ImcServerWrapper>(helper.CreateImcServerWrapper(controller));
            Assert.Same(NoahHost.ImcClient, wrapper.ImcClient);
            Assert.Same(controller, wrapper.ModuleController);
            // A second request, here with the flag set, is expected to return the same wrapper
            // rather than a new one.
            Assert.Same(wrapper, helper.CreateImcServerWrapper(controller, true));
            helper.Disconnect();

            // With the flag set, the helper launched without IMC is expected to make a wrapper
            // anyway, one with no IMC client.
            var standalone = Assert.IsType<ImcServerWrapper>(Helper.CreateImcServerWrapper(controller, true));
            Assert.Null(standalone.ImcClient);
        }

        [Fact]
        public void ResourcesHoldTheDescriptionAndArt()
        {
            // Checks the embedded description string and the pixel sizes of a few images; the
            // others only need to exist.
            Assert.Equal("SelviTix Studio - Noah Module", Properties.Resources.moduleDescription1033);
            Assert.Equal(128, Properties.Resources._128x128.Width);
            Assert.Equal(256, Properties.Resources._256.Height);
            Assert.Equal(16, Properties.Resources._16x16.Width);
            Assert.NotNull(Properties.Resources._32x32);
            Assert.NotNull(Properties.Resources._48x48);
            Assert.NotNull(Properties.Resources._64x64);
            Assert.Equal(32, Properties.Resources.Module_Button.Width);
            Assert.NotNull(Properties.Resources.Action_collections);
            Assert.NotNull(Properties.Resources.Mouseover_box);
        }
    }
}
