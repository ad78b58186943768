/*
 * Declares two enums and IApp, a contract of settable application properties: names, paths,
 * AppType, Version, an untyped Icon, UserRole and Platform.
 */
using System;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public enum AppType
    {
        /// <summary>
        /// Numbering starts at 1, so Web is 2 and Console is 5, and a zero AppType matches no
        /// member.
        /// </summary>
        WinForms = 1,
        Web,
        WPF,
        SilverLight,
        Console
    }

    public enum AppUserRole
    {
        Unlimited = 0,
        Limited,
        Admin
    }

    public interface IApp
    {
        #region "Properties"
        String Name{get;set;}
        String Description{get;set;}
        String Title{get;set;}
        String Copyright{get;set;}
        String Company{get;set;}

        String BinPath { get; set; }
        AppType AppType{get;set;}

        Version Version{get;set;}
        Object Icon {get;set;}

        AppUserRole UserRole { get; set; } 

        String Platform { get; set;}
        #endregion "Properties"
    }
}
