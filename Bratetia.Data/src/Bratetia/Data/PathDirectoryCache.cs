using System.ComponentModel;

namespace Bratetia.Data
{
    /// <summary>
    /// Where and how the personal data cache is kept: its folder, whether it is used, its size in
    /// Kb and the days its data persist.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PathDirectoryCache
    {
        public string Path { get; set; } = "";
        public bool UsePersonalCache { get; set; }
        public int SizeKb { get; set; }
        public int PersistDays { get; set; }

        public override string ToString()
        {
            return Path;
        }
    }
}
