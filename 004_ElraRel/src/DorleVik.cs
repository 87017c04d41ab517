using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using System.Diagnostics;


namespace ElraRel {
    /// <summary>
    /// Class dealing with Image utilities for WPF developpment
    /// in a .Net application.
    /// </summary>
    public class DorleVik{

        /// <summary>
        /// Assembly whose embedded images/ folder is used by the pack URI.
        /// </summary>
        public static string mainNamespace = "MibeTro";


        /// <summary>
        /// return the WPF Image of the given file in path .../images/FILENAME_PICTURE.ext
        /// if the file does not exist, return the image from the embedded resources
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        public static Image addImage( string imagename) {
            // A width of -1 leaves the image size unset.
            return addImage(imagename,-1);
        }

        /// <summary>
        /// return the WPF Image of the given file in path .../images/FILENAME_PICTURE.ext
        /// if the file does not exist, return the image from the embedded resources
        /// </summary>
        /// <param name="imagename">file name with extension of the image</param>
        /// <param name="width">>0 =the maximum width of the image</param>
        /// <returns>Image</returns>
        public static Image addImage(string imagename,int width) {


            Image img = new Image();
            // Zero counts as a width; only negative values leave it unset.
            if (width >= 0) { img.Width = width; }

            // The embedded resource image is always built first, so it is returned whenever no
            // local file exists.
            Uri resourceUri = new Uri("/" + mainNamespace + ";component/images/" + imagename, UriKind.Relative);
            img.Source = new BitmapImage(resourceUri);


            // This relative path resolves against the current working directory.
            if (File.Exists("images/" + imagename)) {

                Debug.WriteLine("images/" + imagename);

                Image img2 = new Image();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri("images/" + imagename, UriKind.Relative);
                bi.EndInit();
                img2.Source = bi;
                // The local picture gets MaxWidth, not Width, so one narrower than width keeps its
                // own size.
                if (width >= 0) { img2.MaxWidth = width; }
                return img2;
            }
            else
            {
                Debug.WriteLine("NOT EXITST images/" + imagename);
                return img;
            }
        }
    }
}
