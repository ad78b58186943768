/*
 * Static facade over one shared ITranslator. Initialize must be called before any other call has
 * an effect. Until then, or after Initialize(null), T(key) returns the key unchanged,
 * GetDictionaryFile returns null, the flags read as false and setting them is ignored, and all
 * other calls do nothing.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Globalization
{
    public static class Translator
    {
        private static ITranslator instance;

        /// <summary>
        /// Replaces the translator for every caller in the process. A later call overrides an
        /// earlier one.
        /// </summary>
        public static void Initialize(ITranslator instance)
        {
            Translator.instance = instance;
        }

        public static string T(string key)
        {
            if (instance != null) return instance.Translate(key);
            return key;

        }

        public static void AddNewEntry(string key)
        {
            if (instance != null) instance.AddNewEntry(key);
        }

        /// <summary>
        /// Unlike T(string), this overload returns nothing, so any translation can only happen
        /// inside the object passed in.
        /// </summary>
        public static void T(object obj)
        {
            if (instance != null) instance.Translate(obj);
        }

        public static string GetDictionaryFile()
        {
            if (instance != null)
            {
                return instance.GetDictionaryFile();
            }
            else
            {
                return null;
            }
        }

        public static void LoadDictionary()
        {
            if (instance != null) instance.LoadDictionary();
        }

        public static void SaveDictionary()
        {
            if (instance != null) instance.SaveDictionary();
        }

        public static void SaveDictionary(Stream stream)
        {
            if (instance != null) instance.SaveDictionary(stream);
        }


        public static bool AddNoFound
        {
            get { return instance != null && instance.AddNoFound; }
            set
            {
                if (instance != null)
                {
                    instance.AddNoFound = value;
                }
            }
        }
        
        public static bool Generating
        {
            get { return instance != null && instance.Generating; }
            set
            {
                if (instance != null)
                {
                    instance.Generating = value;
                }
            }
        }
    }
}
