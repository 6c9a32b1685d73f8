// Stands in for the host program: a plain in-memory container that keeps the properties a control declares,
// answers the control's reads, stores its writes and reports its writes, procedure runs and notifications.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AimmsNetContainer
{
    public class HostContainer : IAimmsNetContainer
    {
        private List<int> m_MainCategories = new List<int>();
        private List<HostProperty> m_Properties = new List<HostProperty>();

        // Receives a line for each write, procedure run and notification made by the control.
        public event Action<string> Report;

        // An opaque ARGB colour, as the controls take it.
        public int BackgroundColor { get { return Color.White.ToArgb(); } }

        public IList<int> MainCategories { get { return m_MainCategories; } }

        // The property declared under this name (surrounding blanks ignored), or null.
        public HostProperty this[string name]
        {
            get { return m_Properties.Find(p => p.Name.Trim() == name.Trim()); }
        }

        public IAimmsNetPropertyCategory AddMainCategory(int id, string name)
        {
            m_MainCategories.Add(id);
            return new HostCategory(this);
        }

        // Refreshes the control; afterwards no property counts as changed until it is set again.
        public void NotifyNewData(IAimmsNetObject control, int onlyDataChange)
        {
            control.NotifyNewData(onlyDataChange);
            foreach (HostProperty property in m_Properties)
                property.Changed = false;
        }

        public void NotifyKeyPress(int key, int shiftFlag)
        {
            Tell("NotifyKeyPress " + key + " " + shiftFlag);
        }

        public void NotifyObjectDataChange()
        {
            Tell("NotifyObjectDataChange");
        }

        internal void Tell(string line)
        {
            if (Report != null)
                Report(line);
        }

        internal T Add<T>(T property) where T : HostProperty
        {
            property.Container = this;
            m_Properties.Add(property);
            return property;
        }
    }

    public class HostCategory : IAimmsNetPropertyCategory
    {
        private HostContainer m_Container;

        internal HostCategory(HostContainer container)
        {
            m_Container = container;
        }

        public IAimmsNetSimpleProperty AddSimpleProperty(int id, string name, PropertyValueType type, int flag)
        {
            return m_Container.Add(new HostSimpleProperty(id, name, type));
        }

        public IAimmsNetPropertyCategory AddSubCategory(int id, string name, int flag1, int flag2)
        {
            return this;
        }

        public IAimmsNetDataProperty AddDataProperty(int id, string name, int flag)
        {
            return m_Container.Add(new HostDataProperty(id, name));
        }

        // Switches only decide what the host's property dialog shows.
        public void LinkToSwitchProperty(int switchPropId, int[] positions)
        {
        }
    }

    public abstract class HostProperty
    {
        protected HostProperty(int id, string name)
        {
            Id = id;
            Name = name;
            Changed = true;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool Changed { get; set; }
        public HostContainer Container { get; internal set; }

        public bool Optional { set { } }

        // Gives the property a value (a simple property) or binds a procedure (a data property), as the host's user does.
        public abstract void Set(object value);
    }

    public class HostSimpleProperty : HostProperty, IAimmsNetSimpleProperty
    {
        private object m_Value;
        private object m_Default;
        private string[] m_Keywords = new string[0];

        public HostSimpleProperty(int id, string name, PropertyValueType type)
            : base(id, name)
        {
            Type = type;
            IsUpdatable = true;
        }

        public PropertyValueType Type { get; private set; }
        public bool IsUpdatable { get; set; }

        public override void Set(object value)
        {
            m_Value = value;
            Changed = true;
        }

        public void SetKeywords(string[] keywords)
        {
            m_Keywords = keywords;
        }

        public void SetDefault(object value)
        {
            m_Default = value;
        }

        public void SetBounds(object lower, object upper)
        {
        }

        public void LinkToSwitchProperty(int switchPropId, int[] positions)
        {
        }

        public bool IsChanged(int index)
        {
            return Changed;
        }

        public bool IsSpecified(int index)
        {
            return m_Value != null;
        }

        public bool Updatable(int index)
        {
            return IsUpdatable;
        }

        public object ValueOrDefault(int index)
        {
            return Represent(m_Value ?? m_Default);
        }

        public object get_Value(int index)
        {
            return Represent(m_Value);
        }

        public void put_Value(int index, object value)
        {
            m_Value = value;
            Changed = true;
            Container.Tell(Name.Trim() + " = " + (value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value)));
        }

        // Keyword and element properties are read as the 0-based index of their keyword; the others as given.
        private object Represent(object value)
        {
            if ((Type == PropertyValueType.PropertyValue_Keywords || Type == PropertyValueType.ValueTypeELEMENT) && value is string)
            {
                int index = Array.IndexOf(m_Keywords, (string)value);
                if (index >= 0)
                    return index;
            }
            return value;
        }
    }

    public class HostDataProperty : HostProperty, IAimmsNetDataProperty
    {
        public HostDataProperty(int id, string name)
            : base(id, name)
        {
        }

        // The name of the bound procedure, or null.
        public string Procedure { get; set; }

        public override void Set(object value)
        {
            Procedure = Convert.ToString(value);
            Changed = true;
        }

        public void SetAllowedDimensions(int dim1, int dim2, int dim3)
        {
        }

        public void SetAllowedValueTypes(int type1, int type2)
        {
        }

        public bool IsSpecified(int index)
        {
            return Procedure != null;
        }

        public bool Run(int procedure, int flag, int[] args, bool wait)
        {
            Container.Tell("Run " + Name + ": " + Procedure);
            return true;
        }
    }
}
