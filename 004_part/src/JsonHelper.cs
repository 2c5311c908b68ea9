/*
 * Serializes any object to a JSON string with Newtonsoft.Json default settings.
 */
using Newtonsoft.Json;

internal static class JsonHelper
{
    public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);
}
