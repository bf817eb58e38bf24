using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// A line of the "repeats ordered" page: the RFM number of an order, or the name of a medicine whose order failed.
    /// The lists reach the page as JSON arrays of plain values (numbers, names); a plain value is read into
    /// <see cref="ReferenceNumber"/> and the model formats as that value.
    /// </summary>
    [JsonConverter(typeof(PlainValueConverter))]
    public class ReferenceNumberModel
    {
        public string ReferenceNumber { get; set; }

        public string ErrorReferenceNumber { get; set; }

        public override string ToString()
        {
            // ErrorReferenceNumber is shown only when ReferenceNumber is null.
            return ReferenceNumber ?? ErrorReferenceNumber;
        }

        /// <summary>
        /// Reads a bare JSON value into ReferenceNumber and fills an object in the usual way.
        /// Writing the model to JSON is not supported.
        /// </summary>
        private class PlainValueConverter : JsonConverter
        {
            /// <summary>
            /// With this false, Json.NET serialises the model normally and never calls WriteJson.
            /// </summary>
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(ReferenceNumberModel);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Null:
                        // A null array element stays null rather than becoming an empty model.
                        return null;
                    case JsonToken.StartObject:
                        var model = new ReferenceNumberModel();
                        // Populate is used instead of Deserialize. Deserializing this type here
                        // would select this converter again and recurse.
                        serializer.Populate(reader, model);
                        return model;
                    default:
                        // Numbers and strings both become text. For example, 12345 becomes
                        // "12345", and the invariant culture writes 1.5 as "1.5", never "1,5".
                        return new ReferenceNumberModel { ReferenceNumber = Convert.ToString(reader.Value, CultureInfo.InvariantCulture) };
                }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
