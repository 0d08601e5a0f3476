/*
 * Stand-in for the Vuplex web view, the game's embedded browser. It has no JavaScript engine of its
 * own: every script it is given is queued, and the host hands the queue to a real browser that runs
 * them in order (see the example). Every message the page posts comes back in through
 * HandleMessageEmitted, whose original hands it to the game.
 */
using System.Runtime.CompilerServices;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        void ExecuteJavaScript(string script, Action<string>? resultCallback);
    }

    /// <summary>The prefab the game's web UI layer shows its pages in.</summary>
    public sealed class CanvasWebViewPrefab(IWebView webView)
    {
        public IWebView WebView { get; } = webView;
    }
}

namespace Vuplex.WebView.Internal
{
    /// <summary>The web view: queues scripts for the browser, and takes the page's messages.</summary>
    public class BaseWebView(Action<string> gameHandler) : IWebView
    {
        private readonly List<string> _scripts = new();

        /// <summary>How many scripts were queued so far; a page that connects starts here.</summary>
        public int ScriptCount
        {
            get
            {
                lock (_scripts)
                {
                    return _scripts.Count;
                }
            }
        }

        public void ExecuteJavaScript(string script, Action<string>? resultCallback)
        {
            lock (_scripts)
            {
                _scripts.Add(script);
            }
        }

        /// <summary>The scripts queued from a position on, in order.</summary>
        public IReadOnlyList<string> ScriptsFrom(int index)
        {
            lock (_scripts)
            {
                return _scripts.Skip(Math.Max(0, index)).ToList();
            }
        }

        /// <summary>A message the page posted; the game handles it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleMessageEmitted(string serializedMessage)
        {
            gameHandler(serializedMessage);
        }
    }
}
