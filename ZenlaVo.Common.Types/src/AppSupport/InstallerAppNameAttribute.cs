/*
 * Key-value assembly attribute fixed to the key "AppName", readable through
 * GetAssemblyValue(InstallerAppNameAttribute.Name).
 */
namespace ZenlaVo.Common.Types.AppSupport
{
    public class InstallerAppNameAttribute : AssemblyKeyValueAttribute
    {
        public const string Name = "AppName";
        public InstallerAppNameAttribute(string value) : base(Name, value)
        {
        }
    }
}
