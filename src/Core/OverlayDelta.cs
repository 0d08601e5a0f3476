/*
 * Shrinks successive overlay JSON messages by replacing each "book" row already sent with
 * identical text by its bare id. Next compares a new overlay with the baseline committed through
 * Sent and builds a patch. Sent makes that patch the new baseline, and Forget clears the baseline
 * so the next overlay goes out in full.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

#nullable disable
namespace CookingHub.Core;

public sealed class OverlayDelta
{
    public void Forget()
    {
        _rows = new Dictionary<int, string>();
        _overlay = "";
    }

    public OverlayPatch Next(string overlay)
    {
        // The same text as the last committed overlay yields null, meaning nothing needs sending.
        if (overlay == _overlay)
            return null;
        var current = new Dictionary<int, string>();
        var body = Encoding.UTF8.GetBytes(overlay);
        var reader = new Utf8JsonReader(body);
        var writer = new MemoryStream(body.Length);
        var copied = 0;
        // Only a top-level object is scanned, and any other shape is copied through whole;
        // malformed JSON makes the reader throw.
        if (reader.Read() && reader.TokenType == JsonTokenType.StartObject)
            while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
            {
                var isBook = reader.ValueTextEquals("book");
                reader.Read();
                if (isBook && reader.TokenType == JsonTokenType.StartArray)
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                    {
                        var start = (int)reader.TokenStartIndex;
                        var id = RowId(ref reader);
                        var end = (int)reader.BytesConsumed;
                        // Rows without an int32 id, and later rows repeating an id already seen in
                        // this overlay, keep their full text and are not recorded.
                        if (id is { } value && !current.ContainsKey(value))
                        {
                            var row = Encoding.UTF8.GetString(body, start, end - start);
                            current[value] = row;
                            // For example, if {"id":3,"n":"a"} was sent before,
                            // {"book":[{"id":3,"n":"a"},{"id":4}]} becomes {"book":[3,{"id":4}]}.
                            // Rows are compared as raw text, so reordered keys or changed spacing
                            // count as a change.
                            if (_rows.TryGetValue(value, out var prior) && prior == row)
                            {
                                writer.Write(body, copied, start - copied);
                                writer.Write(
                                    Encoding.UTF8.GetBytes(value.ToString(
                                        NumberFormatInfo.InvariantInfo)));
                                copied = end;
                            }
                        }
                    }
                else
                    reader.Skip();
            }
        writer.Write(body, copied, body.Length - copied);
        return new OverlayPatch(
            Encoding.UTF8.GetString(writer.GetBuffer(), 0, (int)writer.Length), overlay, current);
    }

    public void Sent(OverlayPatch patch)
    {
        _rows = patch.Rows;
        _overlay = patch.Overlay;
    }

    /// <summary>
    /// Reads one array element and leaves the reader on its last token, so BytesConsumed marks the
    /// element's end; it returns the id only when that id is an int32 number.
    /// </summary>
    private static int? RowId(ref Utf8JsonReader reader)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            reader.Skip();
            return null;
        }
        int? id = null;
        while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
        {
            var isId = reader.ValueTextEquals("id");
            reader.Read();
            if (isId)
                id = reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var parsed)
                    ? parsed : null;
            reader.Skip();
        }
        return id;
    }

    private Dictionary<int, string> _rows = new();
    private string _overlay = "";
}
