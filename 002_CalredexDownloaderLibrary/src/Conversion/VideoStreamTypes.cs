/*
 * Stream formats without explicit values, so FLV is 0 and AVI is 7.
 */
namespace Calredex.Downloader.Library.Conversion;
public enum VideoStreamTypes
{
	FLV,
	F4V,
	M4V,
	MP4,
	WebM,
	ThreeGP,
	AudioOnly,
	AVI
}
