/*
 * Reads and writes key-value settings in an INI file through the Windows GetPrivateProfileString
 * and WritePrivateProfileString calls. The constructor places the file in a config folder under
 * the plug-in path held by the global instance, and creates that folder. When no section is given,
 * the executing assembly's name serves as the section. Failures are shown in a message box instead
 * of being thrown, and a failed Read returns an empty string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;


namespace MibeTo
{
    /// <summary>
    /// Wraps the kernel32 private-profile API; names are placed in this plugin's config folder.
    /// </summary>
    class IniFile
    {
        string Path;
        string EXE = Assembly.GetExecutingAssembly().GetName().Name;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        public IniFile(string IniPath)
        {
            try
            {
                string tf = MibeTo.Global.global.Instance.m_sPluginPath + @"\config\";
                System.IO.Directory.CreateDirectory(tf);
                Path = new FileInfo(tf + IniPath).FullName;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/Path: " + e.ToString());
            }
        }

        public string Read(string Key, string Section = null)
        {
            try
            {
                var RetVal = new StringBuilder(255);
                // Values are cut to 254 characters, because the 255-character buffer includes the
                // terminator; a missing key gives the empty default.
                GetPrivateProfileString(Section ?? EXE, Key, "", RetVal, 255, Path);
                return RetVal.ToString();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/Read: " + e.ToString());
                return "";
            }
        }

        public void Write(string Key, string Value, string Section = null)
        {
            try
            {
                WritePrivateProfileString(Section ?? EXE, Key, Value, Path);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/Write: " + e.ToString());
            }
        }

        public bool KeyExists(string Key, string Section = null)
        {
            // A key whose value is empty counts as absent, since only the length of the read value
            // is tested.
            return Read(Key, Section).Length > 0;
        }

        public void shutdown()
        {
            Trace.WriteLine("Inifile::shutdown() called. " + Path);
        }
    }
}
