/*
 * Starts the WPF application by hand: shows a splash image that closes itself, then creates the
 * App, loads its XAML and runs it.
 */
using System;
using System.Windows;

namespace MeldeRiaCopy
{
	/// <summary>
	/// Logique d'interaction pour App.xaml
	/// </summary>
	public partial class App : Application
	{
		[STAThread]
		public static void Main()
		{
			SplashScreen splash = new SplashScreen("images/nlogo_splashscreen.png");
      		splash.Show(true);
      		
      		App app = new App(); 
			app.InitializeComponent();
			app.Run();
		}
	}
}
