using System;
using System.IO;
using Common.Interfaces.Data;
using Himsa.Noah.Modules;
using Microsoft.Win32;
using Noah;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Noah.Tests
{
    /// <summary>
    /// Each test starts with Noah installed in a registry of its own, a fresh stand-in host and
    /// this module registered with it.
    /// </summary>
    public abstract class HostFixture : IDisposable
    {
        public const string NoahKey = @"SOFTWARE\HIMSA\Installationinfo\Noah\v4";
        /// <summary>
        /// The host matches a connecting module by ManufacturerId &lt;&lt; 16 |
        /// ManufacturerModuleId; for vendor 7 and module 3 that is 458755.
        /// </summary>
        protected const short Vendor = 7, Module = 3;

        static HostFixture()
        {
            // Mono keeps its registry in files under the folder named by MONO_REGISTRY_PATH;
            // setting it before the first registry access gives each run its own registry in the
            // temp folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "noah-tests-registry-" + Guid.NewGuid()));
            InstallNoah();
        }

        protected HostFixture()
        {
            // NoahHost is static, so the connection, patient, user and registrations left by the
            // previous test are cleared first.
            NoahHost.Reset();
            Helper = NewHelper(Module);
            Helper.RegisterModule(Vendor, Module, "Tests", "1.0");
            Patient = new Patient { FirstName = "Ada", LastName = "Lovelace" };
            // No module is connected yet, so the host switches to the patient without asking any
            // handler.
            NoahHost.SelectPatient(Patient);
        }

        protected NoahHelper Helper { get; }
        protected Patient Patient { get; }

        protected static void InstallNoah()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(NoahKey))
                key.SetValue("Version", "4.12.1");
        }

        protected IDatabase Connect()
        {
            var database = Helper.CreateDatabase();
            database.Connect();
            return database;
        }

        protected static NoahHelper NewHelper(short module) => new NoahHelper { VendorId = Vendor, ModuleId = module, ModuleName = "Tests" };

        /// <summary>
        /// Stores an action in the patient's session of the given day, as another program would.
        /// </summary>
        protected Himsa.Noah.Modules.Action Store(short code, short format, byte[] data, int moduleId = Vendor << 16 | Module, DateTime created = default)
        {
            // Each call adds a new session, so stored actions never share one; NoahHost.AddAction
            // replaces a default created date with now, and the default moduleId equals the
            // helper's id, 458755.
            var session = new Session();
            Patient.Sessions.Add(session);
            var action = new Himsa.Noah.Modules.Action
            {
                DataType = new DataType { Code = code, Format = format },
                ModuleId = moduleId,
                CreateDate = created
            };
            action.SetPublicData(data);
            NoahHost.AddAction(session, action);
            return action;
        }

        public void Dispose() => Helper.Dispose();
    }
}
