/*
 * Maps a code and a date to another DateTime, with the available codes listed by GetAllCodes.
 */
using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IDateTimeService
    {
        DateTime GetDateTime(string code, DateTime dateTime);
        string FileName { get; set; }
        string GetFilterColumnName();
        string[] GetAllCodes();
    }
}
