using System;
using Microsoft.Win32;

namespace ElraRel {
    /// <summary>
    /// This class is a wrapper.<br/>
    /// It wrap the Microsoft registry manipulation classes wich are generalist (sub folder, values).<br/>
    /// This class simulates an INI file with a Folder and <name,value>.<br/>
    /// It store dynamic contextual preferences data.<br/>
    /// 
    /// </summary>
    public class UserPref {

        const string containerHKCU = "Software\\";
        const string containerHKLM = "SYSTEM\\CurrentControlSet\\Control\\";

        RegistryKey registry = null;

        /// <summary>
        /// Actually, a subfolder of the one retrieve by registry
        /// </summary>
        string defaultContainer;


        /// <summary>
        /// defaut parameter, HKEY_CURRENT_USER
        /// </summary>
        RegistryKey container = Registry.CurrentUser;


        /// <summary>
        /// Open folder (under a specific container that is not set by registry)
        /// </summary>
        /// <param name="folder"></param>
        public UserPref(string folder) {
            // Preferences live under HKEY_CURRENT_USER, as Software\ followed by the folder name.
            defaultContainer = containerHKCU;
            openContainer(folder);
        }


        /// <summary>
        /// by default, open prefs folder
        /// </summary>
        public UserPref() {
            defaultContainer = containerHKCU;
            // Opens Software\prefs under HKEY_CURRENT_USER.
            openContainer("prefs");
        }


        /// <summary>
        /// to manipulate HKEY_LOCAL_MACHINE using a sub folder
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="container"></param>
        public UserPref(String folder, RegistryKey container) {
            this.container = container;
            // The machine path under Control is always used, whatever root key is passed in.
            this.defaultContainer = UserPref.containerHKLM;
            this.openContainer(folder);
        }


        /// <summary>
        /// CreateSubKey opens the key if it exists and creates it otherwise. On false, registry is
        /// null and the get and set calls below cannot be used.
        /// </summary>
        public bool openContainer(String folder) {
            /*open it */
            registry = container.CreateSubKey(defaultContainer+folder) ;
            if (registry == null) {
                return false;
            }

            return true;
        }

        public string getValue(string name, string defautValue) {

            // An absent name gives null. Any stored type comes back as its ToString text.
            Object o = registry.GetValue(name);

            if (o != null) {
                return o.ToString();
            }

            return defautValue;
        }

        public string getValue(string name) {

            Object o = registry.GetValue(name);

            if (o != null) {
                return o.ToString();
            }

            return null;
        }


        public void setValue(string name,string value) {
            registry.SetValue(name, value);
            return;
        }

        public void setValue(string name, bool b) {
            // Stored as the text "True" or "False".
            setValue(name, b.ToString());
            return;
        }

        /// <summary>
        /// bool can not be store in registry
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool getValue(string name, bool b) {
            
            string s;
            s= getValue(name);

            if (s != null) {
                // Only the exact text "True" reads as true, so "true" or any other text gives
                // false. The default is used only when the value is absent.
                if (s.CompareTo("True") == 0) {
                    return true;
                }
                return false;
            }

            return b;            
        }
    }
}
