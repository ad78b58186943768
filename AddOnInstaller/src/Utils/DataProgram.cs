/*
 * Describes one installable program with its installer path and arguments. It can run that
 * installer as a child process and block until it exits, and it can check whether a list of
 * installed programs already holds it, matching by name prefix.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using System.Diagnostics;


namespace AddOnInstaller.Utils
{
    public class DataProgram
    {
        private string installer;

        public DataProgram()
        {
            Name = "";
            Description = "";
            Installer = "";            
            Parameters = "";
        }

        public DataProgram(string name, string description, string version, string installer, string parameters)
        {
            Name = name;
            Description = description;
            Installer = installer;            
            Parameters = parameters;
        }
        
        public string Name { get; set; }
        public string Description { get; set; }

        public string Installer { get => installer; set => installer = value; }
        public string Parameters { get; set; }

        public void InstallProgram(bool silent)
        {
            try
            {
                Process clienteExe = new Process();
                clienteExe.StartInfo.FileName = installer;
                // In silent mode "/VERYSILENT " goes before the configured arguments, so
                // Parameters "/DIR=x" gives "/VERYSILENT /DIR=x".
                if (silent)
                    clienteExe.StartInfo.Arguments = "/VERYSILENT " + Parameters;
                else
                    clienteExe.StartInfo.Arguments = Parameters;
                clienteExe.Start();
                // Blocks the calling thread until the installer process ends, so installers
                // started one after another never overlap.
                clienteExe.WaitForExit();
            }
            catch
            {
                // Any exception from starting or waiting is only reported here and not rethrown,
                // so callers cannot tell success from failure.
                MessageBox.Show("El instalador " + installer + " no existe o esta corrupto");
            }
        }

        public bool IsInstaled(List<InstalledPrograms> list)
        {
            // A match is any installed entry whose trimmed name starts with Name,
            // case-sensitively. Name "Foo" matches "Foo 2.1 (x64)", and an empty Name matches
            // every entry.
            if (list.Exists(uq => uq.Name.Trim().StartsWith(this.Name)))
                return true;
            return false;
        }
    }
}
