/*
 * Base for view models that raise PropertyChanged by property name; nothing is raised when no
 * handler is subscribed.
 */
using System.ComponentModel;

namespace SchLibGenerationTool.ViewModel
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
