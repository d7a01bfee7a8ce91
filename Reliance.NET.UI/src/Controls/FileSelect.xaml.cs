/*
 * Names the kinds of file an action can target: firmware, image or configuration.
 */
namespace Reliance.NET.UI.Controls
{
    public enum FileActionTypeHint
    {
        Firwmare,
        Image,
        Config
    }
}
