/*
 * Shares one serialized object between processes through a named memory-mapped file of fixed size,
 * and signals changes through a small file on disk. Open creates two named mutexes through
 * LockData: the one named smName plus "_" guards each single read or write of the mapping, and the
 * one named smName plus "__" is taken only by Lock and Unlock. A writer calls sentChange, which
 * writes and then renames the event file. Instances that called ActiveEventChange watch that file
 * and raise ChangeHandler, passing a fresh instance over the same mapping. Data writes a
 * BinaryFormatter image at offset zero of the view and reads the whole view back to rebuild the
 * object.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System.IO.Pipes;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;


namespace ElraRel
{
    public class SharedMemory<SerializableClass> where SerializableClass : class
    {
        public string smName { get; private set; }
        private bool debug = false;
        private System.IO.MemoryMappedFiles.MemoryMappedFile mmf = null;
        /// <summary>
        /// Static, so one value applies to every instance of this closed generic type; it must be
        /// set before construction to take effect in the event file path.
        /// </summary>
        static public string FolderEvent= "";
        private string FileEvent = "";
        public delegate void ChangeEventHandler(object sender, string shareMemoryName);
        public event ChangeEventHandler ChangeHandler;
        private LockData lockData;
        private LockData lockShareMem;
        private int smSize;
        private string smDir;
        private FileSystemWatcher changeDB = null;

        /// <summary>
        /// One read/write view over the whole mapping, from offset 0 to smSize, shared by the Data
        /// getter and setter.
        /// </summary>
        MemoryMappedViewStream accessor;

        /// <summary>
        /// The event file path is built as directory, "MASharedMemory", FolderEvent, then the name
        /// plus ".shmem"; with directory "C:\x", FolderEvent "A" and name "cfg" it becomes
        /// C:\x\MASharedMemory\A\cfg.shmem.
        /// </summary>
        public SharedMemory(string directoryEventFile, string name, int size)
        {
            this.smName = name;
            smSize = size;
            smDir = directoryEventFile;
            if (FolderEvent!=null)
                FileEvent = directoryEventFile + "\\MASharedMemory\\" + FolderEvent+"\\"+smName + ".shmem";
            else
                FileEvent = directoryEventFile + "\\MASharedMemory\\" + smName + ".shmem";
            createDirectory();
            Open();
        }

        public SharedMemory(string name, int size)
        {
            this.smName = name;
            smSize = size;

            string myDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            smDir = myDocuments;
            if (FolderEvent != null)
                FileEvent = myDocuments +"\\MASharedMemory\\" + FolderEvent + "\\" + smName + ".shmem";
            else
                FileEvent = myDocuments + "\\MASharedMemory\\" + smName + ".shmem";
            createDirectory();
            Open();
        }

        /// <summary>
        /// Uses a 4096-byte mapping, so the serialized object must stay under 4096 bytes.
        /// </summary>
        public SharedMemory(string name)
        {
            this.smName = name;
            smSize = 4096;
            MADebug.WriteLine(debug,"SIZE=" + smSize + " ");

            string myDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            smDir = myDocuments;
            if (FolderEvent != null)
                FileEvent = myDocuments + "\\MASharedMemory\\" + FolderEvent + "\\" + smName + ".shmem";
            else
                FileEvent = myDocuments + "\\MASharedMemory\\" + smName + ".shmem";
            createDirectory();
            Open();
        }

        /// <summary>
        ///  On envoi un evenement que la base a changé
        /// </summary>
        protected virtual void OnChangeHandler(string e)
        {
            if (ChangeHandler != null)
            {
                MADebug.WriteLine(debug, this + " OnChangeHandler " + e);
                // The handler receives a new instance with the same directory, name and size as
                // sender, so it reads Data through its own view and lock objects.
                SharedMemory<SerializableClass> msg = new SharedMemory<SerializableClass>(smDir, smName, smSize); //Lecture du message
                ChangeHandler(msg, e);
            }
        }

        private void createDirectory()
        {
            //create Event
            if (!Directory.Exists(Path.GetDirectoryName(FileEvent)))
                Directory.CreateDirectory(Path.GetDirectoryName(FileEvent));

            if (!File.Exists(FileEvent))
            {
                sentChange();
            }
        }

        /// <summary>
        /// Writes a timestamp to the event file, then renames it to the same name plus ".1".
        /// Writing the watched file raises Changed in every watching instance.
        /// </summary>
        public void sentChange()
        {
            MADebug.WriteLine(debug, FileEvent);

            //On modifie le fichier  watch
            if (lockData == null)
                return;
            // Holds the data mutex so that a concurrent Data write or another sentChange cannot
            // interleave with the file write and rename.
            lockData.wait();
            try
            {
                StreamWriter sr = new StreamWriter(FileEvent);
                sr.WriteLine(DateTime.Now);
                sr.Close();
                // File.Move fails if the target exists, so the previous ".1" file is deleted
                // first.
                if (File.Exists(FileEvent + ".1"))
                    File.Delete(FileEvent + ".1");
                File.Move(FileEvent, FileEvent + ".1");
                
                
            }
            catch (Exception e)
            {
                // Errors are only logged, so the release below still runs after a failure.
                System.Diagnostics.Debug.WriteLine(this + " sentChange Exception: " + e.Message);
            }
            lockData.release();
        }


        /// <summary>
        /// Takes the second mutex, which is separate from the one Data uses, so a caller can hold
        /// it across several Data reads and writes without blocking them.
        /// </summary>
        public void Lock()
        {
            lockShareMem.wait();
        }

        public void Unlock()
        {
            lockShareMem.release();
        }
        /// <summary>
        /// Requires ActiveEventChange to have been called first, because it uses the watcher
        /// without a null check.
        /// </summary>
        public void closeEvent()
        {
            changeDB.Changed -= changeDB_Changed;
            changeDB.Dispose();
        }
        /// <summary>
        /// Watches only the event file's own name in its directory, not subfolders; a second call
        /// does nothing once the watcher exists.
        /// </summary>
        public void ActiveEventChange()
        {
            if (changeDB == null)
            {
                changeDB = new FileSystemWatcher( );
                changeDB.Path = Path.GetDirectoryName(FileEvent);
                changeDB.IncludeSubdirectories = false;
                changeDB.Filter = Path.GetFileName(FileEvent);
                changeDB.Changed += new FileSystemEventHandler(changeDB_Changed);
                changeDB.Renamed += new RenamedEventHandler(changeDB_Renamed);
                changeDB.EnableRaisingEvents = true;
            }
        }

        void changeDB_Renamed(object sender, RenamedEventArgs e)
        {
            MADebug.WriteLine(true,this + " changeDB_Changed " + e.FullPath);
        }
        void changeDB_Changed(object sender, FileSystemEventArgs e)
        {
            MADebug.WriteLine(true,this+" changeDB_Changed "+e.FullPath);
            OnChangeHandler(this.smName);
        }


        /// <summary>
        /// The mapping is created or opened under the data mutex, so the first instance can mark it
        /// empty before another process reads it. LockData.isNew is true only when this instance
        /// created the named mutex, and that is taken to mean the mapping is new.
        /// </summary>
        private bool Open()
        {
            MADebug.WriteLine(this.debug, this + " Open " + this.smName);

            lockData = new LockData(smName + "_");
            lockShareMem = new LockData(smName + "__");

            lockData.wait();
            mmf = MemoryMappedFile.CreateOrOpen(smName, smSize);
            accessor = mmf.CreateViewStream(0, smSize, MemoryMappedFileAccess.ReadWrite);
            if (lockData.isNew)
            {
                this.Data = null;
            }

            lockData.release();
            return true;
        }

        /// <summary>
        /// Stays true until this instance writes a non-null value; while it is true, the Data
        /// getter returns null without touching the view.
        /// </summary>
        public bool isNew()
        {
            return lockData.isNew;
        }
        public void Dispose()
        {
            if (changeDB != null)
            {
                changeDB.Changed -= changeDB_Changed;
                changeDB.Dispose();
            }
            accessor.Dispose();
            accessor.Close();
            mmf.Dispose();
            mmf = null;
        }

        /// <summary>
        /// Envoi d un objet sérializable
        /// </summary>
        public SerializableClass Data
        {
            set
            {
                // Assigning null writes nothing to the view; it only logs.
                if (value == null)
                {
                    MADebug.WriteLine(debug,this+ " SET Data " + smName + " NULL");
                }
                else
                {
                    MADebug.WriteLine(debug, this + " SET Data " + smName+" WITH VALUE ");
                    lockData.wait();
                    BinaryWriter bw = new BinaryWriter(accessor, Encoding.UTF8);

                    Stream s= SerializeToStream(value);
                    // The serialized image must be strictly smaller than the mapping. With smSize
                    // 4096, a 4096-byte image throws and a 4095-byte image is written. The mutex
                    // is released before the throw so that other users are not blocked.
                    if (s.Length >= smSize)
                    {
                        s.Close();
                        lockData.release();
                        throw new Exception("MA: Taille de la memoire partagee "+smName+" trop faible  ");
                    }

                    MADebug.WriteLine(debug, this + " s.Length " + s.Length);
                    byte[] b = new byte[s.Length+1];
                    // SerializeToStream leaves the stream positioned at its end, so it is rewound
                    // before copying. Only the ss bytes actually read are written, so the extra
                    // byte in b is never copied.
                    s.Seek(0, SeekOrigin.Begin);
                    int ss=s.Read(b,0,(int)s.Length);
                    

                    bw.Seek(0, SeekOrigin.Begin);
                    bw.Write(b, 0, ss);
                    s.Close();
                    // Clears this instance's new flag so that its later reads deserialize the view
                    // instead of returning null.
                    lockData.isNew = false;
                    lockData.release();
                }
               
                
            }
            get
            {
                SerializableClass objectRead=null;
                if (isNew())
                {
                    MADebug.WriteLine(debug, this + " GET Data " + smName + " NULL");
                    return null;
                }

                lockData.wait();
                MADebug.WriteLine(debug, this + " GET Data " + smName);

                try
                {
                    //Contrairement à BinaryReader, le StreamReader s'arrête à \0
                    BinaryReader sr = new BinaryReader(accessor, Encoding.UTF8);

                    objectRead = (SerializableClass)this.DeserializeFromStream(sr);
                }
                finally
                {
                    lockData.release();
                }

                MADebug.WriteLine(debug, this+" GET Data OK");
              

                return objectRead;
            }
        }

        #region binary
        private static Stream SerializeToStream(object o)
        {
            Stream stream = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, o);
            return stream;
        }

        /// <summary>
        /// Copies all smSize bytes of the view, whatever the object's size. BinaryFormatter stops
        /// at the end of the object graph, so bytes left over from a larger earlier write after the
        /// image are ignored.
        /// </summary>
        private object DeserializeFromStream(BinaryReader rd)
        {
            byte[] b = new byte[smSize];
            rd.BaseStream.Seek(0, SeekOrigin.Begin);
            int sizeRead=rd.Read(b, 0, smSize);
            MemoryStream stream = new MemoryStream();
            stream.Write(b, 0, sizeRead);

            MADebug.WriteLine(debug, this+" sizeRead = "+sizeRead+" / "+smSize);
            IFormatter formatter = new BinaryFormatter();
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            object o = formatter.Deserialize(stream);
            return o;
        }

        /// <summary>
        /// Rewinds the given stream to its start and deserializes one object from it.
        /// </summary>
        private static object DeserializeFromStream(MemoryStream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            object o = formatter.Deserialize(stream);
            return o;
        }
        #endregion binary
    }










}
