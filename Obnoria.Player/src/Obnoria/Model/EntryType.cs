/*
 * Playlist entry kinds, numbered from 1, so no member equals the default 0.
 */
namespace Obnoria.Model
{
    public enum EntryType { Content = 1, AdPreroll = 2, AdMidroll = 3, AdPostroll = 4 }
}
