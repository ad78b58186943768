/*
 * Root object for the XML configuration, holding a message and the list of installable programs,
 * both non-null after construction.
 */
using System;
using System.Collections.Generic;

namespace AddOnInstaller.Utils
{
    public class AppConfig
    {        
        public AppConfig()
        {
            Message = "";
            List = new List<DataProgram>();
        }

        public String Message { get; set; }
        public List<DataProgram> List { get; set; }
    }
}
