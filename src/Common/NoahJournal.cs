/*
 * Adapts a stored action of data type 256 to the suite's journal model. The action's public data
 * holds the journal text. Its private data holds a small JSON record whose Guid identifies the
 * journal. One constructor wraps an existing action, and the other starts an unsaved journal with
 * a fresh Guid. Save either adds a new action to the module API's current session or updates the
 * existing one, then writes both data blocks.
 */
using System;
using System.Linq;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Action = Himsa.Noah.Modules.Action;

namespace Noah.Common;

internal class NoahJournal : JournalData, IJournal
{
    /// <summary>
    /// Format value written into the DataType of journal actions created by Save.
    /// </summary>
    const short NoahJournalFormat = 100;
    private InternalData m_internalData;
    private Action m_noahAction;
    NoahClient m_client;
    public NoahJournal(NoahClient client, Action action)
    {
        m_noahAction = action;
        m_client = client;
        TextData = action.GetPublicData();
        CreateDate = action.CreateDate;

        LoadInternal();

        HasNewData = IsModified = false;
        // A journal loaded from an action is read-only unless its create date is today; the
        // IsReadOnly override adds vendor and module checks on top.
        IsReadOnly = m_createDate.Date != DateTime.Today;
    }
  
    public NoahJournal(NoahClient client = null)
    {
        m_internalData = new InternalData();
        m_client = client;
    }

    [JsonIgnore]
    public override bool IsReadOnly
    {
        get
        {
            // An unsaved journal has no action yet and is always editable.
            if (m_noahAction == null)
            {
                return false;
            }

            if (base.IsReadOnly)
            {
                return true;
            }
            var noahHelper = m_client.NOAHDatabase.NoahHelper;
            // ModuleId packs the vendor in its high 16 bits and the module number in the low bits;
            // for example 0x00030005 gives vendor 3 and module 5, which is read-only if the
            // helper's ModuleId is 7.
            int vendor = m_noahAction.ModuleId >> 16;

            if (vendor != noahHelper.VendorId)
            {
                return true;
            }

            if (m_noahAction.ModuleId - (vendor << 16) < noahHelper.ModuleId)
            {
                return true;
            }
            return false;
        }
    }

    private void LoadInternal()
    {
        // Loads only once, so the fresh Guid from the parameterless constructor is kept.
        if (m_internalData != null)
        {
            return;
        }
        try
        {
            m_internalData = new InternalData(m_noahAction?.GetPrivateData());
        }
        catch (Exception)
        {
            // Unparseable private data is replaced by a record with a new Guid.
            m_internalData = new InternalData();
        }
    }

    public Guid Guid
    {
        get
        {
            LoadInternal();

            return m_internalData.Guid;
        }
    }

    [JsonIgnore]
    [CloneIgnore]
    public IClient Client
    {
        get { return m_client; }
        set { m_client = (NoahClient)value; }
    }

    [JsonIgnore]
    public bool IsInDatabase => m_noahAction != null;

    [JsonIgnore]
    public int ActionId => m_noahAction?.Id ?? -1;

    public void Save()
    {
        LoadInternal();

        if (m_noahAction == null)
        {

            m_noahAction = new Action()
            {
                DataType = new Himsa.Noah.Modules.DataType()
                {
                    Code = 256,
                    Format = NoahJournalFormat,
                    FormatExt = 0
                },
                
                Description = SuiteProps.ResourceStringOrDefault("Journal") +" (SelviTix Studio)",
                ActionGroup = CreateDate
            };
            m_noahAction.SetPublicData(TextData);
            // Add returns the new id, and the action is looked up again by that id; if no match is
            // found it becomes null and the private-data write below is skipped.
            var id = m_client.NOAHDatabase.ModuleApi.CurrentSession.Actions.Add(m_noahAction);
            m_noahAction = m_client.NOAHDatabase.ModuleApi.CurrentSession.Actions.FirstOrDefault(n => n.Id == id);
        }
        else
        {
            m_noahAction.SetPublicData(TextData);
        }
        m_noahAction?.SetPrivateData(m_internalData.Data);
        // A successful save clears both change flags.
        HasNewData = IsModified = false;
    }

    private class InternalData
    {
        private readonly Guid m_guid;
        public InternalData()
        {
            m_guid = Guid.NewGuid();
        }
        public Guid Guid
        {
            get { return m_guid; }
        }
        public InternalData(byte[] data)
        {
            if (data != null)
            {
                JsonTools.Load(this, data);
            }
        }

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
