/*
 * Five positions: the four corners and the center.
 */
namespace Calredex.Downloader.Library.Conversion;

public enum ItemPosition
{
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
	Center
}
