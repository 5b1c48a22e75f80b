// Stands in for MiniJSON: JSON encoding, handed on to System.Text.Json.
public static class MiniJSON
{
    public static string jsonEncode(object json)
    {
        return System.Text.Json.JsonSerializer.Serialize(json);
    }
}
