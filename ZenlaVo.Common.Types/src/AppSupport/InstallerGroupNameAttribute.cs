/*
 * Key-value assembly attribute fixed to the key "GroupName", readable through
 * GetAssemblyValue(InstallerGroupNameAttribute.Name).
 */
namespace ZenlaVo.Common.Types.AppSupport
{
    public class InstallerGroupNameAttribute : AssemblyKeyValueAttribute
    {
        public const string Name = "GroupName";
        public InstallerGroupNameAttribute(string value) : base(Name, value)
        {
        }
    }
}
