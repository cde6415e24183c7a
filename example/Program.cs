/*
 * Exercises the data back end against an in-memory Noah host. It first seeds the host with a
 * patient whose session holds an audiogram action and a journal action. Then, as the suite does,
 * it registers the module, connects, prints the selected client, saves a new journal and a new
 * audiometry session, and reloads and prints again. Last it shows what the launch arguments select
 * and whether they ask for a print. NewAction builds the seeded actions and stamps them with this
 * module's combined id.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Himsa.Noah.Modules;
using Microsoft.Win32;
using Noah;
using NoahData;

// The suite's use of the back end, against the Noah stand-in. Run with -NoahModuleAPI action=N to
// see what a launch by Noah on action N selects.
static class Program
{
    /// <summary>
    /// NewAction packs these into one id: 7 &lt;&lt; 16 | 3 = 458755.
    /// </summary>
    const short Vendor = 7, Module = 3;

    static void Main(string[] args)
    {
        // Noah's user: Noah installed (in a registry folder of this example's), a patient whose
        // session holds an audiogram and a journal note.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "noah-example-registry"));
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4"))
            key.SetValue("Version", "4.12.1");
        var patient = new Patient { FirstName = "Ada", LastName = "Lovelace" };
        var visit = new Session();
        patient.Sessions.Add(visit);
        NoahHost.SelectPatient(patient);
        // Code 1 is an audiogram and format 500 is the newest format Audiometry supports; the XML
        // root holds two child elements.
        NoahHost.AddAction(visit, NewAction(1, 500, "<DataSets><Ac Ear=\"Left\" /><Bc Ear=\"Left\" /></DataSets>"));
        // Code 256 marks a journal; its public data is plain UTF-8 text rather than XML.
        NoahHost.AddAction(visit, NewAction(256, 100, "Hearing aid fitted."));

        // The suite's part.
        using (var helper = new NoahHelper { VendorId = Vendor, ModuleId = Module, ModuleName = "Example" })
        {
            helper.RegisterModule(Vendor, Module, "Example", "1.0");
            var database = helper.CreateDatabase();
            Console.WriteLine($"Connect: {database.Connect()} (Noah {NoahHelper.NoahVersion})");
            var client = database.SelectedClient;
            Console.WriteLine($"Patient: {client.FirstName} {client.LastName}");
            Print(client);

            var journal = database.CreateJournal();
            journal.TextData = Encoding.UTF8.GetBytes("Follow-up in six months.");
            journal.Save();
            // Save on a session without an action writes format ToNoahFormat(false), which for
            // Audiometry is 500, the last of its 400 and 500.
            var session = database.CreateSession(ModuleId.Audiometry, Earside.Both);
            session.DataSets.Add(new XmlDataSet { Xml = new XElement("Ac", new XAttribute("Ear", "Right")) });
            session.Save();

            Console.WriteLine("After saving a journal and an audiometry session, and Reload:");
            client.Reload();
            Print(client);

            Console.WriteLine($"Launch arguments: {string.Join(" ", args)}");
            var launchSession = database.GetLaunchSession(args);
            var launchJournal = database.GetLaunchJournal(args);
            Console.WriteLine($"  launch session: {(launchSession == null ? "none" : $"{launchSession.ModuleId}, {launchSession.Earside}")}");
            Console.WriteLine($"  launch journal: {(launchJournal == null ? "none" : Encoding.UTF8.GetString(launchJournal.TextData))}");
            Console.WriteLine($"  print: {database.ExecutePrint(args)}");
        }
    }

    static Himsa.Noah.Modules.Action NewAction(short code, short format, string data)
    {
        // Shift binds tighter than |, so the vendor fills the high 16 bits and the module the low
        // ones.
        var action = new Himsa.Noah.Modules.Action { DataType = new DataType { Code = code, Format = format }, ModuleId = Vendor << 16 | Module };
        action.SetPublicData(Encoding.UTF8.GetBytes(data));
        return action;
    }

    static void Print(IClient client)
    {
        foreach (var session in client.Sessions)
            Console.WriteLine($"  session: {session.ModuleId}, {session.Earside}, {session.DataSets.Count} datasets");
        foreach (var journal in client.Journals)
            Console.WriteLine($"  journal: {Encoding.UTF8.GetString(journal.TextData)}");
    }
}
