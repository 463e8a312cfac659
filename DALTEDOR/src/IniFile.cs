/*
 * Reads and writes keys in one INI file through the Windows profile functions in kernel32, with
 * the file's full path fixed by the constructor under the global plugin path. Sections default to
 * the running assembly's name, and deleting is done by writing a null value or a null key. Each
 * method catches exceptions and shows them in a message box instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;


namespace DALTEDOR
{
    class IniFile
    {
        string Path;
        string EXE = Assembly.GetExecutingAssembly().GetName().Name;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// Creates the target folder before the path is set; if anything fails, the error is shown
        /// and Path stays null.
        /// </summary>
        public IniFile(string IniPath = null)
        {
            try
            {
                 // This one relative path is redirected to the MibeTo plugin folder;
                 // every other name is placed in this plugin's config folder.
                 if (IniPath == "MibeTo\\daltedor.ini")
                  {
                      string sFolder = DALTEDOR.Global.global.Instance.m_sPluginPath;
                      // Replaces every "DALTEDOR" in the path, including any in parent folders.
                      sFolder = sFolder.Replace("DALTEDOR", "MibeTo");
                      System.IO.Directory.CreateDirectory(sFolder);
                      IniPath = sFolder + @"\config\" + "DALTEDOR.INI";
                      Path = new FileInfo(IniPath ?? EXE + ".ini").FullName;
                  }
                  else
                  {
                      string sFolder = DALTEDOR.Global.global.Instance.m_sPluginPath + @"\config\";
                      System.IO.Directory.CreateDirectory(sFolder);
                      IniPath = sFolder + IniPath;
                      Path = new FileInfo(IniPath ?? EXE + ".ini").FullName;
                  }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/Path: " + e.ToString());
            }
        }

        ~IniFile()
        {
            Trace.WriteLine("Inifile::~() called. " + Path);
        }

        public string Read(string Key, string Section = null)
        {
            try
            {
                // Values longer than the 255-character buffer come back truncated, and a missing
                // key gives the empty default.
                var RetVal = new StringBuilder(255);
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

        public void DeleteKey(string Key, string Section = null)
        {
            try
            {
                // A null value makes the profile API remove the key.
                Write(Key, null, Section ?? EXE);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/DeleteKey: " + e.ToString());
            }
        }

        public void DeleteSection(string Section = null)
        {
            try
            {
                // A null key makes the profile API remove the whole section.
                Write(null, null, Section ?? EXE);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/DeleteSection: " + e.ToString());
            }
        }

        public bool KeyExists(string Key, string Section = null)
        {
            try
            {
                // A key that exists with an empty value counts as absent.
                return Read(Key, Section).Length > 0;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Exception in IniFile/Keyexists: " + e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Only traces the file path; there is no handle to release.
        /// </summary>
        public void shutdown()
        {
            Trace.WriteLine("Inifile::shutdown() called. " + Path);
        }
    }
}
