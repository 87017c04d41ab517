/*
 * Declares two callback contracts. One takes requests keyed by a configuration id string, plus
 * restart and reinitialise calls with no arguments. The other receives a ShareMemOtocopy state on
 * each notification, along with warning messages and a reinit completion signal.
 */
using System;

namespace ObdeDex
{
    public interface IManageUIShareMemoryDaemon
    {
        void modify_configuration(String id);
        void new_configuration(String id);
        void delete_configuration(String id);
        void start_ApplyHistory(String id);

        void restart_configurations();

        void reinit_otocopy();

    }

    public interface IManageUIShareMemoryOtoCopy
    {


        void FromDaemonUpdateNbFilesWaiting(ObdeDex.ShareMemOtocopy c);
        void FromDaemonStopConfiguration(ObdeDex.ShareMemOtocopy c);
        void FromDaemonPlugged(ObdeDex.ShareMemOtocopy c);
        void FromDaemonUnPlugged(ObdeDex.ShareMemOtocopy c);
        void FromDaemonStartConfiguration(ObdeDex.ShareMemOtocopy c);
        void warningMessage(String title, String message);
        void FromDaemonReinitOtoCopyDone();
    }


}
