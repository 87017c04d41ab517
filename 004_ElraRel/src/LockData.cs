using System;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ElraRel
{
    /// <summary>
    /// Permet de gérer l'accès concurrentiel à une ressource partagée
    /// </summary>
    public class LockData
    {
        public string MUTEXNAME { get; private set; }
        /// <summary>
        /// True only when open() created the named mutex in this instance; opening an existing one
        /// leaves it false. SharedMemory clears it after the first non-null write.
        /// </summary>
        public bool isNew { get; internal set; }
     
        private Mutex mutex = null;
        /// <summary>
        /// Set only after a wait that acquired the mutex, so a release() without such a wait does
        /// nothing.
        /// </summary>
        private bool inWaiting= false;
        private bool debug = false;

        public LockData(string name)
        {
            // open() sets isNew only on its creating paths, so it has to start false here.
            isNew = false;
            this.MUTEXNAME = name;
            if (!open())
                throw new Exception("MA: Could not create the mutex " + name);
        }

        /// <summary>
        /// Détruit la variable
        /// </summary>
        private void _Dispose()
        {
            if (mutex != null)
            {
                isNew = false;
                mutex.Dispose();
                mutex.Close();
            }
        }

        /// <summary>
        /// Probes with a 1 ms wait and frees the mutex at once if it got it. The mutex is
        /// reentrant, so a thread that already owns it gets false, and the answer can be stale as
        /// soon as it returns.
        /// </summary>
        public bool IsLocked()
        {
            lock (this)
            {
                if (mutex.WaitOne(1))
                {
                    mutex.ReleaseMutex();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// On attend que la varible soit disponible
        /// </summary>
        public void wait()
        {
            // TimeSpan.MinValue marks "no timeout" and makes the wait block indefinitely.
            wait(System.TimeSpan.MinValue);
        }

        public void wait(TimeSpan timeout)
        {
            // Le mutex est attendu hors de lock(this), que release() d'un autre thread doit pouvoir prendre
            MADebug.WriteLine(debug, this + " in waiting");
            try
            {
                bool aquired;
                if (timeout!= System.TimeSpan.MinValue)
                    aquired = mutex.WaitOne(timeout);
                else
                    aquired = mutex.WaitOne();

                // On timeout inWaiting stays false. The caller is not told, and the next release()
                // does nothing.
                if (aquired)
                {
                    MADebug.WriteLine(debug, this + " in waiting (finished)");
                    lock (this)
                        inWaiting = true;
                }
            }
            catch (AbandonedMutexException e)
            {
                // Le mutex abandonné est quand même acquis : il doit être libéré par release()
                lock (this)
                {
                    // The handle is replaced under lock(this), so release() never sees it while it
                    // is being swapped.
                    open();
                    inWaiting = true;
                }
                MADebug.WriteLine(debug, this + " abandonné ! " + e.Message);
            }
        }

        /// <summary>
        /// On libère l'accès
        /// </summary>
        public void release()
        {
            lock (this)
            {
                // ReleaseMutex must run on the thread that acquired the mutex, so release()
                // belongs on the same thread as the matching wait().
                if (inWaiting)
                {
                    MADebug.WriteLine(debug, this + " released");

                    mutex.ReleaseMutex();
                    inWaiting = false;
                }
            }
        }

        /// <summary>
        /// Ouvre le mutex pour le verroullage d'une variable
        /// </summary>
        private bool open()
        {
            // Returns true once a usable handle is held. False makes the constructor throw.
            bool createdNew = false;
            bool mustCreate = false;
            bool mustUpdateSecurity = false;

            // Try to open the mutex.
            try
            {
                // Opening an existing mutex never sets isNew.
                mutex = Mutex.OpenExisting(MUTEXNAME);
                return true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                MADebug.WriteLine(debug, "Mutex does not exist.");
                mustCreate = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                MADebug.WriteLine(debug, "Unauthorized access: " + ex.Message);
                mustUpdateSecurity = true;
            }

            // Mono cannot map the account of the access rules: the mutex is created without them.
            if (mustCreate && Type.GetType("Mono.Runtime") != null)
            {
                // The mutex is created owned and released at once when it is new. If it already
                // existed, the ownership request is ignored, so nothing is released.
                mutex = new Mutex(true, MUTEXNAME, out createdNew);
                isNew = createdNew;
                if (createdNew)
                    mutex.ReleaseMutex();
                return true;
            }

            // If the mutex does not exist, create it.
            if (mustCreate)
            {
                try
                {
                    string sidString = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                    var securitySettings = new MutexSecurity();

                    // These rules govern later opens by this account, not the handle returned by
                    // the constructor below.
                    var rule = new MutexAccessRule(
                       sidString, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Deny);
                    securitySettings.AddAccessRule(rule);

                    rule = new MutexAccessRule(
                        sidString,
                        MutexRights.ReadPermissions | MutexRights.ChangePermissions,
                        AccessControlType.Allow);
                    securitySettings.AddAccessRule(rule);

                    // If another process created the name after OpenExisting failed, createdNew is
                    // false and open() returns false.
                    mutex = new Mutex(true, MUTEXNAME, out createdNew, securitySettings);

                    if (createdNew)
                    {
                        isNew = createdNew;
                        mutex.ReleaseMutex();
                        MADebug.WriteLine(debug, "Created the mutex.");
                    }
                    else
                    {
                        MADebug.WriteLine(debug, "Unable to create the mutex.");
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    MADebug.WriteLine(debug, "Unauthorized access: " + ex.Message);
                    // Any creation failure falls through to the ACL update below.
                    mustUpdateSecurity = true;
                }
            }

            // If the current user is denied Modify, ReadPermissions or 
            // ChangePermissions access, update the ACL for the mutex.
            if (mustUpdateSecurity)
            {
                try
                {
                    // Open the mutex with ReadPermissions | ChangePermissions.
                    mutex = Mutex.OpenExisting(
                        MUTEXNAME,
                        MutexRights.ReadPermissions | MutexRights.ChangePermissions);

                    // Get the current ACL. This requires ReadPermissions.
                    var sec = mutex.GetAccessControl();

                    string sidString = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                    //remove 
                    var rule = new MutexAccessRule(
                       sidString, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Deny);
                    // The deny rule is swapped for an allow rule so that the reopen below gets
                    // Synchronize and Modify.
                    sec.RemoveAccessRule(rule);

                    //Add
                    rule = new MutexAccessRule(
                       sidString, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                    sec.AddAccessRule(rule);

                    // Update the ACL. This requires ChangePermissions.
                    mutex.SetAccessControl(sec);

                    MADebug.WriteLine(debug, "Updated mutex security.");

                    // Open the mutex for Synchronize | Modify.
                    mutex = Mutex.OpenExisting(MUTEXNAME);

                    MADebug.WriteLine(debug, "Mutex is opened.");
                    return true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    MADebug.WriteLine(debug, "Unable to change permissions: " + ex.Message);
                }
            }

            GC.KeepAlive(mutex);
            return false;
        }

    }
}
