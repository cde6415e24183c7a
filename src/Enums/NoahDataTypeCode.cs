namespace Noah.Enums
{
    /// <summary>
    /// Noah data type codes of the actions this module reads; journals are code 256.
    /// </summary>
    public enum NoahDataTypeCode
    {
        Audiogram = 1,
        ImpLeft = 3,
        ImpRight = 4,
        RealEarLeft = 7,
        RealEarRight = 8,
        HitLeft = 9,
        HitRight = 10,
        Tinnitus = 11,
        OtherMeasurementRight = 12,
        VoLeft = 13,
        VoRight = 14
    }
}
