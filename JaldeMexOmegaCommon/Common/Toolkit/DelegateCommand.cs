/*
 * Wraps delegates as WPF commands, with or without a typed parameter. CanExecuteChanged hands its
 * handlers to CommandManager.RequerySuggested, so a bound control asks CanExecute again whenever
 * WPF requeries commands, not when the predicate's inputs change. Without a predicate the command
 * is always enabled.
 */
using System;
using System.Windows.Input;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Command running an action, enabled while its optional predicate says so.
	/// </summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action execute;
		private readonly Func<bool> canExecute;

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Runs nothing and is always enabled.
		/// </summary>
		public DelegateCommand() : this(() => { })
		{
		}

		public DelegateCommand(Action execute) : this(execute, null)
		{
		}

		public DelegateCommand(Action execute, Func<bool> canExecute)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute();
		}

		public void Execute(object parameter)
		{
			execute();
		}
	}

	/// <summary>
	/// Command running an action on its parameter, enabled while its optional predicate says so.
	/// </summary>
	public class DelegateCommand<T> : ICommand
	{
		private readonly Action<T> execute;
		private readonly Func<T, bool> canExecute;

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public DelegateCommand(Action<T> execute) : this(execute, null)
		{
		}

		public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			// The parameter must be a T, or null when T is a reference or nullable type; anything
			// else throws on the cast, here and in Execute.
			return canExecute == null || canExecute((T)parameter);
		}

		public void Execute(object parameter)
		{
			execute((T)parameter);
		}
	}
}
