/*
 * Tests for journals, text notes the module keeps as host actions with data type code 256 and
 * format 100. They cover saving and reloading, which stored journals are expected read-only, host
 * delete notifications, and launch arguments that name an action to open or ask for printing. Each
 * test works on HostFixture's patient, with Store writing actions as another program would.
 */
using System;
using System.Linq;
using System.Text;
using Common.Interfaces.Data;
using Himsa.Noah.Modules;
using Noah.Common;
using Xunit;

namespace Noah.Tests
{
    public class JournalTests : HostFixture
    {
        static readonly byte[] Note = Encoding.UTF8.GetBytes("Tinnitus in the left ear");

        [Fact]
        public void JournalIsSavedAndReadBackWithItsGuid()
        {
            var database = Connect();
            var journal = database.CreateJournal();
            Assert.False(journal.IsReadOnly);
            journal.TextData = Note;

            journal.Save();

            var action = Patient.Sessions.Single().Actions.Single();
            Assert.Equal((256, 100), (action.DataType.Code, action.DataType.Format));
            Assert.Equal(Note, action.GetPublicData());
            // Saving is expected to give the journal a Guid and clear its modified flag.
            Assert.NotEqual(Guid.Empty, journal.Guid);
            Assert.False(journal.IsModified);

            var client = database.SelectedClient;
            // Reload reads the actions back; the loaded journal is expected to keep the same Guid
            // and stay writable, since it is today's and comes from this module.
            Assert.True(client.Reload());
            var loaded = client.Journals.Single();
            Assert.Equal(Note, loaded.TextData);
            Assert.Equal(journal.Guid, loaded.Guid);
            Assert.False(loaded.IsReadOnly);
        }

        [Fact]
        public void StoredJournalsAreReadOnlyWhenOldForeignOrFromALowerModule()
        {
            // Module - 1 binds before the shift and the |, so the third id is 7 << 16 | 2 =
            // 458754; the fourth, 458756, is a higher module of the same vendor.
            Store(256, 100, Note, created: DateTime.Today.AddDays(-1));
            Store(256, 100, Note, moduleId: 8 << 16 | Module);
            Store(256, 100, Note, moduleId: Vendor << 16 | Module - 1);
            Store(256, 100, Note, moduleId: Vendor << 16 | Module + 1);
            Store(256, 100, new byte[0]);

            var journals = Connect().SelectedClient.Journals;

            // Yesterday's, another vendor's and a lower module's journals are expected read-only
            // and a higher module's writable; the one with empty data is expected to be left out,
            // which leaves four.
            Assert.Equal(new[] { true, true, true, false }, journals.Select(j => j.IsReadOnly));
        }

        [Fact]
        public void HostNotificationsAddAndRemoveActions()
        {
            var audiogram = Store(1, 500, Encoding.UTF8.GetBytes("<DataSets><Ac /></DataSets>"));
            var client = Connect().SelectedClient;

            // This journal is stored after connecting, and the client is still expected to list
            // it.
            var journal = Store(256, 100, Note);
            Assert.Equal(Note, client.Journals.Single().TextData);
            Store(1, 500, Encoding.UTF8.GetBytes("<DataSets><Ac /></DataSets>"));
            Assert.Single(client.Sessions);

            // DeleteAction removes the action from its session and raises DeleteAction with its id
            // to the connected module; the client is expected to drop the audiogram's session but
            // keep the journal.
            NoahHost.DeleteAction(Patient, audiogram);
            Assert.Empty(client.Sessions);
            Assert.Single(client.Journals);
            NoahHost.DeleteAction(Patient, journal);
            Assert.Empty(client.Journals);
        }

        [Fact]
        public void LaunchArgumentsSelectTheStoredAction()
        {
            var audiogram = Store(1, 500, Encoding.UTF8.GetBytes("<DataSets><Ac /></DataSets>"));
            var note = Store(256, 100, Note);
            var database = Helper.CreateDatabase();
            // Before Connect no launch session is expected, even for a matching argument.
            Assert.Null(database.GetLaunchSession(new[] { $"-NoahModuleAPI action={audiogram.Id}" }));
            database.Connect();

            // An argument with another switch is passed over, and the matching switch may carry
            // keys besides action.
            var session = (NoahSession)database.GetLaunchSession(new[] { "-other action=99", $"-NoahModuleAPI action={audiogram.Id} module=3" });
            // Switch and key are expected to match regardless of case.
            var journal = (NoahJournal)database.GetLaunchJournal(new[] { $"-noahmoduleapi ACTION={note.Id}" });

            Assert.Equal(audiogram.Id, session.ActionId);
            Assert.Equal(note.Id, journal.ActionId);
            // An id naming an audiogram gives no journal.
            Assert.Null(database.GetLaunchJournal(new[] { $"-NoahModuleAPI action={audiogram.Id}" }));
            // Unlike the action key, the print argument is expected to match only when written as
            // Print=True.
            Assert.True(database.ExecutePrint(new[] { "-NoahModuleAPI Print=True" }));
            Assert.False(database.ExecutePrint(new[] { "-NoahModuleAPI print=true" }));
        }
    }
}
