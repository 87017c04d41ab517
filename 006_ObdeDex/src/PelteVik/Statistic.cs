/*
 * Plain per-configuration record of how many history entries were saved and applied, split into
 * renames, deletions and copies, with a status that starts at NOTHING_TODO and the dates of the
 * last synchronization, save and error.
 */
using System;
using Finisar.SQLite;
using ObdeDex;
using ElraRel;
using BravaTec;
using SyvoZa;

namespace PelteVik
{
    public class Statistic
    {
        public int id = 0;
        public DateTime date = new DateTime(1970, 1, 1,0,0,0);
        public string id_configuration = "";
        public int save_history_to_rename = 0;
        public int save_history_to_delete = 0;
        public int save_history_to_copy = 0;

        public int apply_history_to_rename = 0;
        public int apply_history_to_delete = 0;
        public int apply_history_to_copy = 0;

        public FSTATUS status = FSTATUS.NOTHING_TODO;
        public DateTime synchronized_date = new DateTime(1970, 1, 1, 0, 0, 0);
        public DateTime saved_date = new DateTime(1970, 1, 1, 0, 0, 0);
        public DateTime error_date = new DateTime(1970, 1, 1, 0, 0, 0);
    }
}
