// Stand-in for the Win32 security wrapper library (Microsoft.Win32.Security): a file's access
// list, of which only allowed entries are kept. Setting it grants what the entries allow: on
// Windows through the framework's FileSecurity, on Unix as permission bits (Mono.Posix).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Mono.Unix;

namespace Microsoft.Win32.Security
{
    [Flags]
    public enum SECURITY_INFORMATION : uint
    {
        OWNER_SECURITY_INFORMATION = 0x1,
        GROUP_SECURITY_INFORMATION = 0x2,
        DACL_SECURITY_INFORMATION = 0x4,
        SACL_SECURITY_INFORMATION = 0x8
    }

    [Flags]
    public enum AccessType : uint
    {
        GENERIC_ALL = 0x10000000,
        GENERIC_EXECUTE = 0x20000000,
        GENERIC_WRITE = 0x40000000,
        GENERIC_READ = 0x80000000
    }

    public class Sid
    {
        internal readonly WellKnownSidType Type;

        internal Sid(WellKnownSidType type)
        {
            Type = type;
        }
    }

    public class Sids
    {
        public static Sid World { get { return new Sid(WellKnownSidType.WorldSid); } }
    }

    public class Ace
    {
        internal readonly Sid Sid;
        internal readonly AccessType Access;

        protected Ace(Sid sid, AccessType access)
        {
            Sid = sid;
            Access = access;
        }
    }

    public class AceAccessAllowed : Ace
    {
        public AceAccessAllowed(Sid sid, AccessType access) : base(sid, access)
        {
        }
    }

    public class Dacl
    {
        internal readonly List<Ace> Aces = new List<Ace>();

        public void AddAce(Ace ace)
        {
            Aces.Add(ace);
        }
    }

    public class SecurityDescriptor
    {
        private Dacl dacl = new Dacl();

        public Dacl Dacl { get { return dacl; } }

        public static SecurityDescriptor GetFileSecurity(string fileName, SECURITY_INFORMATION info)
        {
            if (!File.Exists(fileName) && !Directory.Exists(fileName))
                throw new FileNotFoundException(fileName);
            // The file's current entries are not read: the descriptor starts with an empty access
            // list whatever info asks for, unlike the Win32 call, which returns the file's present
            // security.
            return new SecurityDescriptor();
        }

        public void SetDacl(Dacl dacl)
        {
            this.dacl = dacl;
        }

        public void SetFileSecurity(string fileName, SECURITY_INFORMATION info)
        {
            // Only the access list is applied, and owner, group and audit flags are ignored.
            // Entries are only added, never removed, whereas the Win32 call replaces the whole
            // list with the one given.
            if ((info & SECURITY_INFORMATION.DACL_SECURITY_INFORMATION) == 0)
                return;
            foreach (Ace ace in dacl.Aces)
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    AllowUnix(fileName, ace);
                else
                    AllowWindows(fileName, ace);
            }
        }

        private static void AllowUnix(string fileName, Ace ace)
        {
            // The entry's Sid is ignored here: allowed access is granted to user, group and other
            // alike.
            FileAccessPermissions bits = 0;
            if ((ace.Access & (AccessType.GENERIC_ALL | AccessType.GENERIC_READ)) != 0)
                bits |= FileAccessPermissions.UserRead | FileAccessPermissions.GroupRead | FileAccessPermissions.OtherRead;
            if ((ace.Access & (AccessType.GENERIC_ALL | AccessType.GENERIC_WRITE)) != 0)
                bits |= FileAccessPermissions.UserWrite | FileAccessPermissions.GroupWrite | FileAccessPermissions.OtherWrite;
            if ((ace.Access & (AccessType.GENERIC_ALL | AccessType.GENERIC_EXECUTE)) != 0 && Directory.Exists(fileName))
                bits |= FileAccessPermissions.UserExecute | FileAccessPermissions.GroupExecute | FileAccessPermissions.OtherExecute;
            UnixFileSystemInfo info = UnixFileSystemInfo.GetFileSystemEntry(fileName);
            info.FileAccessPermissions |= bits;
        }

        private static void AllowWindows(string fileName, Ace ace)
        {
            FileSystemRights rights = 0;
            if ((ace.Access & AccessType.GENERIC_ALL) != 0)
                rights = FileSystemRights.FullControl;
            if ((ace.Access & AccessType.GENERIC_READ) != 0)
                rights |= FileSystemRights.Read;
            if ((ace.Access & AccessType.GENERIC_WRITE) != 0)
                rights |= FileSystemRights.Write;
            if ((ace.Access & AccessType.GENERIC_EXECUTE) != 0)
                rights |= FileSystemRights.ExecuteFile;
            FileSecurity security = File.GetAccessControl(fileName);
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(ace.Sid.Type, null), rights, AccessControlType.Allow));
            File.SetAccessControl(fileName, security);
        }
    }
}
