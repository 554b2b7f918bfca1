using System;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A command made of an action and an optional condition; without a condition it can always
    /// execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private Action execute;
        private Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return canExecute == null || canExecute();
        }

        public void Execute()
        {
            execute();
        }
    }
}
