/*
 * Player screen states: start, end, end with suggestions, open and not started.
 */
namespace Obnoria.Model
{
    public enum PlayerMode { Start, End, EndSuggestions, Open, NotStarted }
}
