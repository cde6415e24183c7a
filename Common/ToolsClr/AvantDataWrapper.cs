using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ToolsClr
{
    /// <summary>
    /// Reads the block that Avant modules wrap their data in: the header "AvantData", an entry
    /// count, then each entry's name, length and bytes.
    /// </summary>
    public static class AvantDataWrapper
    {
        const string Header = "AvantData";

        /// <summary>
        /// The named entries in their stored order; null when the data is not such a block.
        /// </summary>
        public static IDictionary<string, byte[]> FromForeignData(byte[] data)
        {
            if (data == null)
                return null;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
                {
                    if (reader.ReadString() != Header)
                        return null;
                    var entries = new Dictionary<string, byte[]>();
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        entries[reader.ReadString()] = reader.ReadBytes(reader.ReadInt32());
                    return entries;
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
                return null;
            }
        }
    }
}
