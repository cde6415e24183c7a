/*
 * Presents one patient record from the module API as the suite's IClient. Its personal fields are
 * read straight from that record on every get. Sessions and journals are held in two observable
 * collections that Reload rebuilds from the patient's stored actions. Each action goes to
 * NoahFactory by data type code: 256 becomes a journal, and any other code becomes a session. Add
 * and Remove keep each item's Client back-reference in step with membership, so an item in a
 * collection points back to this client.
 */
using System;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Himsa.Noah.Modules;
using Newtonsoft.Json;
using Noah.Converters;
using Patient = Himsa.Noah.Modules.Patient;
using Action = Himsa.Noah.Modules.Action;

namespace Noah.Common;

internal class NoahClient : PropertyChangeHelper, IClient
{
    #region Private members
    /// <summary>
    /// Patient record that every IClientData getter below reads through to; no getter caches a
    /// value.
    /// </summary>
    private readonly Patient m_noahPatient;
    /// <summary>
    /// Filled by Reload and by Add; Reload clears it first, so sessions added by hand are lost on
    /// the next reload.
    /// </summary>
    private readonly AsyncObservableCollection<ISession> m_sessions = new AsyncObservableCollection<ISession>();
    private readonly AsyncObservableCollection<IJournal> m_journals = new AsyncObservableCollection<IJournal>();
    /// <summary>
    /// Supplies the lock object held while patient sessions are enumerated, and is exposed as
    /// NOAHDatabase so journals can reach the module API.
    /// </summary>
    private readonly NoahDatabase m_noahDatabase;

    #endregion

    #region Constructor
    public NoahClient(Patient noahPatient, NoahDatabase noahDatabase)
    {
        m_noahPatient = noahPatient;
        m_noahDatabase = noahDatabase;
        // Loads the collections during construction; Reload logs and swallows errors, so a client
        // is still built, with whatever items were added before the failure.
        Reload();
    }
    #endregion

    #region IClient Members
    #region Database methods

    public void Add(ISession session)
    {
        // Only NoahSession is accepted because the Client back-reference is set on that concrete
        // type.
        if (!(session is NoahSession noahSession))
        {
            throw new ArgumentException("Session must be of type NoahSession");
        }
        noahSession.Client = this;
        m_sessions.Add(noahSession);
    }

    public void Remove(ISession session)
    {
        if (!(session is NoahSession noahSession))
        {
            throw new ArgumentException("Session must be of type NoahSession");
        }
        // Removing a session that is not in the collection is a no-op and leaves its Client
        // untouched.
        if (m_sessions.IndexOf(noahSession) < 0)
        {
            return;
        }
        m_sessions.Remove(noahSession);
        noahSession.Client = null;
    }

    public void Add(IJournal journal)
    {
        journal.Client = this;
        m_journals.Add(journal);
    }

    public void Remove(IJournal journal)
    {
        // Unlike session removal, this clears Client even when the journal is not in the
        // collection.
        journal.Client = null;
        m_journals.Remove(journal);
    }
    public bool Save()
    {
        return false;
    }
    public bool Reload()
    {
        try
        {
            // Both collections stay inside SuppressCollectionNotifications scopes for the whole
            // rebuild; the using blocks close them in reverse order, also when an exception
            // escapes to the catch below.
            using (new SuppressCollectionNotifications(m_sessions, true))
            {
                using (new SuppressCollectionNotifications(m_journals, true))
                {
                    // Clearing first makes a reload replace the contents instead of merging them.
                    m_journals.Clear();
                    m_sessions.Clear();
                    // Enumerating the patient's sessions and actions happens under the database
                    // helper's shared lock object.
                    lock (m_noahDatabase.Helper.m_noahLockObject)
                    {
                        foreach (Session noahSession in NOAHPatient.Sessions)
                        {
                            foreach (Action action in noahSession.Actions)
                            {
                                // Code 256 is the same code CreateNoahJournal checks, so j below
                                // is never null on this branch.
                                if (action.DataType.Code == 256)
                                {
                                    var j = NoahFactory.CreateNoahJournal(this, action);
                                    // Journals whose HasData is false are skipped and never reach
                                    // the collection.
                                    if (j.HasData)
                                    {
                                        m_journals.Add(j);
                                    }
                                }
                                else
                                {
                                    var ns = NoahFactory.CreateNoahSession(action);
                                    // The factory returns null for unmapped data type codes and
                                    // for modules not listed in DatabaseManager.ModuleIds.
                                    if (ns != null && ns.HasData)
                                    {
                                        // The factory builds sessions without an owner, so the
                                        // back-reference is attached here.
                                        ns.Client = this;
                                        m_sessions.Add(ns);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Logs under a fixed name and reports failure; the collections keep any items added
            // before the exception.
            ErrorLogger.Log("NoahDatabase_Client_Reload", e.ToString());
            return false;
        }
        return true;
    }
    public IObservableCollection<ISession> Sessions => m_sessions;
    public IObservableCollection<IJournal> Journals => m_journals;

    public void RemoveFromDatabase()
    {
    }

    #endregion
    #endregion

    #region IClientData Members

    public Guid Guid
    {
        get { return m_noahPatient.Guid; }
        set { throw new NotImplementedException(); }
    }

    public string FirstName
    {
        get { return m_noahPatient.FirstName; }
        set { throw new NotImplementedException(); }
    }

    public string MiddleName
    {
        get { return m_noahPatient.MiddleName; }
        set { throw new NotImplementedException(); }
    }

    public string LastName
    {
        get { return m_noahPatient.LastName; }
        set { throw new NotImplementedException(); }
    }

    public Gender Gender
    {
        // A direct numeric cast, so the patient's gender values must line up with the Gender
        // enum's values.
        get { return (Gender)m_noahPatient.Gender; }
        set { throw new NotImplementedException(); }
    }

    public DateTime? DateOfBirth
    {
        get { return m_noahPatient.BirthDate; }
        set { throw new NotImplementedException(); }
    }

    public string SSN
    {
        get { return m_noahPatient.SSNumber; }
        set { throw new NotImplementedException(); }
    }

    public string Address1
    {
        get { return m_noahPatient.Address1; }
        set { throw new NotImplementedException(); }
    }

    public string Address2
    {
        get { return m_noahPatient.Address2; }
        set { throw new NotImplementedException(); }
    }

    public string City
    {
        get { return m_noahPatient.City; }
        set { throw new NotImplementedException(); }
    }

    public string ZipCode
    {
        get { return m_noahPatient.PostalCode; }
        set { throw new NotImplementedException(); }
    }

    public string State
    {
        get { return m_noahPatient.Province; }
        set { throw new NotImplementedException(); }
    }

    public string Country
    {
        get { return m_noahPatient.Country; }
        set { throw new NotImplementedException(); }
    }

    /// <summary>
    /// The only member not backed by the patient record; it is stored on this object and defaults
    /// to 0.
    /// </summary>
    public int CountryId
    {
        get; set;
    }

    public string Number
    {
        get { return m_noahPatient.Number; }
        set { throw new NotImplementedException(); }
    }

    public string CreatedBy
    {
        get { return m_noahPatient.CreatedBy; }
        set { throw new NotImplementedException(); }
    }

    public DateTime CreatedDate
    {
        get { return m_noahPatient.CreateDate; }
        set { throw new NotImplementedException(); }
    }

    public bool IsActive
    {
        // Any nonzero Active value counts as active.
        get { return m_noahPatient.Active != 0; }
        set { throw new NotImplementedException(); }
    }

    public string HomePhone
    {
        get { return m_noahPatient.HomeTelephone; }
        set { throw new NotImplementedException(); }
    }

    public string MobilePhone
    {
        get { return m_noahPatient.MobileTelephone; }
        set { throw new NotImplementedException(); }
    }

    public string Email
    {
        get { return m_noahPatient.Email; }
        set { throw new NotImplementedException(); }
    }

    public string Physician
    {
        get { return m_noahPatient.Physician; }
        set { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Excluded from Newtonsoft JSON serialization and, through CloneIgnore, marked for the Clone
    /// helper.
    /// </summary>
    [JsonIgnore]
    [CloneIgnore]
    public Patient NOAHPatient => m_noahPatient;

    [JsonIgnore]
    [CloneIgnore]
    public NoahDatabase NOAHDatabase => m_noahDatabase;

    public int? ClientId
    {
        get => m_noahPatient.Id;
        set { throw new NotImplementedException(); }
    }

    public string Comment
    {
        // Comment is read from the patient's Salutation field.
        get => m_noahPatient.Salutation;
        set => throw new NotImplementedException();
    }

    /// <summary>
    /// Fills a new ClientData through the Clone helper while holding a lock on this instance.
    /// </summary>
    public IClientData Clone()
    {
        lock (this)
        {
            return this.Clone(new ClientData());
        }
    }
    #endregion
}
