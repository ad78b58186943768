/*
 * Login settings for a database, with Support flags that say which settings apply. Assigning
 * BBDDType adjusts those flags.
 */
namespace ZenlaVo.Common.Types.Providers {
    public class DatabaseUserAuthenticationData {
        private BBDDTypes bbddType;

        /// <summary>
        /// Flags are set directly here. BBDDType keeps the enum default, and its setter's switch
        /// has not run yet.
        /// </summary>
        public DatabaseUserAuthenticationData() {
            SupportServer = true;
            SupportPort = false;
            SupportDatabase = true;
            SupportIntegratedSecurity = true;
        }

        public BBDDTypes BBDDType {
            get {
                return bbddType;
            }
            set {
                // Each case sets only some flags and the others keep their previous values, so
                // setting Oracle and then SqlServer leaves SupportServer false. Unlisted types
                // change no flags, and SupportDatabase is never touched here.
                switch (value) {
                    case BBDDTypes.Oracle:
                        SupportServer = false;
                        SupportIntegratedSecurity = false;
                        break;

                    case BBDDTypes.PostGre:
                        SupportIntegratedSecurity = false;
                        SupportPort = true;
                        break;

                    case BBDDTypes.SqlServer:
                        SupportIntegratedSecurity = true;
                        SupportPort = false;
                        break;
                }
                bbddType = value;
            }
        }

        public bool SupportServer { get; set; }

        public bool SupportDatabase { get; set; }

        public bool SupportPort { get; set; }

        public bool SupportIntegratedSecurity { get; set; }

        public string Server { get; set; }

        public int Port { get; set; }

        public string Database { get; set; }

        public bool IntegratedSecurity { get; set; }

        public bool ReadOnly { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
