using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PelreLia.App.Config;
using PelreLia.App.Config.Registry;
using PelreLia.App.Controls;

namespace PelreLia.App
{
	static class Program
	{
		private static string startupPath;
		/// <summary>
		/// The startup path of this application, taking account of a running platform-specific
		/// binary.
		/// </summary>
		public static string StartupPath => startupPath ?? (startupPath = GetStartupPath());

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(true);
			// Mono: libgdiplus draws text through Pango, which knows only the fonts there when it
			// first draws, so the embedded fonts are loaded before any window is made.
			foreach (var font in Fonts.TimeFonts) _ = font.FontFamily;
			_ = Fonts.FontAwesome;
			_ = Fonts.LatoHeavy;
			string dataArg = null;
			// Arguments starting with "-" become lowercase flags without the dash. The first other
			// argument is the data path, and any later ones are ignored.
			foreach (var arg in args)
			{
				if (arg.StartsWith("-"))
				{
					flags.Add(arg.Substring(1).ToLowerInvariant());
				}
				else if (dataArg == null)
				{
					dataArg = arg;
				}
			}

			if (dataArg != null)
			{
				// Anything with a drive colon or a leading backslash is taken as absolute. In that
				// case the share prompt is skipped and the launch folder is used as the startup
				// path.
				if (dataArg.Contains(":") || dataArg.StartsWith(@"\"))
				{
					Settings.DataPath = dataArg;
					startupPath = Application.StartupPath;
				}
				else
				{
					// Reading StartupPath here resolves it through GetStartupPath, which may
					// prompt.
					Settings.DataPath = Path.Combine(StartupPath, dataArg);
				}
			}
			else
			{
				// Resolved before the main form opens, so any share prompt appears first.
				startupPath = GetStartupPath();
			}

			Application.Run(new MainFrm());
		}

		private static string GetStartupPath()
		{
			// You must take thy chances when your app exists in a shared directory.
			if (Application.StartupPath.StartsWith(@"\\"))
			{
				// The saved UNC behaviour is looked up per launch folder. "Local" uses the common
				// application data folder.
				var settings = RegistrySettings.ForInstance(Application.StartupPath);
				var behaviour = settings.UncBehaviour;
				var localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PelreLia");

				if (behaviour == "Local")
				{
					return localPath;
				}

				if (behaviour == "Network")
				{
					return Application.StartupPath;
				}

				// Unspecified behaviour; ask, then save if the user decided to remember their choice.
				var prompt = new FrmUncPrompt();
				prompt.ShowDialog();
				// The choice is saved only when RememberChoice is set. Any choice other than
				// "Local" uses the share.
				if (prompt.RememberChoice)
				{
					settings.UncBehaviour = prompt.Choice;
				}

				if (prompt.Choice == "Local")
				{
					return localPath;
				}
				return Application.StartupPath;
			}

			return Application.StartupPath;
		}

		/// <summary>
		/// The flag must be given in lowercase and without the dash.
		/// </summary>
		public static bool HasFlag(string flag)
		{
			return flags.Contains(flag);
		}

		private static readonly ISet<string> flags = new HashSet<string>();
		private static void UnhandledException(object sender, ThreadExceptionEventArgs e)
		{
			MessageBox.Show(e.Exception.GetType().Name + ": " + e.Exception.Message);
		}
	}
}
