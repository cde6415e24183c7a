/*
 * Answers the host's switch-patient and disconnect queries by asking the attached NoahDatabase,
 * and allows both while no database is attached.
 */
using Himsa.Noah.Modules;

namespace Noah
{
    internal class NoahCallBackHandler : ICallbackHandler
    {
        public NoahCallBackHandler(NoahDatabase noahDatabase = null)
        {
            NOAHDatabase = noahDatabase;
        }

        public NoahDatabase NOAHDatabase { get; set; }

        public bool CanSwitchPatient()
        {
            return NOAHDatabase?.CanSwitchClient() ?? true;
        }

        public bool AcceptToDisconnect()
        {
            return NOAHDatabase?.Disconnect() ?? true;
        }
    }
}
