/*
 * Serializable stream kinds with explicit values 0 to 2 that stay fixed if members are reordered.
 */
using System;

namespace Calredex.Downloader.Library.ViewModels.SingleVideo;

[Serializable]
public enum StreamType
{
	AudioOnly = 0,
	VideoOnly = 1,
	VideoAndAudio = 2
}
