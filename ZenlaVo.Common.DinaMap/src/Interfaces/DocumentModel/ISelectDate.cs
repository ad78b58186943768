/*
 * SelectDate takes and returns a nullable DateTime, so null can pass either way.
 */
using System;
namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ISelectDate
    {
        DateTime? SelectDate(DateTime? date);
    }
}
