// Verb "map": creates a libGIS map and makes the IGISMap calls of a script, one line a call.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using libGIS;

namespace Host
{
    static class MapVerb
    {
        // Each line is a method name and its arguments ("..." for text with spaces); ref arguments are left out and
        // printed after the result. "Show x0 y0 x1 y1" opens a window that draws that extent; it stays open once the
        // script is done.
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Host.exe map <script>");
                return 2;
            }
            IGISMap map = new GISMap();
            Form window = null;
            foreach (string line in File.ReadAllLines(args[1]))
            {
                string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "Show")
                {
                    window = Show(map, words.Skip(1).Select(Number).ToArray());
                    continue;
                }
                MethodInfo method = typeof(IGISMap).GetMethod(words[0]);
                ParameterInfo[] parameters = method == null ? null : method.GetParameters();
                if (method == null || parameters.Count(p => !p.ParameterType.IsByRef) != words.Length - 1)
                {
                    Console.Error.WriteLine("unknown call or wrong number of arguments: " + line);
                    return 2;
                }
                object[] values = new object[parameters.Length];
                for (int i = 0, next = 1; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    if (type.IsByRef)
                        values[i] = type == typeof(string).MakeByRefType() ? "" : Activator.CreateInstance(type.GetElementType());
                    else if (type == typeof(int) && words[next].StartsWith("0x"))
                        values[i] = int.Parse(words[next++].Substring(2), NumberStyles.HexNumber);
                    else
                        values[i] = Convert.ChangeType(words[next++], type, CultureInfo.InvariantCulture);
                }
                object result = method.Invoke(map, values);
                string report = method.Name + (result == null ? "" : " -> " + result);
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsByRef)
                        report += " " + parameters[i].Name + "=" + Convert.ToString(values[i], CultureInfo.InvariantCulture);
                Console.WriteLine(report);
                if (window != null)
                    Application.DoEvents();
            }
            if (window != null)
                Application.Run(window);
            return 0;
        }

        static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        // As the host does: each Paint draws the extent into the window's client area through its device context.
        static Form Show(IGISMap map, double[] box)
        {
            Form form = new Form();
            form.Text = "map";
            form.ClientSize = new Size(400, 300);
            form.Paint += (sender, e) =>
            {
                Rectangle r = form.ClientRectangle;
                IntPtr hdc = e.Graphics.GetHdc();
                try
                {
                    Console.WriteLine("Draw -> " + map.Draw(hdc, form.Handle, box[0], box[1], box[2], box[3], r.Left, r.Top, r.Right, r.Bottom, r.Width, r.Height));
                }
                finally
                {
                    e.Graphics.ReleaseHdc(hdc);
                }
            };
            form.Show();
            Application.DoEvents();
            return form;
        }
    }
}
