/*
 * Declares one shared integer constant, MaxPlayListItem, set to 4.
 */
namespace Calredex.Downloader.Library.Helpers;

public class ConstantsHelper
{
    public const int MaxPlayListItem = 4;
}
