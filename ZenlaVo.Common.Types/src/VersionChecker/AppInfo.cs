/*
 * Plain holder for an application's name, version text and message.
 */
#region


#endregion

namespace ZenlaVo.Common.Types.VersionChecker {
    public class AppInfo {
        public string AppName { get; set; }
        public string AppVersion { get; set; }

        public string AppMessage { get; set; }
    }
}
