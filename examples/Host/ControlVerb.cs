// Verb "control": hosts one of the GalraTia controls through the stand-in container.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AimmsNetContainer;

namespace Host
{
    static class ControlVerb
    {
        /// <summary>
        /// args[0] is the verb and args[1] names the control; each later argument is "name=value".
        /// It returns 2 on the first bad argument, and otherwise 0 once the window has been closed.
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Host.exe control <DateTimePicker|MonthView|Slider|DocumentViewer> [\"Property name=value\" ...]");
                return 2;
            }
            // The type is looked up by name in the assembly that holds GalraTia.Slider, so
            // "Slider" becomes "GalraTia.Slider". A type found there that doesn't implement
            // IAimmsNetObject is refused like an unknown name.
            Type type = typeof(GalraTia.Slider).Assembly.GetType("GalraTia." + args[1]);
            if (type == null || !typeof(IAimmsNetObject).IsAssignableFrom(type))
            {
                Console.Error.WriteLine("unknown control: " + args[1]);
                return 2;
            }
            // Activator needs a public parameterless constructor, and the cast to Control throws
            // if the type isn't a Windows Forms control.
            Control control = (Control)Activator.CreateInstance(type);
            IAimmsNetObject netObject = (IAimmsNetObject)control;

            HostContainer container = new HostContainer();
            container.Report += line => Console.WriteLine(line);
            // The property tree is built in this container before any argument is applied, because
            // every name lookup below goes through the container.
            netObject.CreatePropertyTree(container);

            for (int i = 2; i < args.Length; i++)
            {
                // The argument is split at its first '=', so a value may itself hold '='. Because
                // equals must be above 0, both "=5" and an argument with no '=' are reported as
                // unknown properties.
                int equals = args[i].IndexOf('=');
                HostProperty property = equals > 0 ? container[args[i].Substring(0, equals)] : null;
                if (property == null)
                {
                    Console.Error.WriteLine("unknown property: " + args[i]);
                    return 2;
                }
                // With "Min value=3", the name is "Min value" and the text "3" goes through Parse
                // for the property's type.
                property.Set(Parse(property, args[i].Substring(equals + 1)));
            }

            // Every main category is checked only after all values are set. A failed check is
            // printed but doesn't stop the run.
            foreach (int category in container.MainCategories)
            {
                int location, multiplicity;
                string message;
                if (!netObject.CheckProperties(category, out location, out multiplicity, out message))
                    Console.WriteLine("CheckProperties " + category + ": property " + location + ": " + message);
            }
            try
            {
                // A failure here is printed, and the control is still shown afterwards.
                container.NotifyNewData(netObject, 0);
            }
            catch (Exception e)
            {
                Console.WriteLine("NotifyNewData: " + e.GetType().Name + ": " + e.Message);
            }

            int width, height;
            // The size the control answers for 300 by 200 becomes both the control's size and the
            // form's client size, so the control fills the form.
            netObject.PreferredSize(300, 200, out width, out height);
            control.Size = new Size(width, height);
            Form form = new Form();
            form.Text = args[1];
            form.ClientSize = control.Size;
            form.Controls.Add(control);
            // Blocks until the form is closed.
            Application.Run(form);
            return 0;
        }

        // Dates are given as yyyy-MM-dd, numbers as integers; anything else is passed on as text.
        static object Parse(HostProperty property, string text)
        {
            // Any property that isn't a simple one takes the raw text.
            HostSimpleProperty simple = property as HostSimpleProperty;
            DateTime date;
            int number;
            if (simple == null)
                return text;
            // Only text in exactly the four-digit year, month, day form becomes a DateTime; any
            // other text falls through and ends as text.
            if ((simple.Type == PropertyValueType.PropertyValue_Identifier || simple.Type == PropertyValueType.ValueTypeDATE)
                && DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            // "12" becomes the int 12 for the integer, boolean and element types; "true" fails
            // int.TryParse and stays text.
            if ((simple.Type == PropertyValueType.ValueTypeINTEGER || simple.Type == PropertyValueType.PROPERTY_INTEGER
                || simple.Type == PropertyValueType.PROPERTY_BOOLEAN || simple.Type == PropertyValueType.ValueTypeELEMENT)
                && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            return text;
        }
    }
}
