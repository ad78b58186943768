using System;
using System.Data;

namespace Bratetia.Data
{
    /// <summary>What the security manager reads through the data dispatcher.</summary>
    public interface ISecurityManagerDataDispatcher
    {
        DataSet DataByOid(long[] layerAliasForExtracting, long[] oids, DateTime date);
    }

    /// <summary>The security manager as user-defined security sees it.</summary>
    public interface ISecurityManagerUserDefinedSecurity
    {
    }

    /// <summary>Security rules a client assembly adds (its class named UserDefinedSecurity).</summary>
    public interface IUserDefinedSecurity
    {
        /// <summary>True when the scope given is denied to the user.</summary>
        bool MunicipioDenegado(string[] scopeType, int[] scopeValues);
    }
}
