using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Pririren.Client
{
	/// <summary>
	/// A view model, which raises its PropertyChanged event through OnPropertyChanged.
	/// </summary>
	public interface IViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Public so the Changed extension can raise the event from outside the implementing class,
		/// passing the view model as sender.
		/// </summary>
		void OnPropertyChanged(object sender, PropertyChangedEventArgs args);
	}

	public static class ViewModelExtensions
	{
		/// <summary>
		/// Raises the PropertyChanged event of the view model for the calling property.
		/// </summary>
		public static void Changed(this IViewModel viewModel, [CallerMemberName] string propertyName = null)
			=> viewModel.OnPropertyChanged(viewModel, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// Gives null both when DataContext is unset and when it holds another type, so callers must
	/// check before use.
	/// </summary>
	public static class FrameworkElementExtensions
	{
		/// <summary>
		/// Gets the DataContext of the element as a T, null when it is not one.
		/// </summary>
		public static T VM<T>(this FrameworkElement element) where T : class
			=> element.DataContext as T;
	}
}
