/*
 * Presents the NOAH host's current patient as a single-item observable client collection behind
 * the suite's IDatabase interface, using the host API that NoahHelper owns. Connect attaches
 * itself to the helper's callback handler, registers as the global database and subscribes to host
 * notifications. Disconnect removes the subscription and lets the helper release the API. Host
 * notifications about created or deleted actions are moved onto the captured dispatcher and become
 * journal additions or session and journal removals on the selected client. Session and journal
 * lookups all go through the selected client, so they return nothing until a patient is active.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Access;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Himsa.Noah.Modules;

namespace Noah
{
    using Converters;
    using Noah.Common;

    class NoahDatabase : AsyncObservableCollection<IClient>, IDatabase
    {
        NoahClient m_selectedClient;
        ModuleAPI m_moduleApi;
        bool m_isConnected;
        readonly NoahHelper m_noahHelper;
        Dispatcher m_dispatcher;

        public NoahDatabase(NoahHelper noahHelper)
        {
            // Captures the application's dispatcher, or the constructing thread's own when no
            // application exists, so host events raised on other threads can be replayed there.
            m_dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            m_noahHelper = noahHelper;
            // Sessions read the helper through a static property, so the most recently constructed
            // database decides which helper every session uses.
            NoahSession.NoahHelper = noahHelper;
        }

        public NoahHelper NoahHelper => m_noahHelper;

        public string GetUserName()
        {
            return ModuleApi.CurrentUser.Name;
        }

        public byte[] GetUserData()
        {
            return ModuleApi.CurrentUser.GetSetupData();
        }
        public void SetUserData(byte[] data)
        {
            ModuleApi.CurrentUser.SetSetupData(data);
        }

        public IClient CreateClient()
        {
            return null;
        }

        public void AddClient(IClient client)
        {
        }

        public ISession CreateSession(ModuleId moduleId, Earside earside)
        {
            return new NoahSession(null, moduleId, earside, SelectedClient);
        }

        public IJournal CreateJournal()
        {
            return new NoahJournal(m_selectedClient);
        }

        /// <summary>
        /// Matches the action id parsed from the launch arguments against the selected client's
        /// sessions. With no action argument the id is 0. The result is null when disconnected,
        /// when no client is selected or when nothing matches.
        /// </summary>
        public ISession GetLaunchSession(string[] args)
        {
            if (!IsConnected)
                return null;

            var info = new NoahLaunchInfo(args);
            int launchActionId = info.ActionId;
            var client = m_selectedClient;
            return client?.Sessions.Cast<NoahSession>().FirstOrDefault(n => n.ActionId == launchActionId);
        }

        public IJournal GetLaunchJournal(string[] args)
        {
            if (!IsConnected)
                return null;

            var info = new NoahLaunchInfo(args);
            int launchActionId = info.ActionId;
            var client = m_selectedClient;
            return client?.Journals.Cast<NoahJournal>().FirstOrDefault(n => n.ActionId == launchActionId);
        }

        public ISqlDatabase SqlDb => null;

        /// <summary>
        /// Lets another component veto a patient switch; with several handlers attached, only the
        /// last handler's result counts.
        /// </summary>
        public event Func<bool> CanSwitchClientFunc;

        public ConnectionResult Connect()
        {
            if (IsConnected)
                return ConnectionResult.Success;

            // Cached before the host connect; the helper creates the API on first access if it has
            // none yet.
            m_moduleApi = m_noahHelper.ModuleApi;
            try
            {
                var result = m_noahHelper.Connect();
                if (result != ConnectionResult.Success)
                    return result;

                // From here on, the host's switch-patient and disconnect queries reach
                // CanSwitchClient and Disconnect instead of being allowed by default.
                m_noahHelper.CallBackHandler.NOAHDatabase = this;

                IsConnected = true;
                UpdateClient();

                DatabaseManager.Database = this;
                ModuleApi.EventPublisher.Notify += OnNoahModuleApiEvent;

                if (ModuleApi.CurrentPatient == null)
                    return ConnectionResult.Success;
            }
            catch (Exception ex)
            {
                // An exception after the host connect undoes it, so a later Connect starts again.
                ErrorLogger.Log("NoahDatabase", ex.ToString());
                Disconnect();
                return ConnectionResult.Failure;
            }
            return ConnectionResult.Success;
        }

        /// <summary>
        /// Always reports true, so the callback handler's AcceptToDisconnect consents to every host
        /// disconnect request; calling it while disconnected does nothing.
        /// </summary>
        public bool Disconnect()
        {
            if (!IsConnected)
                return true;

            // The helper disposes its ModuleAPI, so the handler leaves its publisher and the cached
            // reference is dropped as well.
            ModuleApi.EventPublisher.Notify -= OnNoahModuleApiEvent;
            m_noahHelper.Disconnect();
            m_moduleApi = null;
            IsConnected = false;
            return true;
        }

        public bool SelectClient(IClient client)
        {
            return false;
        }

        /// <summary>
        /// Asks any veto handler first, then calls the host's SetPatientByInfo with no patient info
        /// and refreshes the client on success. Returns true only when the host call succeeded and
        /// a client is selected afterwards. Exceptions are logged and shown in a message box rather
        /// than thrown.
        /// </summary>
        public bool SelectClient()
        {
            if (!IsConnected)
                return false;

            bool result = false;
            try
            {
                if (CanSwitchClientFunc != null && !CanSwitchClientFunc())
                    return false;

                result = m_moduleApi.SetPatientByInfo(null, out _ );
                if (result)
                {
                    UpdateClient();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log("Noah", ex);
                SuiteProps.ErrorMessageBox(ex.Message);
            }
            return m_selectedClient != null && result;
        }

        /// <summary>
        /// Without a handler, a switch is always allowed.
        /// </summary>
        public bool CanSwitchClient()
        {
            return CanSwitchClientFunc == null || CanSwitchClientFunc();
        }

        public void Remove(IClient client)
        {
            throw new AccessViolationException("Clients cannot be deleted from a NOAH database");
        }

        public IClient SelectedClient
        {
            get => m_selectedClient;
            private set
            {
                // The reference comparison stops redundant change notifications, and the cast
                // means only NoahClient instances or null can be stored.
                if (ReferenceEquals(value, m_selectedClient))
                    return;
                m_selectedClient = (NoahClient)value;
                OnPropertyChanged("SelectedClient");
            }
        }

        public bool IsConnected
        {
            get => m_isConnected;
            private set
            {
                if (value == m_isConnected)
                    return;
                m_isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        internal ModuleAPI ModuleApi => m_moduleApi;

        public new bool IsReadOnly => false;

        public DatabaseType DatabaseType => DatabaseType.IMC;

        public bool ExecutePrint(string[] args)
        {
            return new NoahLaunchInfo(args).Print;
        }

        public Type SessionType => typeof(NoahSession);

        public Type ClientType => typeof(NoahClient);

        public Type JournalType => typeof(NoahJournal);

        public NoahHelper Helper => m_noahHelper;

        /// <summary>
        /// Host notifications may arrive off the dispatcher thread. The method re-posts itself
        /// asynchronously, so the client's collections change only on the captured dispatcher's
        /// thread.
        /// </summary>
        void OnNoahModuleApiEvent(object sender, EventArgs e)
        {
            if (!m_dispatcher.CheckAccess())
            {
                m_dispatcher.BeginInvoke(new System.Action(() => { OnNoahModuleApiEvent(sender, e); }));
                return;
            }

            var args = (NotifyEventArgs)e;
            switch (args.Notification)
            {
                // Searches every session of the host's current patient for the notified action.
                // Only an action whose data type code is 0x100 becomes a journal, and it is added
                // only when the created journal reports data.
                case NotificationType.MakeAction:
                    if (m_selectedClient != null)
                    {
                        int id = args.ActionId;
                        Himsa.Noah.Modules.Action noahAction = m_moduleApi.CurrentPatient.Sessions.SelectMany(n => n.Actions).FirstOrDefault(n => n.Id == id);
                        if (noahAction != null && noahAction.DataType.Code == 0x100)
                        {
                            var journal = NoahFactory.CreateNoahJournal(m_selectedClient, noahAction);
                            if (journal.HasData)
                                m_selectedClient.Add(journal);
                        }
                    }
                    break;

                // A deleted action id is tried against sessions first. Journals are searched only
                // when no session matches, so at most one item is removed.
                case NotificationType.DeleteAction:

                    if (m_selectedClient != null)
                    {
                        int id = args.ActionId;

                        var session = m_selectedClient.Sessions.Cast<NoahSession>().FirstOrDefault(n => n.ActionId == id);
                        if (session != null)
                        {
                            m_selectedClient.Remove(session);
                        }
                        else
                        {
                            var journal = m_selectedClient.Journals.Cast<NoahJournal>().FirstOrDefault(n => n.ActionId == id);
                            if (journal != null)
                                m_selectedClient.Remove(journal);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// With updateCurrent true nothing happens. Otherwise, when the host's current patient is a
        /// different object from the one the selected client wraps, a new NoahClient becomes the
        /// selected client, or null when there is no patient. The collection is then cleared and
        /// refilled with it.
        /// </summary>
        void UpdateClient(bool updateCurrent = false)
        {
            if (!updateCurrent)
            {
                if (!ReferenceEquals(m_selectedClient?.NOAHPatient, ModuleApi.CurrentPatient))
                {
                    SelectedClient = ModuleApi.CurrentPatient == null ? null : new NoahClient(ModuleApi.CurrentPatient, this);
                    Clear();
                    Add(m_selectedClient);
                }
            }
        }

        #region IDatabase interface requirements

        public bool SaveUser(IUser user)
        {
            return true;
        }

        public bool DeleteUser(IUser user)
        {
            return true;
        }

        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

}
