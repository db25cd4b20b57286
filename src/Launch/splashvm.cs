/*
 * Supplies the splash screen's logo image path and EULA document path, both under a Catapult
 * subfolder beside the executing assembly.
 */
using System.ComponentModel;
using System.Reflection;
using System.IO;

using Pririren.Client;
using Pririren.Diagnostics;

namespace Pririren.Catapult.ViewModels
{
	public class SplashVM : IViewModel
	{
		private readonly TraceDelegate Trace;

		public string SplashLogo { get; private set; }
		public string EULAPath { get; private set; }

		public SplashVM()
		{
			Trace = TraceManager.GetTraceDelegate(this);
			
			// Paths are computed once at construction and are not checked for existence, so a
			// missing file surfaces only when used.
			SplashLogo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Catapult/SplashLogo.png");
			EULAPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Catapult/EULA.pdf");
		}

		void IViewModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
			=> PropertyChanged?.Invoke(sender, args);

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
