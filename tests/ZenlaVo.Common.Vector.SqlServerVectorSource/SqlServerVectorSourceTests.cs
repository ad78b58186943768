/*
 * Checks that a SQL Server source loaded from a connection file without a catalog asks its
 * authentication object for one, passing the server from the file's Data Source.
 */
using System;
using System.IO;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.SqlServerVectorSource;
using Xunit;

namespace Tests.SqlServerVectorSource
{
    public class SqlServerVectorSourceTests
    {
        /// <summary>
        /// Records what it was asked and returns false, so the source cannot go on.
        /// </summary>
        private class RefusingAuthentication : IDatabaseUserAuthentication
        {
            public DatabaseUserAuthenticationData Asked;

            public bool Authenticate(DatabaseUserAuthenticationData data)
            {
                Asked = data;
                return false;
            }
        }

        [Fact]
        public void AConnectionFileWithoutCatalogAsksTheSourcesAuthenticationForIt()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // No server listens on port 1 here, so reading the tables fails once the file is loaded.
            File.WriteAllText(file, "<DatabaseConnectionCfg><ConnectionString>Data Source=127.0.0.1,1;Integrated Security=true;Connect Timeout=2</ConnectionString></DatabaseConnectionCfg>");
            var authentication = new RefusingAuthentication();
            var source = new ZenlaVo.Common.Vector.SqlServerVectorSource.SqlServerVectorSource(null, authentication, null);
            // Connect Timeout=2 limits how long the failed read of the tables takes.
            Assert.ThrowsAny<Exception>(() => source.SourceUri = new Uri(file));

            Assert.False(source.OpenSource());
            // The server is taken from Data Source, with the port kept after the comma.
            Assert.Equal("127.0.0.1,1", authentication.Asked.Server);
            File.Delete(file);
        }
    }
}
