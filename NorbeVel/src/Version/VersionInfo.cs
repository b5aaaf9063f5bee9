using System;
using System.IO;
using System.Reflection;

namespace NorbeVel.Version
{
    /// <summary>
    /// What the About window shows of this build, read from the built assembly.
    /// </summary>
    public static class VersionInfo
    {
        private static readonly Assembly Program = typeof(VersionInfo).Assembly;

        public static int Revision => Program.GetName().Version.Revision;

        /// <summary>
        /// No version-control keywords are filled in at build, so a build never claims local
        /// changes.
        /// </summary>
        public static bool LocalChanges => false;

        /// <summary>
        /// With no version-control date filled in, the version's date is the build's.
        /// </summary>
        public static DateTime SvnDate => BuildDate;

        public static DateTime BuildDate => File.GetLastWriteTime(Program.Location);
    }
}
