/*
 * Contract for objects offering a single Cleanup call, which ViewModelBase implements as an empty
 * default.
 */
namespace MVVM
{
    public interface ICleanup
    {
        void Cleanup();
    }
}
