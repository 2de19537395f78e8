// Stand-in for SimpleJson: hands on to System.Text.Json (public properties and fields).
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
    public static class SimpleJson
    {
        private static readonly JsonSerializerOptions Options = new() { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string SerializeObject(object json) => JsonSerializer.Serialize(json, json?.GetType() ?? typeof(object), Options);
        public static T DeserializeObject<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }
}
