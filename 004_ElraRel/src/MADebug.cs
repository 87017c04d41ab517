using System.Diagnostics;

namespace ElraRel
{
    /// <summary>
    /// Trace écrite sur la sortie de débogage seulement quand son drapeau est vrai
    /// </summary>
    public static class MADebug
    {
        public static void WriteLine(bool debug, object msg)
        {
            if (debug)
                Debug.WriteLine(msg);
        }
    }
}
