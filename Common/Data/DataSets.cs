using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Vo
{
    public class VoDataSet : IDataSet
    {
        public TestId TestId { get; set; }
    }
}

namespace Common.Data.Tinnitus
{
    public class TinnitusDataSet : IDataSet
    {
        /// <summary>
        /// Tinnitus data as the older modules stored it.
        /// </summary>
        public byte[] LegacyData { get; set; }
    }
}
