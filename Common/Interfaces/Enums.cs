namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The suite's measurement modules; 0 is no module.
    /// </summary>
    public enum ModuleId
    {
        Startup = 1,
        Audiometry,
        Tympanometry,
        Otoscopy,
        DPOAE,
        ECochleography,
        ButtonPress,
        HeadSensor,
        RealEar,
        Speechtest,
        Vo,
        Tinnitus
    }

    public enum Earside
    {
        Left,
        Right,
        Both,
        Unknown
    }

    public enum Gender
    {
        Unknown,
        Male,
        Female
    }

    public enum ConnectionResult
    {
        Success,
        Failure,
        NoConnection,
        NotInstalled
    }

    public enum DatabaseType
    {
        IMC
    }

    public enum TestId
    {
        Hint = 1
    }

    public static class ModuleIdExtensions
    {
        /// <summary>
        /// The Noah data formats the module reads, oldest first.
        /// </summary>
        public static short[] SupportedNoahFormats(this ModuleId moduleId)
        {
            switch (moduleId)
            {
                case ModuleId.Startup:
                case ModuleId.Audiometry:
                case ModuleId.HeadSensor:
                    return new short[] { 400, 500 };
                case ModuleId.Vo:
                case ModuleId.Tinnitus:
                    return new short[] { 1 };
                default:
                    return new short[] { 500 };
            }
        }

        /// <summary>
        /// The format the module writes: its newest, or its oldest when legacy.
        /// </summary>
        public static short ToNoahFormat(this ModuleId moduleId, bool legacy)
        {
            var formats = moduleId.SupportedNoahFormats();
            return legacy ? formats[0] : formats[formats.Length - 1];
        }
    }
}
