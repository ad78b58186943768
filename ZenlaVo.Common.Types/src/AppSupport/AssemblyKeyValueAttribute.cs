/*
 * Assembly-level attribute pairing a key with a value; several can sit on one assembly, and
 * AssemblyInfoData.GetAssemblyValue reads them by key.
 */
using System;

namespace ZenlaVo.Common.Types.AppSupport
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public class AssemblyKeyValueAttribute : Attribute
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public AssemblyKeyValueAttribute(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
