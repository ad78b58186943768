/*
 * Attribute taking one string argument, which its constructor discards.
 */
using System;
using System.Security;

namespace Indexing
{
    public class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {            
        }
    }
}
