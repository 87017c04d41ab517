namespace MibeTro.Properties {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MibeTro.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à MibeTro.
        /// </summary>
        public static string appName {
            get {
                return ResourceManager.GetString("appName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les expressions régulières suivantes ne sont pas valides: les extensions sont ignorées.
        /// </summary>
        public static string bad_regex {
            get {
                return ResourceManager.GetString("bad_regex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à5 résultats situés &lt;u&gt;sous le dossier cible&lt;/u&gt;, il y
        ///a 8 fichiers, 9 répertoires et 123 Mo..
        /// </summary>
        public static string bottom_status {
            get {
                return ResourceManager.GetString("bottom_status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Comparer.
        /// </summary>
        public static string bt_compare {
            get {
                return ResourceManager.GetString("bt_compare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compare les dossiers.
        /// </summary>
        public static string bt_compareTip {
            get {
                return ResourceManager.GetString("bt_compareTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inverser les dossiers choisis.
        /// </summary>
        public static string bt_echange {
            get {
                return ResourceManager.GetString("bt_echange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inverser.
        /// </summary>
        public static string bt_echangeTip {
            get {
                return ResourceManager.GetString("bt_echangeTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchroniser.
        /// </summary>
        public static string bt_synchronise {
            get {
                return ResourceManager.GetString("bt_synchronise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronise les dossiers.
        /// </summary>
        public static string bt_synchroniseTip {
            get {
                return ResourceManager.GetString("bt_synchroniseTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Allez à l&apos;
        ///aide générale de MibeTro.
        /// </summary>
        public static string btHelpTip {
            get {
                return ResourceManager.GetString("btHelpTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stop.
        /// </summary>
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vérifie la signature MD5.
        /// </summary>
        public static string check_md5 {
            get {
                return ResourceManager.GetString("check_md5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Demande à vérifier la signature MD5 des fichiers. La comparaison s&apos;effectuera plus lentement.
        /// </summary>
        public static string check_md5Tip {
            get {
                return ResourceManager.GetString("check_md5Tip", resourceCulture);
            }
        }
        
        public static string copyright {
            get {
                return ResourceManager.GetString("copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Traitement des fichiers cachés.
        /// </summary>
        public static string dealHiddenFiles {
            get {
                return ResourceManager.GetString("dealHiddenFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Traite les fichiers cachés ou le répertoire caché.
        /// </summary>
        public static string dealHiddenFilesTip {
            get {
                return ResourceManager.GetString("dealHiddenFilesTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à date.
        /// </summary>
        public static string diff_date {
            get {
                return ResourceManager.GetString("diff_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les dossiers comparés et source diffèrent par la date de modifications ou création.
        /// </summary>
        public static string diff_dateTip {
            get {
                return ResourceManager.GetString("diff_dateTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à existe.
        /// </summary>
        public static string diff_exist {
            get {
                return ResourceManager.GetString("diff_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les dossiers comparés et source ne contiennent pas les mêmes fichiers ou répertoires.
        /// </summary>
        public static string diff_existTip {
            get {
                return ResourceManager.GetString("diff_existTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à contenu.
        /// </summary>
        public static string diff_md5 {
            get {
                return ResourceManager.GetString("diff_md5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les dossiers comparé et source diffèrent par le contenu.
        /// </summary>
        public static string diff_md5Tip {
            get {
                return ResourceManager.GetString("diff_md5Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ok.
        /// </summary>
        public static string diff_ok {
            get {
                return ResourceManager.GetString("diff_ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ce fichier ou répertoire est synchronisé.
        /// </summary>
        public static string diff_okTip {
            get {
                return ResourceManager.GetString("diff_okTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à taille.
        /// </summary>
        public static string diff_size {
            get {
                return ResourceManager.GetString("diff_size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les dossiers comparés et source diffèrent par les tailles des fichiers.
        /// </summary>
        public static string diff_sizeTip {
            get {
                return ResourceManager.GetString("diff_sizeTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Exporter Excel.
        /// </summary>
        public static string download {
            get {
                return ResourceManager.GetString("download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Extensions à comparer.
        /// </summary>
        public static string extensions_to_compare {
            get {
                return ResourceManager.GetString("extensions_to_compare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ne traiter que les fichiers avec cette ou ces extensions. Sépare les extensions par un virgule, exemple : .dcu, .dll, .exe, .dpr, .bmp, .jpg, .png, .pas, .dfm, .pdf, .xls, *toto*..
        /// </summary>
        public static string extensions_to_compareTip {
            get {
                return ResourceManager.GetString("extensions_to_compareTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Extensions à ignorer.
        /// </summary>
        public static string extensions_to_ignore {
            get {
                return ResourceManager.GetString("extensions_to_ignore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ignorer les fichiers avec cette ou ces extensions. Sépare les extensions par un virgule, exemple : .obj, .ddp, .exe, .vbw, .local, .~*, .pac, .quitter, .bak.
        /// </summary>
        public static string extensions_to_ignoreTip {
            get {
                return ResourceManager.GetString("extensions_to_ignoreTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filtre..
        /// </summary>
        public static string filter {
            get {
                return ResourceManager.GetString("filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Appliquer.
        /// </summary>
        public static string filter_apply {
            get {
                return ResourceManager.GetString("filter_apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier.
        /// </summary>
        public static string filter_files {
            get {
                return ResourceManager.GetString("filter_files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à filtré.
        /// </summary>
        public static string filter_files_filtered {
            get {
                return ResourceManager.GetString("filter_files_filtered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à sélectionné.
        /// </summary>
        public static string filter_files_selected {
            get {
                return ResourceManager.GetString("filter_files_selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à est.
        /// </summary>
        public static string filter_operator_like {
            get {
                return ResourceManager.GetString("filter_operator_like", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à n est pas.
        /// </summary>
        public static string filter_operator_notlike {
            get {
                return ResourceManager.GetString("filter_operator_notlike", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer.
        /// </summary>
        public static string filter_reset {
            get {
                return ResourceManager.GetString("filter_reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les dossiers sont identiques.
        /// </summary>
        public static string folder_are_same {
            get {
                return ResourceManager.GetString("folder_are_same", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier comparé.
        /// </summary>
        public static string folder_compared {
            get {
                return ResourceManager.GetString("folder_compared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modifier un dossier pré-sélectionné à partir de la liste pour le dossier.
        /// </summary>
        public static string folder_comparedTip {
            get {
                return ResourceManager.GetString("folder_comparedTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le dossier %1 n&apos;existe pas, ou n&apos;est pas accessible..
        /// </summary>
        public static string folder_not_exist {
            get {
                return ResourceManager.GetString("folder_not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier source.
        /// </summary>
        public static string folder_reference {
            get {
                return ResourceManager.GetString("folder_reference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modifier un dossier pré-sélectionné à partir de la liste pour le dossier. Le but est de restaurer le dossier vers le dossier source.
        /// </summary>
        public static string folder_referenceTip {
            get {
                return ResourceManager.GetString("folder_referenceTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Saisir des noms de dossier..
        /// </summary>
        public static string folders_toprovide {
            get {
                return ResourceManager.GetString("folders_toprovide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résultat..
        /// </summary>
        public static string groupbox_difference {
            get {
                return ResourceManager.GetString("groupbox_difference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Journal..
        /// </summary>
        public static string groupbox_result {
            get {
                return ResourceManager.GetString("groupbox_result", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cachez la ligne d&apos;avancement..
        /// </summary>
        public static string hideProgressBar {
            get {
                return ResourceManager.GetString("hideProgressBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Licence de MibeTro..
        /// </summary>
        public static string license_title {
            get {
                return ResourceManager.GetString("license_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous devez acheter la version complète de MibeTro pour synchroniser plus de fichiers. Vous pouvez l&apos;acheter en cliquant sur le menu licence..
        /// </summary>
        public static string limit_MAX_FILES {
            get {
                return ResourceManager.GetString("limit_MAX_FILES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Limiter le traitement par taille.
        /// </summary>
        public static string max_size_to_ignore {
            get {
                return ResourceManager.GetString("max_size_to_ignore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ignore les fichiers plus grand que cette taille..
        /// </summary>
        public static string max_size_to_ignoreTip {
            get {
                return ResourceManager.GetString("max_size_to_ignoreTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à À Propos....
        /// </summary>
        public static string menu_about {
            get {
                return ResourceManager.GetString("menu_about", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Comparer un fichier....
        /// </summary>
        public static string menu_compareFile {
            get {
                return ResourceManager.GetString("menu_compareFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir le &amp;dossier comparé.
        /// </summary>
        public static string menu_edit_compared {
            get {
                return ResourceManager.GetString("menu_edit_compared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir le &amp;dossier source.
        /// </summary>
        public static string menu_edit_source {
            get {
                return ResourceManager.GetString("menu_edit_source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Quitter.
        /// </summary>
        public static string menu_exit {
            get {
                return ResourceManager.GetString("menu_exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Exporter.
        /// </summary>
        public static string menu_export {
            get {
                return ResourceManager.GetString("menu_export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Fichier.
        /// </summary>
        public static string menu_file {
            get {
                return ResourceManager.GetString("menu_file", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Aide.
        /// </summary>
        public static string menu_help {
            get {
                return ResourceManager.GetString("menu_help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Aide....
        /// </summary>
        public static string menu_help1 {
            get {
                return ResourceManager.GetString("menu_help1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Importer.
        /// </summary>
        public static string menu_import {
            get {
                return ResourceManager.GetString("menu_import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Rafraîchir.
        /// </summary>
        public static string menu_refresh {
            get {
                return ResourceManager.GetString("menu_refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer l&apos;Historique.
        /// </summary>
        public static string menu_remove_history {
            get {
                return ResourceManager.GetString("menu_remove_history", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer l&apos;ensemble des entrées dans l&apos;historique.
        /// </summary>
        public static string menu_remove_history_Tip {
            get {
                return ResourceManager.GetString("menu_remove_history_Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Sauvegarder.
        /// </summary>
        public static string menu_save {
            get {
                return ResourceManager.GetString("menu_save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchroniser un fichier depuis le &amp;dossier comparé.
        /// </summary>
        public static string menu_sync_compared {
            get {
                return ResourceManager.GetString("menu_sync_compared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchroniser un fichier depuis le &amp;dossier source.
        /// </summary>
        public static string menu_sync_source {
            get {
                return ResourceManager.GetString("menu_sync_source", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Update.
        /// </summary>
        public static string menu_update {
            get {
                return ResourceManager.GetString("menu_update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Il n&apos;y a aucune différence..
        /// </summary>
        public static string no_difference {
            get {
                return ResourceManager.GetString("no_difference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Acheter cette licence d&apos;utilisation.
        /// </summary>
        public static string openBririTec {
            get {
                return ResourceManager.GetString("openBririTec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Écraser les fichiers plus récents.
        /// </summary>
        public static string OverwriteNewerFiles {
            get {
                return ResourceManager.GetString("OverwriteNewerFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Permet d&apos;écraser les fichiers plus récents dans le dossier source.
        /// </summary>
        public static string OverwriteNewerFilesTip {
            get {
                return ResourceManager.GetString("OverwriteNewerFilesTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichiers..
        /// </summary>
        public static string result_col1 {
            get {
                return ResourceManager.GetString("result_col1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier source..
        /// </summary>
        public static string result_col2 {
            get {
                return ResourceManager.GetString("result_col2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dossier comparé..
        /// </summary>
        public static string result_col3 {
            get {
                return ResourceManager.GetString("result_col3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résultat de la comparaison..
        /// </summary>
        public static string result_col4 {
            get {
                return ResourceManager.GetString("result_col4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur.
        /// </summary>
        public static string result_error {
            get {
                return ResourceManager.GetString("result_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sont identiques..
        /// </summary>
        public static string result_idem {
            get {
                return ResourceManager.GetString("result_idem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichiers différents date comp.
        /// </summary>
        public static string result_md5 {
            get {
                return ResourceManager.GetString("result_md5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à C&apos;est le plus récent.
        /// </summary>
        public static string result_newer {
            get {
                return ResourceManager.GetString("result_newer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à N&apos;existe pas..
        /// </summary>
        public static string result_not_exist {
            get {
                return ResourceManager.GetString("result_not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à 
        ///Terminée..
        /// </summary>
        public static string result_numberOfDifferenceTip {
            get {
                return ResourceManager.GetString("result_numberOfDifferenceTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à C&apos;est le plus vieux.
        /// </summary>
        public static string result_older {
            get {
                return ResourceManager.GetString("result_older", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichiers différents taille comp.
        /// </summary>
        public static string result_size {
            get {
                return ResourceManager.GetString("result_size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisés..
        /// </summary>
        public static string result_synchronized {
            get {
                return ResourceManager.GetString("result_synchronized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Élément.
        /// </summary>
        public static string result_title {
            get {
                return ResourceManager.GetString("result_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélectionner un dossier.
        /// </summary>
        public static string select_folder {
            get {
                return ResourceManager.GetString("select_folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Comparaison arrêtée par l&apos;utilisateur..
        /// </summary>
        public static string Synchro_cancelled {
            get {
                return ResourceManager.GetString("Synchro_cancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Comparaison terminée .
        /// </summary>
        public static string Synchro_Compare_done {
            get {
                return ResourceManager.GetString("Synchro_Compare_done", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation terminée .
        /// </summary>
        public static string Synchro_done {
            get {
                return ResourceManager.GetString("Synchro_done", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une erreur est survenue sur le dossier %s. Le dossier n&apos;est peut-être pas accessible..
        /// </summary>
        public static string Synchro_error {
            get {
                return ResourceManager.GetString("Synchro_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prêt..
        /// </summary>
        public static string Synchro_initial {
            get {
                return ResourceManager.GetString("Synchro_initial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Préparation de la synchronisation..
        /// </summary>
        public static string Synchro_prepare {
            get {
                return ResourceManager.GetString("Synchro_prepare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Démarré..
        /// </summary>
        public static string Synchro_start {
            get {
                return ResourceManager.GetString("Synchro_start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analyse de %1 fichiers en cours ..
        /// </summary>
        public static string Synchro_work {
            get {
                return ResourceManager.GetString("Synchro_work", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention, vous n&apos;êtes pas en mode P.P.
        /// </summary>
        public static string warning {
            get {
                return ResourceManager.GetString("warning", resourceCulture);
            }
        }
        
        public static string WidthTextBox {
            get {
                return ResourceManager.GetString("WidthTextBox", resourceCulture);
            }
        }
    }
}
