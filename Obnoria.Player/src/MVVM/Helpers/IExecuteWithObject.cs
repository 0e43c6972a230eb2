/*
 * Contract for running an action that takes an untyped object argument.
 */
namespace MVVM.Helpers
{
    public interface IExecuteWithObject
    {
        void ExecuteWithObject(object parameter);
    }
}
