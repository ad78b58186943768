/*
 * Assigns SRIDs to a set of files, with a sharedSRID choice.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IAssignSRIDService
    {
        void AssignSRID(IEnumerable<string> files, bool sharedSRID);
    }
}
