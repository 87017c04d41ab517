/*
 * Describes one backup configuration, with a conversion from the older V1 form and three
 * comparisons that differ in which fields they check. leadToSynchronisation and leadToRestart
 * return true when the other configuration differs, while CompareTo2 returns true when it matches.
 * The restart check covers every field of the synchronisation check plus the version and delay
 * fields, so any change that calls for synchronisation also calls for a restart. None of the
 * comparisons, copies or ToString looks at dealHiddenFile, NotOverwriteNewerFile or the reserved
 * fields.
 */
using System;
using PelteVik;



namespace ObdeDex
{
    public class ConfigurationV2
    {
        public String id = "";								// id de la configuration
        public String name = "";							// Nom de la configuration
        public String volume_name = "";						// Nom du media
        public int    status = 0;							// Status de la configuration ACTIVED | STOPED
        public int    recursif = 1;							// Dossier recursif à sauvegarder
        public int    max_size = 0;							// Taille maximum de la sauvegarde
        public String folder_to_save = "";					// Dossier à sauvegarder
        public String folder_to_copy = "";					// Dossier à synchroniser
        public String extensions_to_save = "";				// Liste des extensions des fichiers à sauvegarder
        public String extensions_to_ignore = "";			// Liste des extensions des fichiers à ignorer pour la sauvegarde
        public int    delay_before_saving = 20;				// Temps d'attente après une modification avant de sauvegarder
        public int    version_number = 0;					// Nombre des versions
        /// <summary>
        /// Declared default is 1, but conversion from V1 sets it to 0.
        /// </summary>
        public int    not_keep_path_to_save = 1;			// Doit on conserver l'arborescence du dossier à sauvegarder
        public int dealHiddenFile = 0;
        public int NotOverwriteNewerFile = 0;
        /// <summary>
        /// The reserved fields are never read or written by the methods in this class.
        /// </summary>
        public int reservedInt5 = 0;
        public int reservedInt6 = 0;
        public int reservedInt7 = 0;
        public int reservedInt8 = 0;
        public int reservedInt9 = 0;
        public String version_extension = "";

        public String reservedStr1 = "";
        public String reservedStr2 = "";
        public String reservedStr3 = "";
        public String reservedStr4 = "";
        public String reservedStr5 = "";
        public String reservedStr6 = "";
        public String reservedStr7 = "";
        public String reservedStr8 = "";
        public String reservedStr9 = "";

        /// <summary>
        /// Builds a V2 from a V1. Shared fields are copied and sid is dropped, as V2 has no such
        /// field. delay_before_saving is set to 20, and version_number to 0. not_keep_path_to_save
        /// is set to 0, unlike its declared default of 1. version_extension stays empty.
        /// </summary>
        public static ConfigurationV2 clone(ConfigurationV1 src)
        {
            ConfigurationV2 n = new ConfigurationV2();
            n.id = src.id;
            n.name = src.name;
            n.volume_name = src.volume_name;
            n.status = src.status;
            n.recursif = src.recursif;
            n.max_size = src.max_size;
            n.folder_to_save = src.folder_to_save;
            n.folder_to_copy = src.folder_to_copy;
            n.delay_before_saving = 20;
            n.extensions_to_save = src.extensions_to_save;
            n.extensions_to_ignore = src.extensions_to_ignore;
            n.not_keep_path_to_save = 0;
            n.version_number = 0;
            return n;
        }

        /// <summary>
        /// Builds the text by repeated concatenation, one "c.&lt;field&gt; = &lt;value&gt;" line
        /// per field, with a newline after the last one as well.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            s += "c.id = " + id + "\n";
            s += "c.name = " + name + "\n";
            s += "c.volume_name = " + volume_name + "\n";
            s += "c.status = " + status + "\n";
            s += "c.recursif = " + recursif + "\n";
            s += "c.max_size = " + max_size + "\n";
            s += "c.folder_to_save = " + folder_to_save + "\n";
            s += "c.folder_to_copy = " + folder_to_copy + "\n";
            s += "c.delay_before_saving = " + delay_before_saving + "\n";
            s += "c.extensions_to_save = " + extensions_to_save + "\n";
            s += "c.extensions_to_ignore = " + extensions_to_ignore + "\n";
            s += "c.version_number = " + version_number + "\n";
            s += "c.version_extension = " + version_extension + "\n";
            s += "c.not_keep_path_to_save = " + not_keep_path_to_save + "\n";
            return s;
        }

        /// <summary>
        /// Copies the same fourteen fields that ToString prints; every other field of the new
        /// object keeps its declared default.
        /// </summary>
        public static ConfigurationV2 clone(ConfigurationV2 src)
        {
            ConfigurationV2 n = new ConfigurationV2();
            n.id = src.id;
            n.name = src.name;
            n.volume_name = src.volume_name;
            n.status = src.status;
            n.recursif = src.recursif;
            n.max_size = src.max_size;
            n.folder_to_save = src.folder_to_save;
            n.folder_to_copy = src.folder_to_copy;
            n.delay_before_saving = src.delay_before_saving;
            n.extensions_to_save = src.extensions_to_save;
            n.extensions_to_ignore = src.extensions_to_ignore;
            n.version_number = src.version_number;
            n.version_extension = src.version_extension;
            n.not_keep_path_to_save = src.not_keep_path_to_save;
            return n;
        }

        /// <summary>
        /// Returns true when any of nine fields differ; name, volume_name, delay_before_saving,
        /// version_number and version_extension are ignored. Example: changing only
        /// delay_before_saving from 20 to 30 returns false. Strings go through String.CompareTo,
        /// which compares with the current culture, and a null string field on c throws
        /// NullReferenceException.
        /// </summary>
        public bool leadToSynchronisation(ConfigurationV2 c)
        {
            if ( c.folder_to_copy.CompareTo(folder_to_copy) == 0
                &&c.folder_to_save.CompareTo(folder_to_save) == 0
                &&c.extensions_to_save.CompareTo(extensions_to_save) == 0
                &&c.extensions_to_ignore.CompareTo(extensions_to_ignore) == 0
                &&c.id.CompareTo(id) == 0
                &&c.not_keep_path_to_save == not_keep_path_to_save
                &&c.status == status
                &&c.recursif == recursif
                &&c.max_size == max_size)
                    return false;
            else return true;
        }

        /// <summary>
        /// Checks twelve fields: the nine of leadToSynchronisation plus version_number,
        /// version_extension and delay_before_saving. Example: raising version_number from 0 to 3
        /// returns true here but false from leadToSynchronisation.
        /// </summary>
        public bool leadToRestart(ConfigurationV2 c)
        {
            if (c.folder_to_copy.CompareTo(folder_to_copy) == 0
                && c.folder_to_save.CompareTo(folder_to_save) == 0
                && c.extensions_to_save.CompareTo(extensions_to_save) == 0
                && c.extensions_to_ignore.CompareTo(extensions_to_ignore) == 0
                && c.id.CompareTo(id) == 0
                && c.version_number == version_number
                && c.version_extension.CompareTo(version_extension) == 0
                && c.not_keep_path_to_save == not_keep_path_to_save
                && c.status == status
                && c.recursif == recursif
                && c.delay_before_saving == delay_before_saving
                && c.max_size == max_size)
                return false;
            else return true;
        }

        /// <summary>
        /// An equality check, opposite in sense to the two methods above. It returns true only when
        /// all fourteen cloned fields match, name and volume_name included.
        /// </summary>
        public bool CompareTo2(ConfigurationV2 c)
        {
            if (c.folder_to_copy.CompareTo(folder_to_copy) == 0
                && c.folder_to_save.CompareTo(folder_to_save) == 0
                && c.extensions_to_save.CompareTo(extensions_to_save) == 0
                && c.extensions_to_ignore.CompareTo(extensions_to_ignore) == 0
                && c.id.CompareTo(id) == 0
                && c.version_number == version_number
                && c.version_extension.CompareTo(version_extension) == 0
                && c.not_keep_path_to_save == not_keep_path_to_save
                && c.volume_name.CompareTo(volume_name) == 0
                && c.name.CompareTo(name) == 0
                && c.status == status
                && c.recursif == recursif
                && c.delay_before_saving == delay_before_saving
                && c.max_size == max_size)
                return true;
            else return false;
        }

    
    }
}
