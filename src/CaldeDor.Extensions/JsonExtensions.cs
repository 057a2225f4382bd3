/*
 * Serializes any value to a JSON string using System.Text.Json default options.
 */
using System.Text.Json;

namespace CaldeDor.Extensions
{
    public static class JsonExtensions
    {
        public static string SerializeToJson<T>(this T value)
        {
            return JsonSerializer.Serialize(value);
        }
    }
}
