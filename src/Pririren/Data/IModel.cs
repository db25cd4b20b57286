using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pririren.Data
{
	/// <summary>
	/// A model, which raises its PropertyChanged event through OnPropertyChanged.
	/// </summary>
	public interface IModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Public so Changed can raise the event; called from a setter, Changed passes that
		/// property's name through CallerMemberName.
		/// </summary>
		void OnPropertyChanged(object sender, PropertyChangedEventArgs args);
	}

	public static class ModelExtensions
	{
		/// <summary>
		/// Raises the PropertyChanged event of the model for the calling property.
		/// </summary>
		public static void Changed(this IModel model, [CallerMemberName] string propertyName = null)
			=> model.OnPropertyChanged(model, new PropertyChangedEventArgs(propertyName));
	}
}
