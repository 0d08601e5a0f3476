/*
 * Recognises the page's messages by their shared prefix and turns each into one of a closed set of
 * nested command records, returning null for anything that doesn't fit. Parse strips the prefix,
 * takes diagnostic text whole, then splits the rest on '|' and matches the verb together with the
 * exact segment count, checking arguments with two local helpers. IsOurs is only a cheap filter,
 * since Parse repeats the same check and can be called on its own. Being records, commands compare
 * by value, so two Fill commands with the same id are equal.
 */
using System.Globalization;

namespace CookingHub.Core;

/// <summary>
/// Every command the page can send, and <c>null</c> if <paramref name="message"/> isn't one.
///
/// After <see cref="Prefix"/> the message body has one of these shapes:
///
/// <code>
/// slmod|cookinghub|ready
/// slmod|cookinghub|noscript
/// slmod|cookinghub|focus|0
/// slmod|cookinghub|focus|1
/// slmod|cookinghub|fill|&lt;recipeId&gt;
/// slmod|cookinghub|diag|&lt;text&gt;
/// </code>
///
/// <c>focus</c>'s argument is '0' or '1'. <c>fill</c>'s is a positive recipe id. Anything else with our prefix is
/// null rather than a <c>Command</c> the caller has to interpret.
/// </summary>
public abstract record PageCommand
{
    /// <summary>
    /// Prefix of every message the page makes.
    /// </summary>
    public const string Prefix = "slmod|cookinghub|";

    /// <summary>
    /// The private constructor means only the nested records can derive, so a consumer switching
    /// over PageCommand only ever meets these types.
    /// </summary>
    private PageCommand ()
    {
    }

    /// <summary>Does <c>message</c> carry our prefix at all? Cheap check for the hook to bail out on.</summary>
    public static bool IsOurs ( string? message ) => message is not null && message.StartsWith ( Prefix, StringComparison.Ordinal );

    /// <summary>
    /// <c>message</c> parsed into the command it's asking for, or null if it's malformed
    /// (<see cref="IsOurs"/> but doesn't fit any shape) or isn't ours at all.
    /// </summary>
    public static PageCommand? Parse ( string? message )
    {
        // A null message or one without the prefix yields null here, so callers need not call
        // IsOurs first.
        if ( message is null || !IsOurs ( message ) ) return null;

        // For "slmod|cookinghub|fill|12" the body is "fill|12". A message that is exactly the
        // prefix gives an empty body, which splits to [""] and matches no case below.
        var body = message [ Prefix.Length.. ];

        // The diagnostic text may itself contain '|', so everything after "diag|" is taken whole by position
        // rather than by splitting.
        if ( body.StartsWith ( "diag|", StringComparison.Ordinal ) ) return new Note ( body [ "diag|".Length.. ] ); // wire: "cookinghub|diag|<text>"

        // Split keeps empty segments, so a trailing separator such as "ready|" gives ["ready", ""]
        // with length 2 and is rejected by the count.
        var parts = body.Split ( '|' );
        // Each case needs an exact segment count, so extra arguments make the message null rather
        // than being ignored. When a guard fails the switch falls through to null, and "add" and
        // "season" produce the same Add command.
        return ( parts [ 0 ], parts.Length ) switch
        {
            ( "ready", 1 )                                   => new Ready (),                                               // wire: "cookinghub|ready"
            ( "noscript", 1 )                                => new NoScript (),                                            // wire: "cookinghub|noscript"
            ( "focus", 2 ) when IsSwitch ( parts [ 1 ] )     => new Focus ( parts [ 1 ] == "1" ),                           // wire: "cookinghub|focus|0" / "cookinghub|focus|1"
            ( "fill", 2 ) when TryId ( parts [ 1 ], out var id ) => new Fill ( id ),                                        // wire: "cookinghub|fill|<positive recipeId>"

            ( "add", 2 ) when TryId ( parts [ 1 ], out var id ) => new Add ( id ),                                           // wire: "cookinghub|add|<ItemId>"
            ( "season", 2 ) when TryId ( parts [ 1 ], out var id ) => new Add ( id ),                                        // wire: "cookinghub|season|<ItemId>" (the same add)
            ( "repeat", 1 ) => new Repeat (),                                                                                // wire: "cookinghub|repeat"
            ( "queue", 2 ) when TryId ( parts [ 1 ], out var id ) => new Queue ( id ),                                       // wire: "cookinghub|queue|<recipeId>"
            ( "unqueue", 2 ) when TryId ( parts [ 1 ], out var id ) => new Unqueue ( id ),                                   // wire: "cookinghub|unqueue|<recipeId>"
            ( "topup", 1 ) => new TopUp (),                                                                                  // wire: "cookinghub|topup"
            ( "swap", 2 ) when TryId ( parts [ 1 ], out var id ) => new Swap ( id ),                                         // wire: "cookinghub|swap|<ItemId>"

            _ => null,
        };

        // Only the exact texts "0" and "1" pass, so "true" or " 1" is rejected. Focus is typing
        // only for "1".
        static bool IsSwitch ( string text )
            => text is "0" or "1";

        // NumberStyles.None allows digits only, so "-3", "+3" and " 3" fail, and a value past
        // int.MaxValue makes TryParse return false. "0" parses but fails the positive check, while
        // "007" is accepted as 7.
        static bool TryId ( string text, out int id )
            => int.TryParse ( text, NumberStyles.None, CultureInfo.InvariantCulture, out id ) && id > 0;
    }

    /// <summary>UI initialised and wired up. No payload.</summary>
    public sealed record Ready : PageCommand;

    /// <summary>
    /// The page has no script channel. No payload.
    /// </summary>
    public sealed record NoScript : PageCommand;

    /// <summary>
    /// Diagnostic text from the page.
    /// </summary>
    public sealed record Note ( string Text ) : PageCommand;

    /// <summary>
    /// Whether the user is typing on the page.
    /// </summary>
    public sealed record Focus ( bool IsTyping ) : PageCommand;

    /// <summary>
    /// Fill the recipe with the given id.
    /// </summary>
    public sealed record Fill ( int RecipeId ) : PageCommand;

    /// <summary>
    /// Add the item with the given id (sent as either <c>add</c> or <c>season</c>).
    /// </summary>
    public sealed record Add ( int ItemId ) : PageCommand;

    /// <summary>
    /// Repeat the last craft order. No payload.
    /// </summary>
    public sealed record Repeat : PageCommand;

    /// <summary>
    /// Queue the recipe with the given id.
    /// </summary>
    public sealed record Queue ( int RecipeId ) : PageCommand;

    /// <summary>
    /// Remove the recipe with the given id from the queue.
    /// </summary>
    public sealed record Unqueue ( int RecipeId ) : PageCommand;

    /// <summary>
    /// Top up stock for the queue. No payload.
    /// </summary>
    public sealed record TopUp : PageCommand;

    /// <summary>
    /// Cover the item with the given id.
    /// </summary>
    public sealed record Swap ( int ItemId ) : PageCommand;
}
