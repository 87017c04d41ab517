// Stand-in for the maker's licence and common-UI library, which cannot be had here. The licence
// always refuses: there is no key and no trial, and no date or setting lets anything pass. Help,
// the maker's site and purchase open their URL; checkUpdate asks the update URL for the current
// version and compares it with the running one.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace ElraRel
{
    public class InstallLicense
    {
        public class LicenseStatus
        {
            public const int EXPIRED = 2;
            public const int BROKEN = 3;
        }
    }

    /// <summary>
    /// The product's licence: no key is installed and none is accepted, no trial is granted.
    /// </summary>
    public class License : ILicense
    {
        public int status()
        {
            return InstallLicense.LicenseStatus.EXPIRED;
        }

        public string getlicense()
        {
            return "";
        }

        public int getnbDaysAllowed()
        {
            return 0;
        }

        public void setNbDaysDemo(int p)
        {
        }

        public void setNbDaysBeforeReinstall(int p)
        {
        }

        public int tryLicense(string code)
        {
            return InstallLicense.LicenseStatus.BROKEN;
        }
    }

    public static class UICommon
    {
        private static Dictionary<string, ILicense> licenses = new Dictionary<string, ILicense>();
        private static IManageUI lastManageUI;

        public static string applicationName { get; set; }

        public static void licenseInstall(IManageUI manageUI)
        {
            lastManageUI = manageUI;
            getLicense(manageUI);
        }

        internal static ILicense getLicense(IManageUI manageUI)
        {
            lock (licenses)
            {
                ILicense license;
                if (!licenses.TryGetValue(manageUI.getShortProductName(), out license))
                {
                    license = new License();
                    license.setNbDaysDemo(manageUI.getNBDAYSALLOWED());
                    license.setNbDaysBeforeReinstall(manageUI.getNBDAYSBEFOREREINST());
                    licenses[manageUI.getShortProductName()] = license;
                }
                return license;
            }
        }

        public static int getLicenseStatus(IManageUI manageUI)
        {
            return getLicense(manageUI).status();
        }

        /// <summary>
        /// True only for a valid licence or a running trial.
        /// </summary>
        public static bool licenseStatus(IManageUI manageUI)
        {
            int status = getLicenseStatus(manageUI);
            return status != InstallLicense.LicenseStatus.EXPIRED && status != InstallLicense.LicenseStatus.BROKEN;
        }

        internal static void openUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                Debug.WriteLine("UICommon.openUrl " + url + " " + e.Message);
            }
        }

        public static void OpenHelp(string application, string url, int delay)
        {
            Debug.WriteLine("OpenHelp " + application + " " + url + " " + delay);
            openUrl(url);
        }

        /// <summary>
        /// Opens the maker's site, as given by the installed product.
        /// </summary>
        public static void OpenBririTec()
        {
            if (lastManageUI != null)
                openUrl(lastManageUI.getURL_SITE());
        }

        public static void checkUpdate(string product, string urlUpdate, string downloadUri, string version)
        {
            WindowBox box = new WindowBox();
            try
            {
                string current;
                using (WebClient client = new WebClient())
                    current = client.DownloadString(urlUpdate).Trim();
                if (new Version(current) > new Version(version))
                {
                    box.messageBoxHtml(product, "La version " + current + " est disponible (version installée : " + version + ").", 2);
                    Button download = new Button();
                    download.Content = "Télécharger";
                    download.Click += (sender, e) => { openUrl(downloadUri); box.Close(); };
                    box.addButtonsOrOther(download, 30);
                }
                else
                    box.messageBoxHtml(product, "La version " + version + " est à jour.", 2);
            }
            catch (Exception e)
            {
                box.messageBoxHtml(product, "Impossible de vérifier les mises à jour : " + e.Message, 1);
            }
            box.Show();
        }
    }
}
