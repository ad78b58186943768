/*
 * Round-trip tests of XmlSerializationFactory using WebProxyPreferences. One test saves to a
 * temporary file, checks the text and reads it back. One clones with the type inferred. One clones
 * through object and checks that the copy keeps its runtime type.
 */
using System;
using System.IO;
using Xunit;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.Xml;

namespace Tests.Xml
{
    public class XmlSerializationTests
    {
        [Fact]
        public void PreferencesSavedToFileReadBack()
        {
            IXmlSerialization xml = new XmlSerializationFactory().CreateXmlSerialization();
            // A GUID in the name keeps runs from sharing a file; it is deleted in the finally
            // block.
            string file = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".config");
            var prefs = new WebProxyPreferences { Address = "proxy.local", Port = 3128, UseSystemProxy = false, BypassList = new[] { "intranet" } };
            try
            {
                xml.SerializeToFile(prefs, file);
                // Checks the written XML text itself, not only the values read back.
                Assert.Contains("<Proxy", File.ReadAllText(file));
                WebProxyPreferences back = xml.DeserializeFromFile<WebProxyPreferences>(file);
                Assert.Equal("proxy.local", back.Address);
                Assert.Equal(3128, back.Port);
                Assert.False(back.UseSystemProxy);
                Assert.Equal(new[] { "intranet" }, back.BypassList);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CloneThroughStringKeepsValues()
        {
            // Only the two properties that were set are compared.
            var clone = new XmlSerializationFactory().Clone(new WebProxyPreferences { User = "ana", Port = 8080 });
            Assert.Equal("ana", clone.User);
            Assert.Equal(8080, clone.Port);
        }

        [Fact]
        public void CloneAsBaseTypeKeepsTheObjectsOwnType()
        {
            // Asked for as object, the clone must still come back as WebProxyPreferences with its
            // values.
            object clone = new XmlSerializationFactory().Clone<object>(new WebProxyPreferences { User = "ana", Port = 8080 });
            var prefs = Assert.IsType<WebProxyPreferences>(clone);
            Assert.Equal("ana", prefs.User);
            Assert.Equal(8080, prefs.Port);
        }
    }
}
