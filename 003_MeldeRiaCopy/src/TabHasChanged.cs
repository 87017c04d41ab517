/*
 * Reports whether a tab has just been selected, from its current selection and the previous call's
 * result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;


namespace MeldeRiaCopy
{
    internal class TabHasChanged {
        bool lastTabSelected = false;
        TabItem item = null;
        
		public TabHasChanged(TabItem tabItem)
		{
			item = tabItem;
		}
    		
        public bool isChanged() 
        {
            Debug.WriteLine("isChanged ");
            // While the tab stays selected, successive calls alternate true and false; an
            // unselected tab gives false, and a null tab returns the previous result unchanged.
            if (item != null) {
                if (item.IsSelected && lastTabSelected == false) {
                    lastTabSelected = true;
                } else {
                    lastTabSelected = false;
                }
            }

            Debug.WriteLine("isChanged " + lastTabSelected);
            return lastTabSelected;
        }
    }

}
