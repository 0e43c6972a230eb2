/*
 * Callback to play an AsxRef, with a fallback flag and a keep-position flag.
 */
using Obnoria.Model;

namespace Obnoria.Services
{
    public delegate void AsxPlayEvent(AsxRef asxRef, bool isFallback, bool keepPosition);
}
