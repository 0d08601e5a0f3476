/*
 * The start: loads the plugin as BepInEx would, fills a small kitchen, serves the web view's shell
 * page on 127.0.0.1 (port 5178, or --port N), runs the game's frames about 30 times a second, and
 * takes the player's commands at the console.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using CookingHub.Example;

var port = args is ["--port", var text] && int.TryParse(text, out var given) ? given : 5178;
var host = ExampleHost.Start(Environment.CurrentDirectory);
using var shell = new Shell(host, port);
shell.Start();
var kitchen = host.Kitchen;
Console.WriteLine($"""
    The cooking screen's web UI: {shell.Address}
    Stoves: {kitchen.WoodStoveId} (wood, burns fuel), {kitchen.PowerStoveId} (electric). Storage: {kitchen.ChestId} chest, {kitchen.CabinetId} dish cabinet, {kitchen.SeedBoxId} seed box (set apart).
    Commands: open <stove id>, close, start, bags, set <section> <key> <value>, lang en|zh, quit;
    any other line is posted as a page message (fill|1, add|16, swap|13, repeat, topup, queue|3, unqueue|3, focus|1).
    """);

var lines = new ConcurrentQueue<string?>();
new Thread(() =>
{
    string? line;
    do
    {
        line = Console.ReadLine();
        lines.Enqueue(line);
    }
    while (line is not null);
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
var last = 0d;
while (true)
{
    while (lines.TryDequeue(out var line))
    {
        if (line is null || line.Trim() == "quit")
        {
            return;
        }

        var answer = host.Command(line);
        if (answer.Length > 0)
        {
            Console.WriteLine(answer);
        }
    }

    var now = clock.Elapsed.TotalSeconds;
    host.Frame((float)(now - last));
    last = now;
    Thread.Sleep(33);
}
