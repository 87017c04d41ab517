/*
 * Supplies the product name, version, web addresses and day limits to the shared licensing code,
 * and drives the license window around a main WPF window. licenseCheck asks UICommon for the
 * status and, when it fails, disables the main window and opens WindowLic through OnMenu_License.
 * When that window closes, wlLicenseClosed checks again and either re-enables the main window or
 * closes it. OnMenu_License saves the main window's Topmost so that ReturnToMainWindow can restore
 * it.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Diagnostics;

using ElraRel;

namespace ObdeDex
{
    public class ManageUILicense : IManageUI
    {
        public static string currentVersion = "2.20";
        public static string shortProductName = "OtoCopy";
        public static string MAX_DIFF_DATE_DEFAULT = "1";

        public string getCurrentVersion()
        {
            return currentVersion;
        }

        public string getShortProductName()
        {
            return shortProductName;
        }

        public string getURL_SITE()
        {
            return "http://www.vendor.example";
        }

        public string getURL_PURCHASE()
        {
            return "http://www.vendor.example/otocopy.php#license";
        }
        public string getURL_PURCHASE_C()
        {
            return getURL_PURCHASE();
            
        }
        public string getURL_CHECKLICENSE()
        {
            return "http://www.vendor.example/otocopy/chklicotocopy.php?action=chklic";
        }

        /// <summary>
        /// Appends currentVersion, so the query ends with version=2.20 while that field is
        /// unchanged.
        /// </summary>
        public string getURL_HELP()
        {
            string url = "http://www.vendor.example/notocopy_help2.php?q=presentation&version=" + currentVersion;
            
            return url;
        }

        public string getRegistrationUri(String action)
        {
            return "http://www.vendor.example/newVersionOtoCopy.php?action=" + action;
        }

        public int getNBDAYSALLOWED()
        {
            return 31;
        }

        public int getNBDAYSBEFOREREINST()
        {
            return 8 ; /* NumberOfDaysBeforeReinstanciation */
        }

        public ManageUILicense()
        {
        }

        /// <summary>
        /// Held as dynamic, so IsEnabled, Topmost and Close bind at run time. The parameterless
        /// constructor leaves this null, and the methods that touch the window then fail when
        /// binding.
        /// </summary>
        dynamic mainWindow = null;
        public ManageUILicense(Window window)
        {
            mainWindow = window;
        }

        public bool licenseStatus()
        {
            return UICommon.licenseStatus(this);
        }

        /// <summary>
        /// Set only in OnMenu_License. When reached through licenseCheck, Topmost was already set
        /// to false, so false is what gets saved and later restored.
        /// </summary>
        bool lastTopmost ; // to manage license

        
        public void ReturnToMainWindow()
        {
            // The window is re-enabled and its saved Topmost restored only when the status check
            // passes; otherwise it stays disabled.
            if (UICommon.licenseStatus(this))
            {
                Debug.WriteLine("LICENSE VALID or DEMO");
                mainWindow.IsEnabled = true;
                mainWindow.Topmost = lastTopmost;
            }
            
            Debug.WriteLine("ReturnToMainWindow()");
        }

        public void OnMenu_License()
        {
            lastTopmost = mainWindow.Topmost;
            
            mainWindow.Topmost = false;
            mainWindow.IsEnabled = false;
            // Shown with Show, not as a dialog, so this method returns at once and the outcome is
            // handled in wlLicenseClosed.
            WindowLic windowLic = new WindowLic(this, ManageUILicense.shortProductName);
            windowLic.Closed += wlLicenseClosed;
            windowLic.Topmost = true;
            windowLic.Show();
            
            Debug.WriteLine("OnMenu_License()");
        }

        private void wlLicenseClosed(object sender, EventArgs e)
        {
            bool status = UICommon.licenseStatus(this);
            Debug.WriteLine("licenseCheck() = " + status);
            if (!status)
            {
                // A status still failing after the license window closes closes the main window
                // instead of leaving it disabled.
                mainWindow.Close();
            }
            else
            {
                // Topmost is not restored here; only ReturnToMainWindow does that.
                mainWindow.IsEnabled = true;
            }
        }

        public void licenseCheck()
        {
            bool status = UICommon.licenseStatus(this);
            Debug.WriteLine("licenseCheck() = " + status );
            if (!status)
            {
                mainWindow.Topmost = false;
                mainWindow.IsEnabled = false;
                OnMenu_License();
            }
        }

        public int getLicenseStatus()
        {
            return UICommon.getLicenseStatus(this);
        }

    }

}
