/*
 * Licence service contract exposing only the AsxPlay event.
 */
using Obnoria.Model;

namespace Obnoria.Services
{
    public interface ILicenseService
    {
        event AsxPlayEvent AsxPlay;
    }
}
