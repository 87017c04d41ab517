/*
 * Declares what a UI host supplies: day limits, purchase, site, license-check and help URLs,
 * product name, version, per-action registration URIs and a way back to the main window.
 */
using System;

namespace ElraRel
{
    public interface IManageUI
    {
        int getNBDAYSALLOWED();
        int getNBDAYSBEFOREREINST();
        String getURL_PURCHASE_C();
        String getURL_PURCHASE();
        String getURL_SITE();
        void ReturnToMainWindow();
        String getURL_CHECKLICENSE();
        String getURL_HELP();
        String getShortProductName();
        String getCurrentVersion();
        String getRegistrationUri( string action );
    }
}
