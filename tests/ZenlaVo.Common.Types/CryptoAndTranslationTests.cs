/*
 * Checks two shared services: encryption of stored values and message translation through a
 * process-wide translator. The crypto tests round-trip values, expect a wrong key to throw, and
 * expect CommonCryptoService to read values written with the parameterless StdCryptoService key as
 * well as its own. The translation test installs a dictionary-backed ITranslator and translates
 * the static messages of UndoRedoManager. It then restores both the translator and the message in
 * a finally block, because both are static state that other tests also see.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Globalization;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class CryptoTests
    {
        [Fact]
        public void PasswordRoundTrip()
        {
            var stored = Passwords.Encrypt("clave secreta ñ");
            // The stored form must differ from the plain text, so Encrypt cannot simply return its
            // input.
            Assert.NotEqual("clave secreta ñ", stored);
            Assert.Equal("clave secreta ñ", Passwords.Decrypt(stored));
            // A null password is stored as an empty string instead of throwing.
            Assert.Equal(string.Empty, Passwords.Encrypt(null));
        }

        [Fact]
        public void WrongKeyFailsAndCommonServiceFallsBackToTheOldKey()
        {
            var stored = new StdCryptoService("una").Encrypt("valor");
            // ThrowsAny accepts any CryptographicException subtype, so the test holds whichever
            // padding or format error the wrong key produces.
            Assert.ThrowsAny<CryptographicException>(() => new StdCryptoService("otra").Decrypt(stored));

            // Values written by the old component (default key of the user) still decrypt.
            var old = new StdCryptoService().Encrypt("antiguo");
            Assert.Equal("antiguo", new CommonCryptoService().Decrypt(old));
            var common = new CommonCryptoService();
            // CommonCryptoService must also read back what it writes itself, not only values
            // written with the older key.
            Assert.Equal("nuevo", common.Decrypt(common.Encrypt("nuevo")));
        }
    }

    public class TranslationTests
    {
        /// <summary>
        /// Answers Translate(key) from Entries and otherwise returns the key itself; every other
        /// member does nothing, so the test controls exactly one translation.
        /// </summary>
        private class DictionaryTranslator : ITranslator
        {
            public readonly Dictionary<string, string> Entries = new Dictionary<string, string>();
            public string Translate(string key) { string t; return Entries.TryGetValue(key, out t) ? t : key; }
            public void Translate(object obj) { }
            public void AddNewEntry(string key) { }
            public bool AddNoFound { get; set; }
            public bool Generating { get; set; }
            public bool NewEntries { get { return false; } }
            public string GetDictionaryFile() { return null; }
            public void LoadDictionary() { }
            public void SaveDictionary() { }
            public void SaveDictionary(Stream stream) { }
        }

        [Fact]
        public void TranslatorTranslatesTheMessagesOfAClass()
        {
            string original = UndoRedoManager.MSG_CommandInitiated;
            var translator = new DictionaryTranslator();
            translator.Entries[original] = "Operation not allowed while an edit command is open";
            try
            {
                Translator.Initialize(translator);
                // Rewrites the message fields of UndoRedoManager through the installed translator,
                // so the static field itself changes.
                Helpers.TranslateMessages<UndoRedoManager>();
                Assert.Equal("Operation not allowed while an edit command is open", UndoRedoManager.MSG_CommandInitiated);
                // There is no entry for this text, so the translator returns it unchanged.
                Assert.Equal("Sí", Helpers.Translate("Sí"));
            }
            finally
            {
                // Both the translator and the message field are static, so without this reset they
                // would carry into other tests.
                Translator.Initialize(null);
                UndoRedoManager.MSG_CommandInitiated = original;
            }
            // After Initialize(null), T falls back to returning the key as given.
            Assert.Equal("x", Translator.T("x"));
        }
    }
}
