/*
 * Holds the settings of one data file in mutable fields: a name, a path, a file group and two
 * integer sizes. The constructors set the name and path, and optionally the group. Every other
 * field keeps its default until it is changed through the properties.
 */
namespace Bratetia.Db_DataManager
{
    public class SqlDatafile
    {
        private string name = "";
        private string filepath = "";
        /// <summary>
        /// Stays PRIMARY unless the three-argument constructor or the FileGroup setter replaces it.
        /// </summary>
        private string fileGroup = "PRIMARY";
        /// <summary>
        /// 3 * 1024 is 3072. The setters check no bounds, so zero or negative sizes are stored as
        /// given.
        /// </summary>
        private int size = 3 * 1024;
        private int fileGrowth = 1 * 1024;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        public string FilePath
        {
            get
            {
                return filepath;
            }
            set
            {
                this.filepath = value;
            }
        }

        public string FileGroup
        {
            get
            {
                return fileGroup;
            }
            set
            {
                this.fileGroup = value;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                this.size = value;
            }
        }

        public int FileGrowth
        {
            get
            {
                return fileGrowth;
            }
            set
            {
                this.fileGrowth = value;
            }
        }

        public SqlDatafile(string name, string filePath)
        {
            this.name = name;
            this.filepath = filePath;
        }

        /// <summary>
        /// Like the two-argument form, but it also replaces the PRIMARY default, storing even a
        /// null group unchanged.
        /// </summary>
        public SqlDatafile(string name, string filePath,string filegroup)
        {
            this.name = name;
            this.filepath = filePath;
            this.fileGroup = filegroup;

        }
    }
}
