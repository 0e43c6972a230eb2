/*
 * Two-state status, internal to the assembly, whose default value is INITIALIZING.
 */
namespace Obnoria.Controls
{
    enum InternalStatus
    {
        INITIALIZING,
        READY
    }
}
