/*
 * Creates a control of type T, connects its property tree to a HostContainer and keeps every line
 * the container reports in Reports. Tests then set properties by name, push new data with Refresh,
 * and reach the control's non-public fields and methods through reflection. The Report handler is
 * attached before CreatePropertyTree and the constructor's Set, so lines raised while building and
 * first filling the properties are kept too.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AimmsNetContainer;

namespace Tests.GalraTia
{
    // A control created in the stand-in container, with the lines the container reports.
    class ControlFixture<T> where T : IAimmsNetObject, new()
    {
        public readonly T Control = new T();
        public readonly HostContainer Container = new HostContainer();
        public readonly List<string> Reports = new List<string>();

        public ControlFixture(params object[] nameValuePairs)
        {
            Container.Report += Reports.Add;
            Control.CreatePropertyTree(Container);
            Set(nameValuePairs);
        }

        public void Set(params object[] nameValuePairs)
        {
            // Arguments alternate name and value, so an even count is expected: name at i, value
            // at i + 1.
            for (int i = 0; i < nameValuePairs.Length; i += 2)
                Container[(string)nameValuePairs[i]].Set(nameValuePairs[i + 1]);
        }

        public void Refresh()
        {
            Container.NotifyNewData(Control, 0);
        }

        // The control's own child control, as its designer code names it.
        public TField Inner<TField>(string field)
        {
            return (TField)typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Control);
        }

        public void Invoke(string method, params object[] args)
        {
            typeof(T).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Control, args);
        }

        public string Check(int tab, out int location)
        {
            int multiplicity;
            string message;
            // Null when every check passes, otherwise the control's message; the multiplicity
            // output is dropped.
            return Control.CheckProperties(tab, out location, out multiplicity, out message) ? null : message;
        }
    }
}
