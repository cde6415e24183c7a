/*
 * Maps stored actions to suite objects. GetSessionId turns an action's data type code into a
 * module id and an ear side. CreateNoahSession builds a session only for codes that map to a
 * module the database manager allows. CreateNoahJournal wraps only actions with code 256.
 * NoahClient.Reload calls the two create methods for each action it reads.
 */
using Common.Data.Common;
using Common.Interfaces.Enums;
using Himsa.Noah.Modules;
using Noah.Common;
using Noah.Enums;

namespace Noah.Converters
{
    static class NoahFactory
    {

        #region Public methods
        /// <summary>
        /// Left and right codes of a measurement map to the same module and differ only in ear
        /// side; any unlisted code yields module 0 and Unknown.
        /// </summary>
        public static ModuleId GetSessionId(Action action, out Earside earside)
        {
            switch ((NoahDataTypeCode)action.DataType.Code)
            {
                case NoahDataTypeCode.Audiogram:
                    earside = Earside.Both;
                    return ModuleId.Startup;

                case NoahDataTypeCode.RealEarLeft:
                    earside = Earside.Left;
                    return ModuleId.RealEar;
                case NoahDataTypeCode.RealEarRight:
                    earside = Earside.Right;
                    return ModuleId.RealEar;

                case NoahDataTypeCode.HitLeft:
                    earside = Earside.Left;
                    return ModuleId.Speechtest;
                case NoahDataTypeCode.HitRight:
                    earside = Earside.Right;
                    return ModuleId.Speechtest;

                case NoahDataTypeCode.ImpLeft:
                    earside = Earside.Left;
                    return ModuleId.Tympanometry;
                case NoahDataTypeCode.ImpRight:
                    earside = Earside.Right;
                    return ModuleId.Tympanometry;

                // This right-side code is treated as tinnitus data for both ears, matching how
                // ParseAction reads tinnitus from it.
                case NoahDataTypeCode.OtherMeasurementRight:
                    earside = Earside.Both;
                    return ModuleId.Tinnitus;
                case NoahDataTypeCode.Tinnitus:
                    earside = Earside.Both;
                    return ModuleId.Tinnitus;

                case NoahDataTypeCode.VoLeft:
                    earside = Earside.Left;
                    return ModuleId.Vo;
                case NoahDataTypeCode.VoRight:
                    earside = Earside.Right;
                    return ModuleId.Vo;

                default:
                    earside = Earside.Unknown;
                    return 0;
            }
        }
        public static NoahSession CreateNoahSession(Action action)
        {
            ModuleId moduleId = GetSessionId(action, out Earside earside);
            // Module 0 is the marker GetSessionId returns for unmapped codes.
            if (moduleId == 0)
            {
                return null;
            }
            // A null ModuleIds list applies no filter, so every mapped module is accepted.
            if (DatabaseManager.ModuleIds != null && !DatabaseManager.ModuleIds.Contains(moduleId))
            {
                return null;
            }
            return new NoahSession(action, moduleId, earside);
        }
        public static NoahJournal CreateNoahJournal(NoahClient client, Action action)
        {
            // Returns null for any other code; Reload only calls this for code 256.
            if(action.DataType.Code != 256)
            {
                return null;
            }
            return new NoahJournal(client, action);
        }

        #endregion
    }
}
