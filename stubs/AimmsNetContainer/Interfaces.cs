// Stands in for the host program's AimmsNetContainer interfaces: only the members the controls use.
using System;

namespace AimmsNetContainer
{
    public enum PropertyValueType
    {
        PropertyValue_String,
        PropertyValue_Keywords,
        PropertyValue_Identifier,
        PropertyValue_Font,
        ValueTypeSTRING,
        ValueTypeINTEGER,
        ValueTypeELEMENT,
        ValueTypeDATE,
        PROPERTY_KEYWORD,
        PROPERTY_INTEGER,
        PROPERTY_BOOLEAN
    }

    public interface IAimmsNetObject
    {
        int BackGroundColorID { get; }
        int Characteristics { get; }
        bool CheckProperties(int TabID, out int Location, out int multiplicity, out string errMessage);
        void CreatePropertyTree(IAimmsNetContainer container);
        void DetachNotify();
        bool IsUserSwitchPropertyInvisible(int propId, int index);
        void NotifyNewData(int onlyDataChange);
        void PreferredSize(int inputSizeX, int inputSizeY, out int preferredSizeX, out int preferredSizeY);
    }

    public interface IAimmsNetContainer
    {
        IAimmsNetPropertyCategory AddMainCategory(int id, string name);
        int BackgroundColor { get; }
        void NotifyKeyPress(int key, int shiftFlag);
        void NotifyObjectDataChange();
    }

    public interface IAimmsNetPropertyCategory
    {
        IAimmsNetSimpleProperty AddSimpleProperty(int id, string name, PropertyValueType type, int flag);
        IAimmsNetPropertyCategory AddSubCategory(int id, string name, int flag1, int flag2);
        IAimmsNetDataProperty AddDataProperty(int id, string name, int flag);
        void LinkToSwitchProperty(int switchPropId, int[] positions);
    }

    public interface IAimmsNetSimpleProperty
    {
        bool Optional { set; }
        void SetKeywords(string[] keywords);
        void SetDefault(object value);
        void SetBounds(object lower, object upper);
        void LinkToSwitchProperty(int switchPropId, int[] positions);
        bool IsChanged(int index);
        bool IsSpecified(int index);
        bool Updatable(int index);
        object ValueOrDefault(int index);
        object get_Value(int index);
        void put_Value(int index, object value);
    }

    public interface IAimmsNetDataProperty
    {
        bool Optional { set; }
        void SetAllowedDimensions(int dim1, int dim2, int dim3);
        void SetAllowedValueTypes(int type1, int type2);
        bool IsSpecified(int index);
        bool Run(int procedure, int flag, int[] args, bool wait);
    }
}
