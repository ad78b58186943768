// Stand-in for NSpring.Logging.Loggers.FileLogger (NSpring logging library, not served).
using System;
using System.IO;

namespace NSpring.Logging.Loggers
{
    /// <summary>
    /// Appends formatted lines to a file whose path may hold date tokens ({yyyy}, {mm}, {dd}),
    /// creating its folder. With file closing enabled the file is opened only while writing.
    /// With archiving enabled, a file that has reached MaximumFileSize bytes is moved to
    /// ArchiveDirectoryPath (default: its own folder) under a time-stamped name before writing.
    /// </summary>
    public class FileLogger : Logger
    {
        private readonly string pathPattern;
        private StreamWriter writer;
        private string writerPath;

        public FileLogger(string filePath, string outputPattern) : base(outputPattern)
        {
            pathPattern = filePath;
        }

        /// <summary>The file written now, date tokens filled in.</summary>
        public string FilePath
        {
            get { return Pattern.Fill(pathPattern, DateTime.Now, Level.None, ""); }
        }

        public bool IsFileClosingEnabled { get; set; }

        public bool IsArchivingEnabled { get; set; }

        public string ArchiveDirectoryPath { get; set; }

        /// <summary>Extension of archived files, without the dot; by default the file's own.</summary>
        public string ArchiveFileExtension { get; set; }

        public long MaximumFileSize { get; set; }

        protected override void Write(string[] lines)
        {
            string path = FilePath;
            if (writer != null && writerPath != path)
                CloseOutput();
            if (writer == null)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                Archive(path);
                writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                writerPath = path;
            }
            foreach (string line in lines)
                writer.WriteLine(line);
            writer.Flush();
            if (IsFileClosingEnabled || (IsArchivingEnabled && MaximumFileSize > 0 && writer.BaseStream.Length >= MaximumFileSize))
                CloseOutput();
        }

        protected override void CloseOutput()
        {
            if (writer == null) return;
            writer.Dispose();
            writer = null;
            writerPath = null;
        }

        private void Archive(string path)
        {
            if (!IsArchivingEnabled || MaximumFileSize <= 0) return;
            FileInfo file = new FileInfo(path);
            if (!file.Exists || file.Length < MaximumFileSize) return;

            string dir = string.IsNullOrEmpty(ArchiveDirectoryPath) ? file.DirectoryName : ArchiveDirectoryPath;
            Directory.CreateDirectory(dir);
            string ext = string.IsNullOrEmpty(ArchiveFileExtension) ? file.Extension : "." + ArchiveFileExtension.TrimStart('.');
            string name = Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string target = Path.Combine(dir, name + ext);
            for (int i = 1; File.Exists(target); i++)
                target = Path.Combine(dir, name + "_" + i + ext);
            file.MoveTo(target);
        }
    }
}
