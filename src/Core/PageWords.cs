/*
 * Builds a script statement that assigns every page word, in one language, to a window object;
 * each language's statement is built once when the class initialises.
 */
using System.Linq;

namespace CookingHub.Core;

// The plugin's own copy of the words the embedded page shows, in English or in Chinese.
public static class PageWords
{
    // Interpolated once.
    private static readonly string English = Statement(false);
    private static readonly string Chinese = Statement(true);

    /// <summary>
    /// Returns the stored string, so repeated calls never rebuild or re-escape the words.
    /// </summary>
    public static string Script(bool isChinese) => isChinese ? Chinese : English;

    // Every word in one script statement, keyed by its name. `JsText.Literal` does the escaping.
    private static string Statement(bool isChinese) => "window.__slcookinghubWords={" +
        string.Join(",", Texts.Page.Select(word => JsText.Literal(word.Key) + ":" +
                                                    JsText.Literal(word.Words.Pick(isChinese)))) + "};";
}
