using System.IO;
using System.Reflection;
using System.ComponentModel;

using Pririren.Catapult.Configuration;
using Pririren.Client;
using Pririren.Diagnostics;

namespace Pririren.Catapult
{
	/// <summary>
	/// Implements a Catapult Viewer ViewModel.
	/// </summary>
	public class CatapultVM : IViewModel
	{
		private readonly TraceDelegate Trace;

		/// <summary>
		/// Gets the configuration element.
		/// </summary>
		public CatapultConfiguration Configuration => _configuration;

		/// <summary>
		/// Gets/sets the active view model.
		/// </summary>
		public IViewModel ActiveViewModel
		{
			get { return _activeViewModel; }
			set
			{
				_activeViewModel = value;
				// Notifies bindings so the shown view follows the new model; raised on every set,
				// even when the same instance is assigned again.
				this.Changed("ActiveViewModel");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public CatapultVM()
		{
			Trace = TraceManager.GetTraceDelegate(this);
			// Configuration is read once, from Catapult/Catapult.config.xml beside the executing
			// assembly, so the working directory does not matter.
			_configuration = CatapultConfiguration.LoadConfiguration(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Catapult/Catapult.config.xml"));
		}

		/// <summary>
		/// Forwards notifications raised through IViewModel to PropertyChanged subscribers.
		/// </summary>
		void IViewModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
			=> PropertyChanged?.Invoke(sender, args);

		#region - Fields -

		private CatapultConfiguration _configuration;
		private IViewModel _activeViewModel;

		#endregion
	}
}
