/*
 * Key-based translator over a dictionary that is loaded from and saved to a file or a stream;
 * Translate(object) works on a whole object rather than on one key.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Globalization
{
    public interface ITranslator
    {
        string Translate(string key);
        void Translate(object obj);
        void AddNewEntry(string key);
        bool AddNoFound { get; set; }
        bool Generating { get; set; }
        bool NewEntries { get; }
        string GetDictionaryFile();
        void LoadDictionary();
        void SaveDictionary();
        void SaveDictionary(Stream stream);
    }
}
