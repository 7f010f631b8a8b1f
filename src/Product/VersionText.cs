/*
 * Collects version text for the running program from two sources. The constructor copies the
 * description, product version, company and, optionally, a prose block from the current process's
 * main module file version info into settable fields. Each Assembly property instead reads the
 * entry assembly's attributes afresh on every call. Fields start as empty strings, and callers can
 * overwrite them after construction.
 */
using System;
using System.Reflection;

namespace GalroRo.Interior.Product {
	/// <summary>
	/// Gets the version text information
	/// </summary>
	public class VersionText {

        private string m_strName = string.Empty;
        private string m_strVersion = string.Empty;
        private string m_strAuther = string.Empty;
        private string m_strProse = string.Empty;

        /// <summary>
        /// With bProse false the Prose field stays an empty string.
        /// </summary>
        public VersionText( bool bProse ) {
            FetchVersionInformation( bProse );
        }

        public string Name {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public string ModuleVersion {
            get { return m_strVersion; }
            set { m_strVersion = value; }
        }

        public string Auther {
            get { return m_strAuther; }
            set { m_strAuther = value; }
        }

        public string Prose {
            get { return m_strProse; }
            set { m_strProse = value; }
        }

        public string AssemblyTitle {
            get {
                // Only the first title attribute is used, and a missing or empty title falls back
                // to the entry assembly's code base file name without its extension.
                object[] aoAttributes = Assembly.GetEntryAssembly().GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );
                if (aoAttributes.Length > 0) {
                    AssemblyTitleAttribute oTitleAttribute = (AssemblyTitleAttribute)aoAttributes[0];
                    if (oTitleAttribute.Title != "") {
                        return oTitleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension( Assembly.GetEntryAssembly().CodeBase );
            }
        }

        public string AssemblyVersion {
            // Comes from the assembly name's version, not from the file version info that fills
            // ModuleVersion.
            get {  return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }

        public string AssemblyDescription {
            get {
                object[] atts = Assembly.GetEntryAssembly().GetCustomAttributes( typeof( AssemblyDescriptionAttribute ), false );
                if (atts.Length == 0) {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)atts[0]).Description;
            }
        }

        public string AssemblyProduct {
            get {
                object[] atts = Assembly.GetEntryAssembly().GetCustomAttributes( typeof( AssemblyProductAttribute ), false );
                if (atts.Length == 0) {
                    return "";
                }
                return ((AssemblyProductAttribute)atts[0]).Product;
            }
        }

        public string AssemblyCopyright {
            get {
                object[] atts = Assembly.GetEntryAssembly().GetCustomAttributes( typeof( AssemblyCopyrightAttribute ), false );
                if (atts.Length == 0) {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)atts[0]).Copyright;
            }
        }

        public string AssemblyCompany {
            get {
                object[] atts = Assembly.GetEntryAssembly().GetCustomAttributes( typeof( AssemblyCompanyAttribute ), false );
                if (atts.Length == 0) {
                    return "";
                }
                return ((AssemblyCompanyAttribute)atts[0]).Company;
            }
        }

        private void FetchVersionInformation( bool bProse ) {
            // Version details of the process's main module file, not of the entry assembly that
            // the Assembly properties read.
            System.Diagnostics.FileVersionInfo oVersionInfo = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo;

            m_strName = oVersionInfo.FileDescription;
            m_strVersion = oVersionInfo.ProductVersion;
            m_strAuther = oVersionInfo.CompanyName;

            if (bProse) {
                m_strProse = ( oVersionInfo.LegalCopyright ?? string.Empty ).Trim();
                if (m_strProse.Length > 0) {
                    m_strProse += "\n\n";
                }
                m_strProse += ( oVersionInfo.Comments ?? string.Empty ).Trim();
            }
        }
	}
}
