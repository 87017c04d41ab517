/*
 * Declares license status, allowed days, demo and reinstall periods, and code checks.
 */
namespace ElraRel
{
    public interface ILicense
    {
        int status();
        string getlicense();
        int getnbDaysAllowed();
        void setNbDaysDemo( int p );
        void setNbDaysBeforeReinstall( int p );
        int tryLicense( string code );
    }
}
