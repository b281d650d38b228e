using System.Text.Json;

namespace Common.Helper
{
    public static class JsonExtender
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Reads a JSON text into an object of type T (property names ignore case). Null or blank
        /// text gives default(T).
        /// </summary>
        public static T ToObject<T>(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
