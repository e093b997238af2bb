namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model
{
    using System;
    using System.Linq;

    /// <summary>
    /// Represents an application version class.
    /// </summary>
    internal class AppVersion : IComparable
    {
        /// <summary>
        /// Define a readonly m_version of type System.Version
        /// </summary>
        private readonly Version m_version;

        /// <summary>
        /// Define a readonly m_tail of type string
        /// </summary>
        private readonly string m_tail = string.Empty;

        /// <summary>
        /// Calculate hash code.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the raw version string, while Equals compares the parsed parts; values that
            // parse equal but are written differently, such as "1.0" and "1.00", get different
            // hashes.
            return this.Version.GetHashCode();
        }

        /// <summary>
        /// Check equal.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>True if equals.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }

            AppVersion appVersion = (AppVersion)obj;
            // Equal only when both the parsed version and the tail match, for example "1.2.3.beta"
            // against "1.2.3.beta".
            return m_version.Equals(appVersion.m_version) && m_tail == appVersion.m_tail;
        }

        /// <summary>
        /// Gets string version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppVersion"/> class.
        /// </summary>
        /// <param name="version">Application version.</param>
        public AppVersion(string version)
        {
            this.Version = version;
            if (System.Version.TryParse(version, out this.m_version))
            {
                return;
            }

            Version v;
            // A string with exactly three dots whose first three parts parse, such as
            // "1.2.3.beta", keeps 1.2.3 and sorts after every numeric 1.2.3.x.
            if (version.Count(c => c == '.') == 3
                && System.Version.TryParse(version.Substring(0, version.LastIndexOf('.')), out v))
            {
                this.m_version = new Version(v.Major, v.Minor, v.Build, int.MaxValue);
                // The tail keeps its leading dot, so "1.2.3.beta" stores ".beta" and ties are
                // broken by ordinal-culture string comparison of the tails.
                this.m_tail = version.Substring(version.LastIndexOf('.'));
            }
            else
            {
                // Any other unparsable string sorts after all parsed versions, and such strings
                // are ordered among themselves by their full text.
                this.m_version = new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);
                this.m_tail = version;
            }
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates
        /// whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // A non-null version sorts after null.
                return 1;
            }

            AppVersion objAppVersion = obj as AppVersion;
            if (objAppVersion == null)
            {
                throw new ArgumentException("Object is not a AppVersion");
            }

            int rc = this.m_version.CompareTo(objAppVersion.m_version);
            if (rc == 0)
            {
                return this.m_tail.CompareTo(objAppVersion.m_tail);
            }
            else
            {
                return rc;
            }
        }
    }
}
