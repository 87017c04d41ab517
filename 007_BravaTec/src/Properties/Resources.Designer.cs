namespace BravaTec.Properties {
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
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BravaTec.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à OtoCopy Daemon.
        /// </summary>
        internal static string app {
            get {
                return ResourceManager.GetString("app", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Impossible de copier &apos;%1&apos; vers &apos;%2&apos;.
        /// </summary>
        internal static string error_copy {
            get {
                return ResourceManager.GetString("error_copy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Arrêt du programme.
        /// </summary>
        internal static string execution_stop {
            get {
                return ResourceManager.GetString("execution_stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Erreur lors de suppresssion sur %1.
        /// </summary>
        internal static string execution_trace_bad_apply_delete {
            get {
                return ResourceManager.GetString("execution_trace_bad_apply_delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Erreur lors du changement de nom de &apos;%1&apos; vers &apos;%2&apos;.
        /// </summary>
        internal static string execution_trace_bad_apply_rename {
            get {
                return ResourceManager.GetString("execution_trace_bad_apply_rename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Erreur lors de copie de %1 vers %2 .
        /// </summary>
        internal static string execution_trace_bad_apply_save {
            get {
                return ResourceManager.GetString("execution_trace_bad_apply_save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Erreur seulement %1 sur %2 ont été ajouté pour être copié .
        /// </summary>
        internal static string execution_trace_bad_save {
            get {
                return ResourceManager.GetString("execution_trace_bad_save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à /!\ IMPOSSIBLE D&apos;ECIRE DANS LA BASE DE DONNEE LIBELLE_BR364 DES STATISTICS.
        /// </summary>
        internal static string execution_trace_statistic_save {
            get {
                return ResourceManager.GetString("execution_trace_statistic_save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Le dossier &apos;%1&apos; n&apos;existe pas ou n&apos;est pas accessible, indiquez un autre dossier !.
        /// </summary>
        internal static string folder_not_found {
            get {
                return ResourceManager.GetString("folder_not_found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Démarre la surveillance du projet &apos;%1&apos;, chemin &apos;%2&apos;.
        /// </summary>
        internal static string start_watcher {
            get {
                return ResourceManager.GetString("start_watcher", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Stop surveillance du projet &apos;%1&apos; du dossier &apos;%2&apos;.
        /// </summary>
        internal static string stop_watcher {
            get {
                return ResourceManager.GetString("stop_watcher", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Mise en pause du travail en cours.
        /// </summary>
        internal static string suspend {
            get {
                return ResourceManager.GetString("suspend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherchent une chaîne localisée semblable à Trop de modifications, à partir de %1, : copie du dossier.
        /// </summary>
        internal static string too_much_modification {
            get {
                return ResourceManager.GetString("too_much_modification", resourceCulture);
            }
        }
    }
}
