/*
 * Declares the contracts between the suite and its data back end. An IDatabase connects, makes
 * clients, sessions and journals, and keeps one selected client. An IClient adds to the client
 * record observable lists of its sessions and journals and its own save, reload and removal, while
 * sessions and journals point back to their client. A session is itself enumerable over its
 * datasets. IDataSet, ISqlDatabase and IUser declare no members and act only as types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Data
{
    public interface IClientData
    {
        Guid Guid { get; set; }
        string FirstName { get; set; }
        string MiddleName { get; set; }
        string LastName { get; set; }
        Gender Gender { get; set; }
        DateTime? DateOfBirth { get; set; }
        string SSN { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string City { get; set; }
        string ZipCode { get; set; }
        string State { get; set; }
        string Country { get; set; }
        int CountryId { get; set; }
        string Number { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedDate { get; set; }
        bool IsActive { get; set; }
        string HomePhone { get; set; }
        string MobilePhone { get; set; }
        string Email { get; set; }
        string Physician { get; set; }
        int? ClientId { get; set; }
        string Comment { get; set; }
        /// <summary>
        /// ClientData answers with a new ClientData holding a copy of every property it can read
        /// and set.
        /// </summary>
        IClientData Clone();
    }

    public interface IClient : IClientData
    {
        void Add(ISession session);
        void Remove(ISession session);
        void Add(IJournal journal);
        void Remove(IJournal journal);
        bool Save();
        bool Reload();
        IObservableCollection<ISession> Sessions { get; }
        IObservableCollection<IJournal> Journals { get; }
        void RemoveFromDatabase();
    }

    public interface IJournal
    {
        IClient Client { get; set; }
        Guid Guid { get; }
        byte[] TextData { get; set; }
        DateTime CreateDate { get; set; }
        bool HasNewData { get; set; }
        bool IsModified { get; set; }
        bool IsReadOnly { get; }
        bool HasData { get; }
        bool IsInDatabase { get; }
        void Save();
    }

    /// <summary>
    /// NoahSession enumerates by delegating to DataSets, so iterating a session and iterating its
    /// DataSets give the same items.
    /// </summary>
    public interface ISession : IEnumerable<IDataSet>
    {
        IClient Client { get; set; }
        ModuleId ModuleId { get; }
        Earside Earside { get; }
        IList<IDataSet> DataSets { get; }
        bool HasData { get; }
        /// <summary>
        /// NoahSession writes the datasets as UTF-8 JSON and closes the stream afterwards unless
        /// leaveOpen is true.
        /// </summary>
        void SaveBackup(Stream stream, bool leaveOpen);
        void Save();
    }

    public interface IDataSet
    {
    }

    public interface ISqlDatabase
    {
    }

    public interface IDatabase
    {
        IClient CreateClient();
        void AddClient(IClient client);
        ISession CreateSession(ModuleId moduleId, Earside earside);
        IJournal CreateJournal();
        /// <summary>
        /// The example passes Main's arguments to both launch getters and treats null as nothing
        /// selected.
        /// </summary>
        ISession GetLaunchSession(string[] args);
        IJournal GetLaunchJournal(string[] args);
        ISqlDatabase SqlDb { get; }
        /// <summary>
        /// With several handlers attached, invoking a Func event returns only the last handler's
        /// result.
        /// </summary>
        event Func<bool> CanSwitchClientFunc;
        ConnectionResult Connect();
        bool Disconnect();
        bool SelectClient(IClient client);
        bool SelectClient();
        bool CanSwitchClient();
        void Remove(IClient client);
        IClient SelectedClient { get; }
        bool IsConnected { get; }
        bool IsReadOnly { get; }
        DatabaseType DatabaseType { get; }
        bool ExecutePrint(string[] args);
        Type SessionType { get; }
        Type ClientType { get; }
        Type JournalType { get; }
        bool SaveUser(IUser user);
        bool DeleteUser(IUser user);
    }
}

namespace Common.Interfaces.Access
{
    public interface IUser
    {
    }
}
