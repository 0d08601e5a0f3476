/*
 * Wraps a body's writes in a root object and returns the result as a UTF-8 string.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace CookingHub.Core;

// Runs one object's worth of writes against a fresh document's root and
// hands back the text: every payload builder here emits one object its
// own way and needs exactly that scaffolding around it.
internal static class Json
{
    public static string Object(Action<Utf8JsonWriter> body)
    {
        using var stream = new MemoryStream();
        // The writer is disposed in its own block so it flushes before the stream is read. Reading
        // earlier could drop buffered bytes.
        using (var json = new Utf8JsonWriter(stream))
        {
            json.WriteStartObject();
            body(json);
            json.WriteEndObject();
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
