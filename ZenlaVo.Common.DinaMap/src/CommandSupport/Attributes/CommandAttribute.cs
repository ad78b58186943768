using System;

namespace ZenlaVo.Common.DinaMap.CommandSupport.Attributes
{
    /// <summary>
    /// Marks a command class with its numeric identifier and, optionally, the kind of command it is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(uint id)
            : this(id, CommandType.Execute)
        {
        }

        public CommandAttribute(uint id, CommandType commandType)
        {
            Id = id;
            CommandType = commandType;
        }

        public uint Id { get; private set; }

        public CommandType CommandType { get; private set; }
    }
}
