/*
 * Passes configuration commands and status events between a user interface process and a daemon
 * process through named shared memory segments. Each configuration has a segment named "d_" plus
 * its id, and one more exists for the id "extra_configuration". The UI side appends
 * semicolon-terminated actions and arguments to one of these segments and signals it. The daemon's
 * change handler pops the first entry and runs it on a new thread through ActionPlay. The daemon
 * answers through the single "otocopy_share" segment, which holds one action at a time and is
 * dispatched to the UI callbacks. The create methods need a constructor that supplies
 * configurations, because the parameterless one leaves the configuration table null.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ElraRel;

namespace ObdeDex
{
    /// <summary>
    /// The class manages mecanism for exchanging datas between namespace d_id.id
    /// Creation shareMemory for daemon, changes OtoCopy...
    /// </summary>
    public class ManageShareMemory
    {

        #region ActionPlay

        /// <summary>
        /// Carries one action popped from a daemon segment to the daemon interface and runs it on
        /// its own thread.
        /// </summary>
        private class ActionPlay
        {
            private string _action;
            private string _argument;
            private IManageUIShareMemoryDaemon _daemon;
            private ShareMemDaemon _sharemem;

            LockData lockData;
            public ActionPlay(IManageUIShareMemoryDaemon daemon, ShareMemDaemon sharemem, string action, string argument)
            {
                _action = action;
                _argument = argument;
                _daemon = daemon;
                _sharemem = sharemem;
                // The lock name depends only on the configuration id, so every ActionPlay for the
                // same id waits on the same named LockData.
                lockData = new LockData("otocopy.play." + sharemem.id );
            }


            public void run_action()
            {
                lockData.wait();
                try
                {
                    Debug.WriteLine(this + " Run " + _action + " ,argument " + _argument);
                    // Only "new" uses the argument, the id of the added configuration; the other
                    // actions use the id of the segment they came from. An unknown action runs
                    // nothing but still logs and releases the lock.
                    if (_action == "new")
                        _daemon.new_configuration(_argument);
                    else if (_action == "modify")
                        _daemon.modify_configuration(_sharemem.id);
                    else if (_action == "delete")
                        _daemon.delete_configuration(_sharemem.id);
                    else if (_action == "restart")
                        _daemon.restart_configurations();
                    else if (_action == "start_applyhistory")
                        _daemon.start_ApplyHistory(_sharemem.id);
                    else if (_action == "reinit_otocopy")
                        _daemon.reinit_otocopy();

                    Debug.WriteLine(this + " End Run " + _action + " ,argument " + _argument + "\n");
                }
                finally
                {
                    // Released in finally so an exception from the daemon call cannot leave the
                    // lock held for later actions on the same id.
                    lockData.release();
                }

            }
        }

        #endregion

        /// <summary>
        /// Map from configuration id to ConfigurationV2 used to decide which "d_" segments to
        /// create.
        /// </summary>
        Hashtable _configurations;
        /// <summary>
        /// Only one of these two is set, depending on the constructor: _manageUI on the UI side,
        /// _daemon on the daemon side.
        /// </summary>
        IManageUIShareMemoryOtoCopy _manageUI = null;
        IManageUIShareMemoryDaemon _daemon = null;
        /// <summary>
        /// Static, so it is shared by all instances; an entry is stored under the segment name only
        /// when this process found the segment empty and initialized it.
        /// </summary>
        private static Hashtable sharings = new Hashtable();


        public ManageShareMemory(Hashtable configurations, IManageUIShareMemoryOtoCopy manageUI)
        {
            // FolderEvent is static on the generic type, and each closed generic type has its own
            // copy, so it is set for both data types.
            SharedMemory<ShareMemDaemon>.FolderEvent = "otocopy";
            SharedMemory<ShareMemOtocopy>.FolderEvent = "otocopy";
            _configurations = configurations;
            _manageUI = manageUI;
        }
        public ManageShareMemory(Hashtable configurations, IManageUIShareMemoryDaemon daemon)
        {
            SharedMemory<ShareMemDaemon>.FolderEvent = "otocopy";
            SharedMemory<ShareMemOtocopy>.FolderEvent = "otocopy";
            _configurations = configurations;
            _daemon = daemon;
        }
        public ManageShareMemory()
        {
            SharedMemory<ShareMemDaemon>.FolderEvent = "otocopy";
            SharedMemory<ShareMemOtocopy>.FolderEvent = "otocopy";
        }
        /// <summary>
        /// The daemon listens on every configuration segment plus the extra one, which carries
        /// commands not bound to an already listened segment (new, restart, reinit_otocopy). It
        /// only creates otocopy_share, because it writes there instead of listening.
        /// </summary>
        public void createForDaemon()
        {
            string id;
            ConfigurationV2 configuration;
            foreach (string key in _configurations.Keys)
            {
                id = key;
                configuration = (ConfigurationV2)_configurations[id];
                createForDaemonWithEvent(configuration);
            }
            ConfigurationV2 extra = new ConfigurationV2();
            extra.id = "extra_configuration";
            createForDaemonWithEvent(extra);
            createShareMemoryOtoCopy();
        }

        /// <summary>
        /// Mirror of createForDaemon: the UI creates the daemon segments without listening to them
        /// and listens only on otocopy_share.
        /// </summary>
        public void createForOtoCopy()
        {
            string id;
            ConfigurationV2 configuration;
            foreach (string key in _configurations.Keys)
            {
                id = key;
                configuration = (ConfigurationV2)_configurations[id];
                createShareMemoryDaemon(configuration);
            }
            ConfigurationV2 extra = new ConfigurationV2();
            extra.id = "extra_configuration";
            createShareMemoryDaemon(extra);
            createForOtoCopyWithEvent();

        }
        private void createShareMemoryDaemon(ConfigurationV2 c)
        {
            // Each segment is 4096 bytes. Existing data is left untouched, so a second process
            // opening the same name keeps the first one's queued actions.
            SharedMemory<ShareMemDaemon> key = new SharedMemory<ShareMemDaemon>(OtoCopyContext.getDirectoryShareMemory(), "d_" + c.id, 4096);
            if (key.Data == null)
            {
                ShareMemDaemon data = new ShareMemDaemon();
                data.id = c.id;
                key.Data = data;
                sharings["d_" + c.id] = key;
            }
        }
        private void createShareMemoryOtoCopy()
        {
            SharedMemory<ShareMemOtocopy> key = new SharedMemory<ShareMemOtocopy>(OtoCopyContext.getDirectoryShareMemory(), "otocopy_share", 4096);
            if (key.Data == null)
            {
                ShareMemOtocopy data = new ShareMemOtocopy();
                key.Data = data;
                sharings["otocopy_share"] = key;
            }
        }
        private void createForOtoCopyWithEvent()
        {
            createShareMemoryOtoCopy();
            // This instance serves only to enable and receive change events; the handler reopens
            // the segment by the name it is given.
            SharedMemory<ShareMemDaemon> sharedMemory = new SharedMemory<ShareMemDaemon>(OtoCopyContext.getDirectoryShareMemory(), "otocopy_share", 4096);
            sharedMemory.ActiveEventChange();
            sharedMemory.ChangeHandler += OnChangeForOtoCopy;
        }

        public void createForDaemonWithEvent(ConfigurationV2 c)
        {
            // The segment is made sure to exist before listening on it.
            createForDaemonWithoutEvent(c);
            SharedMemory<ShareMemDaemon> sharedMemory = new SharedMemory<ShareMemDaemon>(OtoCopyContext.getDirectoryShareMemory(), "d_" + c.id, 4096);
            sharedMemory.ActiveEventChange();
            sharedMemory.ChangeHandler += OnChangeForDaemon;
        }

        private void createForDaemonWithoutEvent(ConfigurationV2 c)
        {
            createShareMemoryDaemon(c);
        }

        public void sentEventNumberFilesToOtoCopy(string id_configuration, int counter)
        {
            // Each send replaces the whole otocopy_share content, so a message not yet read by the
            // UI is overwritten by the next one.
            SharedMemory<ShareMemOtocopy> sharedMemory = new SharedMemory<ShareMemOtocopy>(OtoCopyContext.getDirectoryShareMemory(), "otocopy_share", 4096);
            sharedMemory.Lock();
            ShareMemOtocopy data = new ShareMemOtocopy();
            data.id = id_configuration;
            data.action = "updateNbFilesWaiting";
            data.NumberFilesToApply = counter;
            // The write happens under the segment lock, while the change signal goes out after
            // unlocking so the receiver can lock and read.
            sharedMemory.Data = data;
            sharedMemory.Unlock();
            Debug.WriteLine(" SEND EVENT '" + data.action + "' to otocopy_share");
            sharedMemory.sentChange();
            sharedMemory.Dispose();
        }

        public void sentEventActionToOtoCopy(string id_configuration, string action, int counter)
        {


            // General form of sentEventNumberFilesToOtoCopy that lets the caller pick the action
            // name.
            SharedMemory<ShareMemOtocopy> sharedMemory = new SharedMemory<ShareMemOtocopy>(OtoCopyContext.getDirectoryShareMemory(), "otocopy_share", 4096);
            sharedMemory.Lock();
            ShareMemOtocopy data = new ShareMemOtocopy();
            data.id = id_configuration;
            data.action = action;
            data.NumberFilesToApply = counter;
            sharedMemory.Data = data;
            sharedMemory.Unlock();
            Debug.WriteLine(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> SEND EVENT '" + data.action + "' to otocopy_share <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");
            sharedMemory.sentChange();
            sharedMemory.Dispose();
        }
        /// <summary>
        /// Callback : Otocopy shares data with daemon
        /// </summary>
        private void OnChangeForDaemon(object sender, string shareMemoryName)
        {
            // Reopens the signalled segment by name; the name is one of the "d_" segments this
            // instance subscribed to.
            SharedMemory<ShareMemDaemon> sharedMemory = new SharedMemory<ShareMemDaemon>(OtoCopyContext.getDirectoryShareMemory(), shareMemoryName, 4096);
            sharedMemory.Lock();
            string action = "";
            string argument = "";
            ShareMemDaemon data = sharedMemory.Data;
            if (data != null)
            {
                // The entry is popped on a copy, which is then written back, and that same copy
                // later gives ActionPlay its id outside the lock.
                data = data.Clone();
                Debug.WriteLine(this + " Received events with actions: " + data.actions + " ,arguments: " + data.arguments + " on id " + data.id);
                // Example: actions "modify;delete;" and arguments ";;" give action "modify" and
                // argument "", leaving "delete;" and ";" stored. With empty lists the action comes
                // out empty and nothing runs.
                action = data.actions.Split(';').First();
                argument = data.arguments.Split(';').First();
                // Only the first entry is taken off the front of both lists.
                data.actions = data.actions.Substring(data.actions.IndexOf(';') + 1);
                data.arguments = data.arguments.Substring(data.arguments.IndexOf(';') + 1);
                sharedMemory.Data = data;
                Debug.WriteLine(this + " Set with actions: " + data.actions + " ,arguments: " + data.arguments);
            }
            // The segment is unlocked before the action starts, so the UI can queue further
            // entries while it runs.
            sharedMemory.Unlock();
            sharedMemory.Dispose();
            Debug.WriteLine(this + " Action to play " + action + " ,argument " + argument);
            if (action != "")
            {
                // Each action gets its own thread so the change handler returns at once; ordering
                // between actions of one id rests on the named lock in ActionPlay.
                ActionPlay action_play = new ActionPlay(_daemon, data, action, argument);
                Thread thread = new Thread(new ThreadStart(action_play.run_action));
                thread.Name = " Start ActionPlay " + data.id;
                thread.Start();
            }
        }
        /// <summary>
        /// Change configuration send a shared memory to daemon
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="action"></param>
        /// <param name="argument"></param>
        private void OnChangeConfiguration(ConfigurationV2 configuration, string action, string argument)
        {
            SharedMemory<ShareMemDaemon> daemon = new SharedMemory<ShareMemDaemon>(OtoCopyContext.getDirectoryShareMemory(), "d_" + configuration.id, 4096);
            SharedMemory<ShareMemDaemon> sharedMemory = new SharedMemory<ShareMemDaemon>(OtoCopyContext.getDirectoryShareMemory(), "d_" + configuration.id, 4096);
            Debug.WriteLine(this + " OnChangeConfiguration id:" + configuration.id + " " + action + " " + argument);
            sharedMemory.Lock();
            // Data is null when the segment was never initialized in this session, and the user is
            // then asked to restart instead of queueing into nothing.
            ShareMemDaemon data = sharedMemory.Data;
            if (data == null)
            {
                Debug.WriteLine("\n\n ERREUR INATENDUE \n\n");
                _manageUI.warningMessage("Information",
                    "Please, restart your current session");
                sharedMemory.Unlock();
                sharedMemory.Dispose();
                daemon.Dispose();
            }
            else
            {
                data.id = configuration.id;
                // The two lists stay parallel, one entry each per action, so an argument is
                // appended even when empty. Example: deleting id "42" on a fresh segment leaves
                // actions "delete;" and arguments ";".
                data.actions = data.actions + action + ";";
                data.arguments = data.arguments + argument + ";";
                sharedMemory.Data = data;
                sharedMemory.Unlock();
                sharedMemory.sentChange();
                sharedMemory.Dispose();
                daemon.Dispose();
            }
        }
        public void OnRestartConfiguration(ConfigurationV2 configuration)
        {
            // A restart is sent to the daemon as a "modify" of the same configuration.
            OnChangeConfiguration(ConfigurationV2.clone(configuration), "modify", "");
        }
        public void OnAddConfiguration(ConfigurationV2 configuration)
        {
            // The "new" command goes through the extra segment with the new id as argument, since
            // the daemon subscribed only to segments that existed when createForDaemon ran.
            ConfigurationV2 extra = new ConfigurationV2();
            extra.id = "extra_configuration";
            // The new configuration's own segment is created before the daemon is told about it.
            createForDaemonWithoutEvent(configuration);
            OnChangeConfiguration(ConfigurationV2.clone(extra), "new", configuration.id);
        }
        public void OnDeleteConfiguration(ConfigurationV2 configuration)
        {
            OnChangeConfiguration(ConfigurationV2.clone(configuration), "delete", "");
        }
        public void OnStartApplyHistory(string id_configuration)
        {
            // A bare configuration holding only the id is enough, because OnChangeConfiguration
            // uses nothing else.
            ConfigurationV2 configuration = new ConfigurationV2();
            configuration.id = id_configuration;
            OnChangeConfiguration(ConfigurationV2.clone(configuration), "start_applyhistory", "");
        }

        public void OnImportsConfiguration()
        {
            ConfigurationDBV2 configurationDB = new ConfigurationDBV2();
            Hashtable configurations = configurationDB.getConfigurations();

            string id;
            ConfigurationV2 configuration;
            // Segments are created for the configurations this instance was built with, then the
            // daemon is told through the extra segment to restart them all.
            foreach (string key in _configurations.Keys)
            {
                id = key;
                configuration = (ConfigurationV2)_configurations[id];
                createForDaemonWithoutEvent(configuration);
            }
            ConfigurationV2 extra = new ConfigurationV2();
            extra.id = "extra_configuration";
            OnChangeConfiguration(extra, "restart", "");
        }

        public void OnReinit_otocopy()
        {
            ConfigurationV2 configuration = new ConfigurationV2();
            configuration.id = "extra_configuration";
            OnChangeConfiguration(ConfigurationV2.clone(configuration), "reinit_otocopy", "");
        }
        public void reinit_otocopyDone()
        {
            // Daemon-side reply to a "reinit_otocopy" command. No id is set because the message
            // concerns the whole application.
            SharedMemory<ShareMemOtocopy> sharedMemory = new SharedMemory<ShareMemOtocopy>(OtoCopyContext.getDirectoryShareMemory(), "otocopy_share", 4096);
            sharedMemory.Lock();
            ShareMemOtocopy data = new ShareMemOtocopy();
            data.action = "reinit_otocopyDone";
            sharedMemory.Data = data;
            sharedMemory.Unlock();
            Debug.WriteLine(" SEND EVENT '" + data.action + "' to otocopy_share");
            sharedMemory.sentChange();
            sharedMemory.Dispose();
        }

        /// <summary>
        /// Callback : daemon shares data with otocopy
        /// </summary>
        private void OnChangeForOtoCopy(object sender, string shareMemoryName)
        {
            Debug.WriteLine(this + " OnChangeForOtoCopy ");
            SharedMemory<ShareMemOtocopy> sharedMemory = new SharedMemory<ShareMemOtocopy>(OtoCopyContext.getDirectoryShareMemory(), shareMemoryName, 4096);
            // The segment stays locked while the UI callback runs and is unlocked in finally even
            // if the callback throws.
            sharedMemory.Lock();
            try
            {
                ShareMemOtocopy data = sharedMemory.Data;
                if (data != null)
                {
                    // Each UI callback receives a clone, so the UI does not keep the object read
                    // from shared memory. "configurationDeleted" is only logged, and unrecognized
                    // actions are ignored.
                    if (data.action == "updateNbFilesWaiting")
                    {
                        Debug.WriteLine(this + " updateNbFilesWaiting ");
                        _manageUI.FromDaemonUpdateNbFilesWaiting(data.Clone());
                    }
                    else if (data.action == "Plugged")
                    {
                        Debug.WriteLine(this + " Plugged ");
                        _manageUI.FromDaemonPlugged(data.Clone());
                    }
                    else if (data.action == "UnPlugged")
                    {
                        Debug.WriteLine(this + " UnPlugged ");
                        _manageUI.FromDaemonUnPlugged(data.Clone());
                    }
                    else if (data.action == "stopConfiguration")
                    {
                        Debug.WriteLine(this + " stopConfiguration ");
                        _manageUI.FromDaemonStopConfiguration(data.Clone());
                    }
                    else if (data.action == "startConfiguration")
                    {
                        Debug.WriteLine(this + " startConfiguration ");
                        _manageUI.FromDaemonStartConfiguration(data.Clone());
                    }
                    else if (data.action == "configurationDeleted")
                    {
                        Debug.WriteLine(this + " configurationDeleted ");
                    }
                    else if (data.action == "reinit_otocopyDone")
                    {
                        Debug.WriteLine(this + " reinit_otocopyDone ");
                        _manageUI.FromDaemonReinitOtoCopyDone();
                    }
                }
            }
            finally
            {
                sharedMemory.Unlock();
                sharedMemory.Dispose();
            }

        }



    }

}
