namespace Custom.PriorityEventService
{
    /// <summary>
    /// The payload of a typed event: one value of each basic kind, or any object in GenericData.
    /// </summary>
    public class CustomEventData
    {
        public string CustomStringData;
        public int CustomIntData;
        public float CustomFloatData;
        public bool CustomBoolData;
        public object GenericData;

        public CustomEventData() { }
        public CustomEventData(string data) { CustomStringData = data; }
        public CustomEventData(int data) { CustomIntData = data; }
        public CustomEventData(float data) { CustomFloatData = data; }
        public CustomEventData(bool data) { CustomBoolData = data; }
        public CustomEventData(object data) { GenericData = data; }
    }

    public enum CustomEventDataType
    {
        INT,
        BOOL,
        FLOAT,
        STRING
    }
}
