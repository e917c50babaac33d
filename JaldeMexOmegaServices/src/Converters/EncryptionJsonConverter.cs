/*
 * Encrypts string values with the program's global AES key when writing JSON and decrypts them
 * when reading. A null value stays JSON null both ways.
 */
using System;
using Newtonsoft.Json;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Modules.AESEncrypteDecrypte;

namespace JaldeMex.Omega.Services.Converters
{
    /// <summary>
    /// Writes a string property encrypted with the program's key and reads it back in clear.
    /// </summary>
    public class EncryptionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only the exact type string is accepted.
            return objectType == typeof(string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // Reading back needs the same GlobalAESKey that was used here.
            writer.WriteValue(AESEncrypteDecrypte.EncrypteStringWithPassword((string)value, ConfigSettings.GlobalAESKey));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A token that is not a string, such as JSON null, reads back as null instead of being
            // decrypted.
            var text = reader.Value as string;
            return text == null ? null : AESEncrypteDecrypte.DecrypteStringWithPassword(text, ConfigSettings.GlobalAESKey);
        }
    }
}
