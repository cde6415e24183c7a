// Stand-in for the Noah host's patient data (Himsa.Noah.Modules): patients, sessions, actions and
// the user, held in memory by the stand-in host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Himsa.Noah.Modules
{
    public class Patient
    {
        public int Id { get; set; }
        public Guid Guid { get; set; } = Guid.NewGuid();
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public int Gender { get; set; }
        public DateTime? BirthDate { get; set; }
        public string SSNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string Number { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public int Active { get; set; } = 1;
        public string HomeTelephone { get; set; }
        public string MobileTelephone { get; set; }
        public string Email { get; set; }
        public string Physician { get; set; }
        public string Salutation { get; set; }
        public List<Session> Sessions { get; } = new List<Session>();
    }

    public class Session
    {
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public ActionList Actions { get; } = new ActionList();
    }

    public class ActionList : IEnumerable<Action>
    {
        readonly List<Action> m_actions = new List<Action>();

        /// <summary>
        /// Stores an action of the connected module, stamped with its id and the date; gives the
        /// new action id.
        /// </summary>
        public int Add(Action action)
        {
            action.ModuleId = NoahHost.Connected?.ModuleId ?? 0;
            action.CreateDate = DateTime.Now;
            return Store(action);
        }

        internal int Store(Action action)
        {
            action.Id = NoahHost.NextActionId();
            m_actions.Add(action);
            NoahHost.Notify(NotificationType.MakeAction, action.Id);
            return action.Id;
        }

        internal bool Remove(Action action) => m_actions.Remove(action);

        public IEnumerator<Action> GetEnumerator() => m_actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DataType
    {
        public short Code { get; set; }
        public short Format { get; set; }
        public short FormatExt { get; set; }
    }

    public class Action
    {
        byte[] m_publicData;
        byte[] m_privateData;

        public int Id { get; internal set; }
        public int ModuleId { get; set; }
        public DataType DataType { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime ActionGroup { get; set; }

        public byte[] GetPublicData() => m_publicData;
        public void SetPublicData(byte[] data) => m_publicData = data;
        public byte[] GetPrivateData() => m_privateData;
        public void SetPrivateData(byte[] data) => m_privateData = data;

        /// <summary>
        /// A copy of the action under another format; the stand-in keeps the data as it is.
        /// </summary>
        public Action ConvertData(short format)
        {
            var copy = (Action)MemberwiseClone();
            copy.DataType = new DataType { Code = DataType.Code, Format = format, FormatExt = DataType.FormatExt };
            return copy;
        }

        public void ValidateData()
        {
            if (m_publicData == null || m_publicData.Length == 0)
                throw new InvalidOperationException("The action holds no public data.");
        }
    }

    public class User
    {
        readonly Dictionary<int, byte[]> m_setupData = new Dictionary<int, byte[]>();

        public string Name { get; set; }

        /// <summary>
        /// Setup data is kept per module: the connected one reads and writes its own.
        /// </summary>
        public byte[] GetSetupData()
        {
            m_setupData.TryGetValue(NoahHost.Connected?.ModuleId ?? 0, out var data);
            return data;
        }

        public void SetSetupData(byte[] data)
        {
            m_setupData[NoahHost.Connected?.ModuleId ?? 0] = data;
        }
    }
}
