using System;
using PelteVik;

namespace ObdeDex
{
    /// <summary>
    /// Old setup format, kept to read stored setups and upgrade them with ConfigurationV2.clone.
    /// </summary>
    public class ConfigurationV1
    {
        public String id = "";								// id de la configuration
        public String name = "";							// Nom de la configuration
        public String volume_name = "";						// Nom du media
        public String sid = "";
        public int status = 0;							// Status de la configuration ACTIVED | STOPED
        public int recursif = 1;							// Dossier recursif à sauvegarder
        public int max_size = 0;							// Taille maximum de la sauvegarde
        public String folder_to_save = "";					// Dossier à sauvegarder
        public String folder_to_copy = "";					// Dossier à synchroniser
        public String extensions_to_save = "";				// Liste des extensions des fichiers à sauvegarder
        public String extensions_to_ignore = "";			// Liste des extensions des fichiers à ignorer pour la sauvegarde

        public static ConfigurationV1 clone(ConfigurationV1 src)
        {
            ConfigurationV1 n = new ConfigurationV1();
            n.id = src.id;
            n.name = src.name;
            n.volume_name = src.volume_name;
            n.sid = src.sid;
            n.status = src.status;
            n.recursif = src.recursif;
            n.max_size = src.max_size;
            n.folder_to_save = src.folder_to_save;
            n.folder_to_copy = src.folder_to_copy;
            n.extensions_to_save = src.extensions_to_save;
            n.extensions_to_ignore = src.extensions_to_ignore;
            return n;
        }

        /// <summary>
        /// True when every listed field is equal; sid is not compared. String fields must not be
        /// null.
        /// </summary>
        public bool CompareTo(ConfigurationV1 c)
        {
            if (c.folder_to_copy.CompareTo(folder_to_copy) == 0
                    && c.folder_to_save.CompareTo(folder_to_save) == 0
                    && c.extensions_to_save.CompareTo(extensions_to_save) == 0
                    && c.extensions_to_ignore.CompareTo(extensions_to_ignore) == 0
                    && c.id.CompareTo(id) == 0
                    && c.volume_name.CompareTo(volume_name) == 0
                    && c.name.CompareTo(name) == 0
                    && c.status == status
                    && c.recursif == recursif
                    && c.max_size == max_size)
                return true;
            else return false;
        }
    }
}
