using System;

namespace SYRALIX.App_Code
{
    /// <summary>
    /// One OPC item as shown by the OPC tree view's grid and its exports.
    /// </summary>
    public class GridOpcItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }
        public string Quality { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Access { get; set; }
        public string ItemName { get; set; }
    }
}
