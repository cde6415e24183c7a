/*
 * Lets Json.NET write any Image as a base64 JPEG string and read it back, and opens stream readers
 * with UTF-8 as the default encoding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    public static class StreamHelper
    {
        public static StreamReader CreateStreamReader(Stream stream, bool detectEncodingFromByteOrderMarks, int bufferSize)
        {
            // A byte order mark overrides UTF-8 only when detectEncodingFromByteOrderMarks is
            // true.
            return new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks, bufferSize);
        }
    }

    /// <summary>
    /// Writes an image as a base64 JPEG string and reads it back.
    /// </summary>
    public class JpegConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Image).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            using (var stream = new MemoryStream())
            {
                ((Image)value).Save(stream, ImageFormat.Jpeg);
                // JPEG is lossy and has no alpha channel, so an image read back is close to, not
                // identical with, the one written.
                writer.WriteValue(Convert.ToBase64String(stream.ToArray()));
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Any non-string token, null included, gives null.
            return reader.Value is string text ? Image.FromStream(new MemoryStream(Convert.FromBase64String(text))) : null;
        }
    }
}
