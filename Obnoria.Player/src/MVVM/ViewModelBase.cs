/*
 * Base for view models, giving change notification plus an empty, overridable Cleanup.
 */
namespace MVVM
{
    public abstract class ViewModelBase : ObservableObject, ICleanup
    {
        public virtual void Cleanup() { }
    }
}
