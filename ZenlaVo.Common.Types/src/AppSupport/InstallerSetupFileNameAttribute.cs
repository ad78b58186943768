/*
 * Key-value assembly attribute with the fixed key "SetupFileName", looked up by
 * AssemblyInfoData.GetAssemblyValue.
 */
namespace ZenlaVo.Common.Types.AppSupport
{
    public class InstallerSetupFileNameAttribute : AssemblyKeyValueAttribute
    {
        public const string Name = "SetupFileName";
        public InstallerSetupFileNameAttribute(string value)
            : base(Name, value)
        {
        }
    }
}
