// Stand-in for the Noah host's module API (Himsa.Noah.Modules): an in-memory host, one per process,
// with no server. It holds only what the back end calls; NoahHost is the host's own side.
using System;
using System.Linq;
using Microsoft.Win32;

namespace Himsa.Noah.Modules
{
    public enum ConnectRes
    {
        Success,
        SuccessNotCommercial,
        ErrorNoHostSwitch,
        ErrorNotRegistered
    }

    public enum NotificationType
    {
        MakeAction,
        DeleteAction
    }

    public interface ICallbackHandler
    {
        bool CanSwitchPatient();
        bool AcceptToDisconnect();
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(NotificationType notification, int actionId)
        {
            Notification = notification;
            ActionId = actionId;
        }

        public NotificationType Notification { get; }
        public int ActionId { get; }
    }

    public class EventPublisher
    {
        public event EventHandler Notify;

        internal void Raise(NotificationType notification, int actionId)
        {
            Notify?.Invoke(this, new NotifyEventArgs(notification, actionId));
        }
    }

    public class LaunchInfo
    {
        public object IMCClient { get; internal set; }
    }

    public class ModuleAPI : IDisposable
    {
        /// <summary>
        /// Throws when Noah is not installed, that is when its v4 installation key is missing.
        /// </summary>
        public ModuleAPI()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HIMSA\Installationinfo\Noah\v4"))
            {
                if (key == null)
                    throw new InvalidOperationException("Noah is not installed.");
            }
        }

        internal int ModuleId { get; private set; }
        internal ICallbackHandler Handler { get; private set; }

        public EventPublisher EventPublisher { get; } = new EventPublisher();

        public ConnectRes Connect(int vendorModuleId, ICallbackHandler handler, bool unused1, bool unused2)
        {
            if (NoahHost.Connected != null && NoahHost.Connected != this)
                return ConnectRes.ErrorNoHostSwitch;
            if (!NoahHost.Registered.Any(r => (r.ManufacturerId << 16 | r.ManufacturerModuleId) == vendorModuleId))
                return ConnectRes.ErrorNotRegistered;
            ModuleId = vendorModuleId;
            Handler = handler;
            NoahHost.Connected = this;
            return ConnectRes.Success;
        }

        public void Disconnect()
        {
            if (NoahHost.Connected == this)
                NoahHost.Connected = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public Patient CurrentPatient => NoahHost.CurrentPatient;

        /// <summary>
        /// Today's session of the current patient, begun on first use.
        /// </summary>
        public Session CurrentSession
        {
            get
            {
                var patient = NoahHost.CurrentPatient;
                if (patient == null)
                    return null;
                var session = patient.Sessions.FirstOrDefault(s => s.CreateDate.Date == DateTime.Today);
                if (session == null)
                    patient.Sessions.Add(session = new Session());
                return session;
            }
        }

        public User CurrentUser => NoahHost.User;

        /// <summary>
        /// With null info the host's user picks the patient (NoahHost.Pick); no pick cancels.
        /// </summary>
        public bool SetPatientByInfo(Patient info, out Patient patient)
        {
            patient = info ?? NoahHost.Pick;
            if (patient == null)
                return false;
            NoahHost.CurrentPatient = patient;
            return true;
        }

        public LaunchInfo GetLaunchInfo()
        {
            return new LaunchInfo { IMCClient = NoahHost.ImcClient };
        }
    }
}
