/*
 * Defines choosing one connection from a string array, with the choice returned as a string.
 */
using System;

namespace ZenlaVo.Common.Types.Sources
{
    public interface ISelectConnectionFile
    {
        string SelectConnection(String[] connections);
    }
}
