// The command line of the device: starts the app, prints its screen, then reads one command a line from standard
// input (a terminal or a pipe) and prints the screen after each.
using System;
using System.IO;

namespace DeviceHost
{
    public static class Program
    {
        public const string Help = @"DeviceHost: the handheld that runs the app (Obbezo.WM.Droid.MainActivity) on the Android stand-in.
usage: DeviceHost [--data <dir>] [--timeout <seconds>] [--end <line>] [--help]
  --data <dir>      the app's data folder (preferences, SQLite file); default: the user's own
  --timeout <s>     how long to wait for the app to become idle after a command (default 20)
  --end <line>      print this line after each screen (for a program that drives the host through a pipe)
It prints the screen, then reads commands, one a line; after each it waits until the app is idle and prints the
screen again. [n] numbers the elements you can act on; <n|text> is that number or the element's text.
  tap <n|text>             tap a button, toolbar item, tab, list row, tappable element; toggle a switch or checkbox;
                           focus an entry; open a date picker's dialog (its renderer's: answer with the date, the
                           typed text or each slider's value)
  type <n|text> <text>     type into an entry/editor/search bar (its placeholder or label), then Done
  pick <n|text> <option>   choose a picker option by its text or its position (1 = first)
  date <n|text> <yyyy-mm-dd>  set a date picker
  back                     the back key (closes the keyboard of a focused field, a dialog or a popup first)
  outside                  touch outside the open popup
  answer [<button|text>]   answer the open dialog: a button or option by its text, else the text for a prompt
  scan <code> [action]     a scanner broadcast (default action com.obbezo.barcoding, the code in its extra)
  wedge <text>             a keyboard-wedge scanner types the text, then Enter
  nfc <text>               an NFC tag holding an NDEF text record comes in range (no text: the last tag again)
  usb attach|detach        plug the USB scale in or out
  scale <reading>          the USB scale sends a reading line (plugs it in first if needed); unless the app is in
                           Manual mode, again at its read interval (ms) until the next reading
  bt <line>                the paired Bluetooth scanner sends a line (once the app has connected to it)
  camera <code> [format]   the open camera scanner page reads a code (default CODE_128)
  sign [<n>]               draw a stroke on a signature pad
  pause | resume           the activity is paused / resumed
  home | front             the app goes to the background (pause, stop) / comes back (restart, start, resume)
  wait <seconds>           let time pass
  screen                   print the screen
  quit                     end the app and the host
An unknown command or element prints one 'error:' line and changes nothing.";

        public static int Main(string[] args) => Run(args, null);

        /// <summary>The command line, launching <paramref name="activityType"/> instead of the app's MainActivity when given.</summary>
        public static int Run(string[] args, Type activityType)
        {
            string data = null;
            var timeout = 20.0;
            string end = null;
            for (var i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--help": case "-h": Console.WriteLine(Help); return 0;
                    case "--data" when i + 1 < args.Length: data = args[++i]; break;
                    case "--end" when i + 1 < args.Length: end = args[++i]; break;
                    case "--timeout" when i + 1 < args.Length: timeout = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
                    default: Console.Error.WriteLine("unknown option " + args[i] + " (see --help)"); return 2;
                }
            var piped = Console.IsInputRedirected;
            using (var device = new Device(data, activityType) { IdleTimeout = TimeSpan.FromSeconds(timeout) })
            {
                try { Console.Write(device.Start()); if (end != null) Console.WriteLine(end); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("error: " + (ex.InnerException ?? ex));
                    return 1;
                }
                while (true)
                {
                    if (!piped) Console.Write("> ");
                    var line = Console.ReadLine();
                    if (line == null) break;
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (piped) Console.WriteLine("> " + line);
                    if (line == "help") { Console.WriteLine(Help); continue; }
                    var screen = device.Run(line);
                    Console.Write(screen.EndsWith("\n") || screen.Length == 0 ? screen : screen + "\n");
                    if (end != null) Console.WriteLine(end);
                    if (line == "quit") break;
                }
            }
            return 0;
        }
    }
}
