/*
 * Wraps System.Text.Json with default options: names stay as declared and matching is
 * case-sensitive.
 */
using System.Text.Json;

namespace QuaviNia.XTime.Helper;

public static class JsonHelper
{
    public static T? Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json);

    public static string SerializeObject(object value) => JsonSerializer.Serialize(value);
}
