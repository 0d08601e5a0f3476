/*
 * The outcome of reading cooking state: ready with a kitchen, not ready with a reason, or no game.
 */
namespace CookingHub.Core;

public abstract record CookRead
{
    private CookRead() { }

    public sealed record Ready(Kitchen Kitchen) : CookRead;
    public sealed record NotReady(string Reason) : CookRead;
    public sealed record NoGame : CookRead;
}
