using System;
using System.Windows.Input;

namespace Common.Utilities
{
	/// <summary>
	/// A command that runs its action on every tap; it can always run.
	/// </summary>
	public class ClickCommand : ICommand
	{
		readonly Action<object> action;

		public ClickCommand(Action action) : this(_ => action?.Invoke())
		{
		}

		public ClickCommand(Action<object> action)
		{
			this.action = action;
		}

		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter)
		{
			action?.Invoke(parameter);
		}
	}
}
