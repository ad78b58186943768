using System;
using System.IO;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinApp;
using ZenlaVo.Common.Xml;
using Xunit;

namespace Tests.DinaMapWinApp
{
    /// <summary>
    /// The limited configuration the start reads from the program's common data folder.
    /// </summary>
    public sealed class FunctionalLimitationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dinamap-limit-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void ALimitedConfigurationWhoseSignatureIsNotConfirmedLimitsTheProgram()
        {
            AppContainer container = Program.CreateContainer();
            // The common data folder is CommonApplicationData combined with the program's name: an
            // absolute name makes it the test folder.
            container.Resolve<IApp>().Name = dir;
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, Program.SignablePreferencesFileName);
            // Written and signed as Herramientas > Crear configuración limitada does; the
            // program's registered signing signs nothing, so the signature is not confirmed.
            new XmlSerialization().SerializeToFile(new SignablePreferences { FunctionalLimitation = true }, file);
            container.Resolve<IXmlSigning>().SignXmlDocument(file);

            Program.ReadFunctionalLimitation(container);

            Assert.True(container.Resolve<IPreferencesManager>().FunctionalLimitation);
        }

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
