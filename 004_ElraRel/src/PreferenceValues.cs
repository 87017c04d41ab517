using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ElraRel
{
    /// <summary>
    /// Garde, par clé et par application, les dernières valeurs saisies (la plus récente en tête,
    /// au plus maxValues, sans doublon) dans les préférences de l'utilisateur, et en remplit les
    /// listes déroulantes.
    /// </summary>
    public class PreferenceValues
    {
        private UserPref userPref;
        private int maxValues;
        private const char separator = '\n';

        public PreferenceValues(string application, int maxValues)
        {
            userPref = new UserPref(application);
            this.maxValues = maxValues;
        }

        private List<string> getLastValues(string key)
        {
            string values = userPref.getValue(key, "");
            if (values.Length == 0)
                return new List<string>();
            return values.Split(separator).ToList();
        }

        /// <summary>
        /// Met la valeur en tête de l'historique. Retourne vrai quand l'historique a changé.
        /// </summary>
        public bool setLastValue(string key, string value)
        {
            List<string> values = getLastValues(key);
            if (values.Count > 0 && values[0] == value)
                return false;
            values.Remove(value);
            values.Insert(0, value);
            if (values.Count > maxValues)
                values.RemoveRange(maxValues, values.Count - maxValues);
            userPref.setValue(key, String.Join(separator.ToString(), values));
            return true;
        }

        /// <summary>
        /// La dernière valeur enregistrée, ou null
        /// </summary>
        public string getLastValue(string key)
        {
            return getLastValues(key).FirstOrDefault();
        }

        public void destroyLastValues(string key)
        {
            userPref.setValue(key, "");
        }

        public void setComboBox(string key, ComboBox comboBox)
        {
            comboBox.Items.Clear();
            foreach (string value in getLastValues(key))
                comboBox.Items.Add(value);
            if (comboBox.Items.Count > 0)
                comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// L'historique suivi des valeurs par défaut absentes, puis selected est choisi
        /// </summary>
        public void setComboBox(string key, ComboBox comboBox, string[] defaultValues, string selected)
        {
            setComboBox(key, comboBox);
            foreach (string value in defaultValues)
                if (!comboBox.Items.Contains(value))
                    comboBox.Items.Add(value);
            comboBox.SelectedItem = selected;
            comboBox.Text = selected;
        }

        /// <summary>
        /// Trie les éléments séparés par separator : ".b,.a" donne ".a,.b"
        /// </summary>
        public static string sortString(string values, char separator)
        {
            List<string> items = values.Split(separator).ToList();
            items.Sort(StringComparer.Ordinal);
            return String.Join(separator.ToString(), items);
        }
    }
}
