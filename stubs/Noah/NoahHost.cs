// Stand-in for the Noah host itself: the side that Noah's own user works (patients, actions, the
// user, patient picks, disconnect requests). Used only by tests and the example.
using System.Collections.Generic;
using System.Linq;

namespace Himsa.Noah.Modules
{
    public static class NoahHost
    {
        static int s_lastActionId;

        public static Patient CurrentPatient { get; internal set; }

        /// <summary>
        /// The patient the host's user picks when a module asks; null cancels the pick.
        /// </summary>
        public static Patient Pick { get; set; }

        public static User User { get; set; } = new User();

        /// <summary>
        /// The IMC client handed to the module in its launch info.
        /// </summary>
        public static object ImcClient { get; set; }

        public static List<RegistrationData> Registered { get; } = new List<RegistrationData>();

        internal static ModuleAPI Connected { get; set; }

        internal static int NextActionId() => ++s_lastActionId;

        internal static void Notify(NotificationType notification, int actionId)
        {
            Connected?.EventPublisher.Raise(notification, actionId);
        }

        /// <summary>
        /// The host's user opens a patient; a connected module may refuse the switch.
        /// </summary>
        public static bool SelectPatient(Patient patient)
        {
            if (Connected?.Handler?.CanSwitchPatient() == false)
                return false;
            CurrentPatient = patient;
            return true;
        }

        /// <summary>
        /// Stores an action made elsewhere, keeping its module id and date (now when unset).
        /// </summary>
        public static int AddAction(Session session, Action action)
        {
            if (action.CreateDate == default)
                action.CreateDate = System.DateTime.Now;
            return session.Actions.Store(action);
        }

        public static void DeleteAction(Patient patient, Action action)
        {
            if (patient.Sessions.Any(s => s.Actions.Remove(action)))
                Notify(NotificationType.DeleteAction, action.Id);
        }

        /// <summary>
        /// Asks the connected module to disconnect; true when it accepted.
        /// </summary>
        public static bool RequestDisconnect()
        {
            var accepted = Connected?.Handler?.AcceptToDisconnect() ?? true;
            if (accepted)
                Connected?.Disconnect();
            return accepted;
        }

        public static void Reset()
        {
            Connected = null;
            CurrentPatient = Pick = null;
            User = new User();
            ImcClient = null;
            Registered.Clear();
        }
    }
}
