using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Noah.Converters;
using Action = Himsa.Noah.Modules.Action;

namespace Noah.Common;

/// <summary>
/// Measurement session kept in one action. The public data holds the datasets in the module's
/// format and the private data holds JSON with a backup of the session.
/// </summary>
internal class NoahSession : ISession
{
    private Action m_noahAction;

    public NoahSession(Action action, ModuleId moduleId, Earside earside, IClient client = null)
    {
        m_noahAction = action;
        ModuleId = moduleId;
        Earside = earside;
        Client = client;
        DataSets = action == null ? new List<IDataSet>() : NoahActionConverter.ParseAction(action, NoahHelper)?.ToList() ?? new List<IDataSet>();
    }

    /// <summary>
    /// Set by each new NoahDatabase; sessions read the host through it.
    /// </summary>
    public static NoahHelper NoahHelper { get; set; }

    [JsonIgnore]
    public IClient Client { get; set; }

    public ModuleId ModuleId { get; }

    public Earside Earside { get; }

    [JsonIgnore]
    public int ActionId => m_noahAction?.Id ?? -1;

    public IList<IDataSet> DataSets { get; }

    public bool HasData => DataSets.Count > 0;

    [JsonIgnore]
    public PrivateSessionData PrivateData { get; } = new PrivateSessionData();

    /// <summary>
    /// Writes the datasets as JSON; leaveOpen keeps the stream open after the write.
    /// </summary>
    public void SaveBackup(Stream stream, bool leaveOpen)
    {
        using (var writer = new StreamWriter(stream, Encoding.UTF8, 8192, leaveOpen))
        {
            JsonTools.Save(DataSets, writer, JsonTools.DefaultSerializer(extraConverters: new JsonConverter[] { new XmlNodeConverter(), new JpegConverter(), new StringEnumConverter() }));
        }
    }

    /// <summary>
    /// A new session becomes a new action in the patient's current session, converted to the
    /// preferred format where one is set; a stored one is written again into its own action.
    /// </summary>
    public void Save()
    {
        if (m_noahAction == null)
        {
            var action = new Action
            {
                DataType = new DataType
                {
                    Code = NoahHelper.ModuleIdToNoahCode(ModuleId, Earside),
                    Format = ModuleId.ToNoahFormat(false)
                },
                Description = SuiteProps.ResourceStringOrDefault(ModuleId.ToString())
            };
            NoahActionConverter.PopulateAction(this, action);
            action = NoahActionConverter.ConvertSaveAction(ModuleId, action) ?? action;

            var actions = NoahHelper.ModuleApi.CurrentSession.Actions;
            var id = actions.Add(action);
            m_noahAction = actions.FirstOrDefault(n => n.Id == id);
        }
        else
        {
            NoahActionConverter.PopulateAction(this, m_noahAction);
        }
    }

    public IEnumerator<IDataSet> GetEnumerator() => DataSets.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal class PrivateSessionData
    {
        public byte[] SessionData { get; set; }

        [JsonIgnore]
        public byte[] Data
        {
            get
            {
                JsonTools.Save(this, out byte[] data);
                return data;
            }
        }
    }
}
