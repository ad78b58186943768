/*
 * Holds a named data type with five flags that are set only by the six-argument constructor and
 * read through get-only properties, so an instance cannot change after it is built.
 */
namespace Bratetia.Db_DataManager
{
    public class DataType
    {
        public DataType()
        {
        }
        public DataType(string Name, bool Precision, bool Nulleable,bool Scale, bool Size, bool DefaultValue)
        {
            name = Name;
            precision = Precision;
            nulleable = Nulleable;
            scale = Scale;
            size = Size;
            defaultValue = DefaultValue;
        }
        /// <summary>
        /// Backing fields for the read-only properties below; the parameterless constructor leaves
        /// them at null and false.
        /// </summary>
        private string name;
        private bool precision;
        private bool defaultValue;
        private bool nulleable;
        private bool scale;
        private bool size;
        public string Name
        {
            get { return name; }
        }
        public bool Precision
        {
            get { return precision; }
        }
        public bool DefaultValue
        {
            get { return defaultValue; }
        }
        public bool Nulleable
        {
            get { return nulleable; }
        }
        public bool Scale
        {
            get { return scale; }
        }
        public bool Size
        {
            get {return size; }
        }
        /// <summary>
        /// Returns the stored name, so a DataType shown as text displays as its name.
        /// </summary>
        public override string ToString()
        {
            return name.ToString();
        }
    }
}
