/*
 * Writes text as a JavaScript string literal, escaped the way a JSON string is.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CookingHub.Core;

/// <summary>Text made safe to put into a script.</summary>
public static class JsText
{
    /// <summary>
    /// The text quoted and escaped as a JSON string, which a script reads as a string literal. The
    /// default encoder also escapes non-ASCII letters and the line separators a script would break on.
    /// </summary>
    public static string Literal(string text) =>
        "\"" + JsonEncodedText.Encode(text, JavaScriptEncoder.Default) + "\"";
}
