// The host's part: creates a component, feeds it input, shows it and prints what it reports back.
using System;
using System.Windows.Forms;

namespace Host
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the main thread to be single-threaded apartment for its windows, the
        /// clipboard and drag and drop.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments, the verb is empty and falls to the usage text below.
            string verb = args.Length > 0 ? args[0] : "";
            switch (verb)
            {
                case "control":
                    return ControlVerb.Run(args);
                case "map":
                    return MapVerb.Run(args);
                case "editor":
                    return EditorVerb.Run(args);
                // An unknown verb prints the usage of all three verbs and returns 2, the same code
                // the verbs return for their own usage errors.
                default:
                    Console.Error.WriteLine("usage: Host.exe control <DateTimePicker|MonthView|Slider|DocumentViewer> [\"Property name=value\" ...]");
                    Console.Error.WriteLine("       Host.exe map <script>");
                    Console.Error.WriteLine("       Host.exe editor <file> [<script>]");
                    return 2;
            }
        }
    }
}
