/*
 * Tests for sessions, the module's measurement data read from and saved as host actions. They
 * check which stored data types become sessions and with which module id and ear side, how a saved
 * session is written and then updated, when formats are converted, filtering by
 * DatabaseManager.ModuleIds, and the vendor and wrapper rules for Vo and tinnitus data. Avant
 * builds the wrapped binary layout that the tinnitus test stores, and HostFixture's Store puts
 * each action in a new session.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Common.Data.Common;
using Common.Data.Tinnitus;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Himsa.Noah.Modules;
using Noah.Common;
using NoahData;
using Xunit;

namespace Noah.Tests
{
    public class SessionTests : HostFixture
    {
        static readonly byte[] Audiogram = Encoding.UTF8.GetBytes("<DataSets><Ac Ear=\"Left\" /><Bc Ear=\"Left\" /></DataSets>");

        /// <summary>
        /// BinaryWriter writes each string as a length prefix plus UTF-8 bytes; the layout is the
        /// marker string, the int 1, the name, the data length as an int, then the raw bytes.
        /// </summary>
        static byte[] Avant(string name, byte[] data)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write("AvantData");
                writer.Write(1);
                writer.Write(name);
                writer.Write(data.Length);
                writer.Write(data);
            }
            // MemoryStream.ToArray still works after disposing the writer has closed the stream.
            return stream.ToArray();
        }

        [Fact]
        public void ReloadTurnsStoredActionsIntoSessions()
        {
            // Of the four stored codes, only 1 and 3 are expected to become sessions; the
            // audiogram's is expected as Startup on both ears with its Ac and Bc data sets, though
            // both are marked Left.
            var audiogram = Store(1, 500, Audiogram);
            Store(3, 500, Encoding.UTF8.GetBytes("<DataSets><Tymp /></DataSets>"));
            Store(5, 500, Audiogram);
            Store(8, 500, Encoding.UTF8.GetBytes("<DataSets />"));

            var sessions = Connect().SelectedClient.Sessions.Cast<NoahSession>().ToList();

            Assert.Equal(2, sessions.Count);
            Assert.Equal((ModuleId.Startup, Earside.Both, audiogram.Id), (sessions[0].ModuleId, sessions[0].Earside, sessions[0].ActionId));
            Assert.Equal(new[] { "Ac", "Bc" }, sessions[0].Cast<XmlDataSet>().Select(d => d.Xml.Name.LocalName));
            Assert.Equal((ModuleId.Tympanometry, Earside.Left), (sessions[1].ModuleId, sessions[1].Earside));
        }

        [Fact]
        public void SavedSessionBecomesAnActionAndReadsBack()
        {
            var client = Connect().SelectedClient;
            // The session comes from a second database of the same helper, while client belongs to
            // the first.
            var session = Helper.CreateDatabase().CreateSession(ModuleId.Audiometry, Earside.Both);
            session.DataSets.Add(new XmlDataSet { Xml = new XElement("Ac", new XAttribute("Ear", "Right")) });

            session.Save();

            // Expected as code 1, format 500, under this helper's vendor-module id, with 500 also
            // written as the Format attribute of the public XML root, session data in the private
            // part and an action group set.
            var action = Patient.Sessions.Single().Actions.Single();
            Assert.Equal((1, 500), (action.DataType.Code, action.DataType.Format));
            Assert.Equal(Helper.VendorModuleId, action.ModuleId);
            Assert.Equal(500, (int)XElement.Load(new MemoryStream(action.GetPublicData())).Attribute("Format"));
            Assert.Contains("SessionData", Encoding.UTF8.GetString(action.GetPrivateData()));
            Assert.NotEqual(default, action.ActionGroup);

            Assert.True(client.Reload());
            var loaded = client.Sessions.Single();
            Assert.Equal("<Ac Ear=\"Right\" />", loaded.Cast<XmlDataSet>().Single().Xml.ToString());

            loaded.DataSets.Add(new XmlDataSet { Xml = new XElement("Bc") });
            // Saving the reloaded session is expected to update the same action in place, not add
            // another.
            loaded.Save();
            Assert.Same(action, Patient.Sessions.Single().Actions.Single());
            Assert.Contains("<Bc", Encoding.UTF8.GetString(action.GetPublicData()));
        }

        [Fact]
        public void FormatsAreConvertedOnlyWhereTheModuleCannotReadThem()
        {
            // A stored format-300 audiogram is still expected to read as one session with both
            // data sets.
            Store(1, 300, Audiogram);
            Assert.Equal(2, Connect().SelectedClient.Sessions.Single().DataSets.Count);

            var database = Helper.CreateDatabase();
            // With 400 preferred, the save is expected in format 500; with 300 preferred, in
            // format 300; the finally resets the preference even if a save throws.
            Helper.PreferredDataFormats = new Dictionary<ModuleId, short> { { ModuleId.Audiometry, 400 } };
            try
            {
                var native = database.CreateSession(ModuleId.Audiometry, Earside.Both);
                native.DataSets.Add(new XmlDataSet { Xml = new XElement("Ac") });
                native.Save();
                Helper.PreferredDataFormats[ModuleId.Audiometry] = 300;
                var converted = database.CreateSession(ModuleId.Audiometry, Earside.Both);
                converted.DataSets.Add(new XmlDataSet { Xml = new XElement("Ac") });
                converted.Save();
            }
            finally
            {
                Helper.PreferredDataFormats = null;
            }

            // Both saves are expected in the one existing session, after the stored action that
            // Skip(1) passes over.
            var saved = Patient.Sessions.Single().Actions.Skip(1);
            Assert.Equal(new short[] { 500, 300 }, saved.Select(a => a.DataType.Format));
        }

        [Fact]
        public void ModuleIdsLimitTheSessionsRead()
        {
            Store(1, 500, Audiogram);
            Store(4, 500, Audiogram);
            // DatabaseManager.ModuleIds is static, so it is reset in finally; with only
            // Tympanometry listed, the code 4 action is expected as the only session and the code
            // 1 action skipped.
            DatabaseManager.ModuleIds = new List<ModuleId> { ModuleId.Tympanometry };
            try
            {
                Assert.Equal(ModuleId.Tympanometry, Connect().SelectedClient.Sessions.Single().ModuleId);
            }
            finally
            {
                DatabaseManager.ModuleIds = null;
            }
        }

        [Fact]
        public void VoDataIsReadOnlyFromThisVendor()
        {
            var json = Encoding.UTF8.GetBytes("{\"TestId\":0}");
            // Code 14 from vendor 8 (id 524291) is expected to be ignored; code 13 from this
            // module gives a Vo session on the left ear, with TestId 0 read as TestId.Hint.
            Store(13, 1, json);
            Store(14, 1, json, moduleId: 8 << 16 | Module);

            var session = Connect().SelectedClient.Sessions.Single();

            Assert.Equal((ModuleId.Vo, Earside.Left), (session.ModuleId, session.Earside));
            Assert.Equal(TestId.Hint, Assert.IsType<VoDataSet>(session.Single()).TestId);
        }

        [Fact]
        public void TinnitusDataIsLegacyOrAvantWrapped()
        {
            var legacy = new byte[] { 1, 2, 3 };
            Store(12, 1, legacy);
            // These are vendor 7 modules 5001 to 5003 (5001 gives 463753): the Tinnitus-named
            // wrapper from 5001 is expected to unwrap to its inner bytes, while the Speech wrapper
            // from 5002 and the unwrapped data from 5003 are expected to be skipped.
            Store(12, 1, Avant("Tinnitus", new byte[] { 4, 5 }), moduleId: Vendor << 16 | 5001);
            Store(12, 1, Avant("Speech", new byte[] { 6 }), moduleId: Vendor << 16 | 5002);
            Store(12, 1, legacy, moduleId: Vendor << 16 | 5003);
            // Another vendor's data and, below, an action whose FormatExt is set to 1 after
            // storing are expected to be skipped as well.
            Store(12, 1, legacy, moduleId: 8 << 16 | Module);
            var extended = Store(12, 1, legacy);
            extended.DataType.FormatExt = 1;

            var sessions = Connect().SelectedClient.Sessions;

            Assert.All(sessions, s => Assert.Equal((ModuleId.Tinnitus, Earside.Both), (s.ModuleId, s.Earside)));
            // Only this module's plain data and the unwrapped 5001 data are expected to remain, in
            // that order, each as a tinnitus session on both ears.
            Assert.Equal(new[] { legacy, new byte[] { 4, 5 } }, sessions.Select(s => Assert.IsType<TinnitusDataSet>(s.Single()).LegacyData));
        }
    }
}
