/*
 * Builds one lazily created catalogue of predefined conversion profiles and sorts it into named
 * format groups. The private constructor first fills DefaultProfiles through DoInitProfiles, which
 * ends by copying every entry into Profiles. It then registers fifteen group labels with their
 * file-format strings. Each label becomes a ProfileGroups entry by filtering DefaultProfiles on an
 * exact FileFormat match, so the groups depend on the profile list being complete before the loop
 * runs. All of this happens once, on the first read of Instance, and nothing here rebuilds the
 * collections later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calredex.Downloader.Library.Conversion
{
    /// <summary>
    /// Exposes the catalogue as plain public lists and dictionaries. Callers read them, and can
    /// change them, directly, because no member here wraps or copies them on access.
    /// </summary>
    public class ConversionProfileManager
    {
        /// <summary>
        /// Backing field for Instance. It stays null until Instance is first read and then keeps
        /// the one manager created there.
        /// </summary>
        private static ConversionProfileManager _instance;

        /// <summary>
        /// On the first read _instance is null, so the right side of ?? constructs a manager,
        /// stores it and returns it. Every later read returns that same object, so the full profile
        /// setup in the constructor runs only once per stored instance.
        /// </summary>
        public static ConversionProfileManager Instance => _instance ?? (_instance = new ConversionProfileManager());

        /// <summary>
        /// Built-in profiles, in the order DoInitProfiles adds them. Grouping reads this list, not
        /// Profiles. The property has no setter, but the list itself can still be changed.
        /// </summary>
        public List<VideoConversionProfile> DefaultProfiles { get; } = new List<VideoConversionProfile>();
        
        /// <summary>
        /// Starts as a separate list with the same entries as DefaultProfiles, filled by the
        /// AddRange at the end of DoInitProfiles. Entries added here later reach neither
        /// DefaultProfiles nor any group list.
        /// </summary>
        public List<VideoConversionProfile> Profiles { get; } = new List<VideoConversionProfile>();

        /// <summary>
        /// Maps each label from ProfileGroupNames to the profiles whose FileFormat equals that
        /// label's format string. A format with no label, such as "gif" or "aac", leaves its
        /// profiles out of every group.
        /// </summary>
        public Dictionary<string, List<VideoConversionProfile>> ProfileGroups = new Dictionary<string, List<VideoConversionProfile>>();

        /// <summary>
        /// Maps a display label to the FileFormat string used for matching. Keys are unique but
        /// values are not: two labels share "ogg". This is a public field, so callers can edit it,
        /// but ProfileGroups is not recomputed when they do.
        /// </summary>
        public Dictionary<string, string> ProfileGroupNames = new Dictionary<string, string>();

        /// <summary>
        /// Private, so outside code can only get a manager through Instance. The order of steps
        /// matters: profiles first, then labels, then grouping.
        /// </summary>
        private ConversionProfileManager()
        {
            // This has to run before the grouping loop. If it ran after, every filter would scan
            // an empty DefaultProfiles and each group would get an empty list.
            DoInitProfiles();

            // Video container labels. Dictionary.Add throws ArgumentException on a repeated key,
            // so adding the same label twice would make the constructor, and with it the first
            // Instance read, fail.
            ProfileGroupNames.Add("AVI", "avi");
            ProfileGroupNames.Add("MP4", "mp4");
            ProfileGroupNames.Add("WMV", "wmv");
            ProfileGroupNames.Add("MPEG", "mpeg");
            ProfileGroupNames.Add("MOV", "mov");
            ProfileGroupNames.Add("MKV", "mkv");
            ProfileGroupNames.Add("3GP", "3gp");
            // Uses the same "ogg" value as "OGG Audio" below. The filter cannot tell them apart,
            // so both groups receive the two Theora video profiles and the audio-only one.
            ProfileGroupNames.Add("OGG Video", "ogg");

            // Audio labels. AudioHQ and AudioLQ also have FileFormat "mp3", so the MP3 group ends
            // up holding seven profiles.
            ProfileGroupNames.Add("MP2", "mp2");
            ProfileGroupNames.Add("MP3", "mp3");
            ProfileGroupNames.Add("AC3", "ac3");
            ProfileGroupNames.Add("WMA", "wma");
            // The keys differ, so Add succeeds even though the value repeats. The loop then builds
            // two separate lists holding the same three profiles in the same order.
            ProfileGroupNames.Add("OGG Audio", "ogg");
            // WAV and FLAC each match exactly one profile, so each of their groups has a single
            // entry.
            ProfileGroupNames.Add("WAV", "wav");
            ProfileGroupNames.Add("FLAC", "flac");


            // Visits every label once. The loop adds only to ProfileGroups, never to
            // ProfileGroupNames, so enumerating these Keys stays valid while the other dictionary
            // grows.
            foreach (var group in ProfileGroupNames.Keys)
            {
                // The key comes from this same dictionary, so the indexer lookup cannot miss.
                string groupFileFormat = ProfileGroupNames[group];
                // String == is an ordinal, case-sensitive comparison, so "MP4" would not match
                // "mp4". Where keeps list order: for "avi" it yields the five AVI profiles in the
                // order they were added, from 1920x1080 down to 320x240.
                IEnumerable<VideoConversionProfile> profs = from q in DefaultProfiles where q.FileFormat == groupFileFormat select q;

                // ToList runs the deferred query now and stores a new list, so the group is a
                // snapshot that later changes to DefaultProfiles don't touch. A label with no
                // match would still get an entry, with an empty list. For example, "MP4" yields
                // eleven entries: the four Computer MP4 profiles, then the two Original ones, then
                // the five VideoOptionMP4 ones.
                ProfileGroups.Add(group, profs.ToList());

            }

        }

        /// <summary>
        /// Appends every built-in profile to DefaultProfiles in a fixed order, then copies them
        /// into Profiles. It never clears either list, so a second call would add each entry again
        /// to both lists. Each of the 71 entries has its own Identity, but Name repeats: there are
        /// two UHD8K, two UHD, two "MP4 (FHD)" and two "MP4 (HD)" names. Only Identity tells these
        /// pairs apart.
        /// </summary>
        private void DoInitProfiles()
        {

            // 8K entry for the Computer target. It sets only height, frame rate, stream type and
            // flags, so codecs, width and bitrates keep whatever VideoConversionProfile starts
            // them at. 8KMP4 further down is the other premium entry with this Name.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = MP4ProfilesQuality.UHD8K,
                Identity = "Video8K",
                CreationDate = new DateTime(2014, 6, 6),
                FileFormat = "mp4",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 8000,
                Height = 4320,
                PreferedStreamType = VideoStreamTypes.MP4,
                Fps = 60,
                IsPredefinedFormat = true,
                IsPremium = true
            });

            // Same shape as the 8K entry, with Height 2160 and PreferedQuality 4000 instead of
            // 8000. Its Original-target twin with the same Name is 4KMP4.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = MP4ProfilesQuality.UHD,
                 Identity = "Video4K",
                 Height = 2160,
                CreationDate = new DateTime(2014, 6, 6),
                FileFormat = "mp4",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 4000,
                PreferedStreamType = VideoStreamTypes.MP4,
                Fps = 60,
                IsPredefinedFormat = true,
                IsPremium = true

            });

            // Unlike the libx264 entry with the same Name further down, this one puts mpeg4 video
            // and libmp3lame audio into the mp4 container. It also sets TryOriginal, and it is the
            // only entry that sets UseMotionEstimation, here to false.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 (" + ProfilesQuality.FHD + ")",
                 Identity = "VideoFHD",
                CreationDate = new DateTime(2014, 6, 6),
                FileFormat = "mp4",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                 Width = 1920,
                 Height = 1080,
                AudioBitrate = 196,
                PreferedQuality = 2000,
                TryOriginal = true,
                PreferedStreamType = VideoStreamTypes.MP4,
                UseMotionEstimation = false,
                IsPredefinedFormat = true,

            });

            // The 1280x720 counterpart of VideoFHD, with the same codecs and TryOriginal. It uses
            // AudioBitrate 128 instead of 196 and PreferedQuality 1000 instead of 2000, and its
            // Name equals that of VideoOptionMP4720.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 (" + ProfilesQuality.HD + ")",
                Identity = "VideoLQ",
                CreationDate = new DateTime(2014, 9, 01),
                FileFormat = "mp4",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 128,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,

                TryOriginal = true,
                PreferedStreamType = VideoStreamTypes.MP4,
                IsPredefinedFormat = true,


            });

            // An MP3 entry marked audio-only in two ways: PreferedStreamType AudioOnly and
            // VideoCodec "noVideo". It encodes at 192, the same bitrate as AudioOptionMP3192.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AudioHQ",
                Identity = "AudioHQ",
                PreferedStreamType = VideoStreamTypes.AudioOnly,
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 192,
                PreferedQuality = 100,

                IsPredefinedFormat = true
            });

            // Differs from AudioHQ only in Name, Identity, AudioBitrate 128 instead of 192, and
            // PreferedQuality 1 instead of 100.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AudioLQ",
                Identity = "AudioLQ",
                PreferedStreamType = VideoStreamTypes.AudioOnly,
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 128,
                PreferedQuality = 1,


                IsPredefinedFormat = true
            });


            // The only entry with TargetDevices.Gif. It sets no AudioCodec, stream type or size.
            // No label maps to "gif", so it appears in DefaultProfiles and Profiles but in no
            // group.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "Gif",
                Identity = "GifHQ",
                CreationDate = new DateTime(2016, 3, 8),
                FileFormat = "gif",
                VideoCodec = "gif",
                TargetDevice = VideoConversionProfile.TargetDevices.Gif,
                PreferedQuality = 1,

                IsPredefinedFormat = true
            });


            // First of five AVI profiles, all using PreferedStreamType AVI, mpeg4 video and
            // libfaac audio. From 1080p down, VideoBitrate goes 4700, 3000, 1700, 1500, 800 and
            // AudioBitrate goes 320, 320, 256, 128, 128.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AVI (" + ProfilesQuality.FHD + ")",
                PreferedStreamType = VideoStreamTypes.AVI,


                Identity = "VideoOptionAVIHD1080",
                CreationDate = new DateTime(2014, 9, 1),
                FileFormat = "avi",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 2000,
                Width = 1920,
                Height = 1080,
                VideoBitrate = 4700,


                IsPredefinedFormat = true
            });

            // Keeps the 320 audio bitrate of the 1080p AVI entry but lowers PreferedQuality from
            // 2000 to 1000.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AVI (" + ProfilesQuality.HD + ")",
                PreferedStreamType = VideoStreamTypes.AVI,


                Identity = "VideoOptionAVIHD720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "avi",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,
                VideoBitrate = 3000,


                IsPredefinedFormat = true
            });

            // PreferedQuality stays at 1000, as for 720p, while VideoBitrate drops to 1700.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AVI (" + ProfilesQuality.SD576 + ")",
                PreferedStreamType = VideoStreamTypes.AVI,


                Identity = "VideoOptionAVIDVD",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "avi",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 256,
                PreferedQuality = 1000,
                Width = 720,
                Height = 576,
                VideoBitrate = 1700,


                IsPredefinedFormat = true
            });

            // The first AVI entry with PreferedQuality 100.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                 Name = "AVI (" + ProfilesQuality.SD480 + ")",
                 PreferedStreamType = VideoStreamTypes.AVI,


                Identity = "VideoOptionAVI640",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "avi",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                 Width = 640,
            Height = 480,
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 128,
                PreferedQuality = 100,

                VideoBitrate = 1500,


                IsPredefinedFormat = true
            });

            // The smallest AVI entry, and the only AVI entry with PreferedQuality 1.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AVI (" + ProfilesQuality.QVGA + ")",
                PreferedStreamType = VideoStreamTypes.AVI,


                Identity = "VideoOptionAVI320",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "avi",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                Width = 320,
                Height = 240,
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 128,
                PreferedQuality = 1,
                VideoBitrate = 800,


                IsPredefinedFormat = true
            });

             // One of the only two entries with TargetDevices.Original. Both set VideoBitrate
             // 45000 and PreferedQuality 10000, the highest PreferedQuality in the list, and give
             // a height but no width or codecs.
             DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = MP4ProfilesQuality.UHD8K,
                IsPremium = true,

                Identity = "8KMP4",
                PreferedStreamType = VideoStreamTypes.MP4,
                CreationDate = new DateTime(2014, 6, 6),
                FileFormat = "mp4",
                TargetDevice = VideoConversionProfile.TargetDevices.Original,
                PreferedQuality = 10000,
                
                VideoBitrate = 45000,

                IsPredefinedFormat = true,
                Height = 4320
            });

            // Differs from 8KMP4 only in Name, Identity, and Height 2160 instead of 4320.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = MP4ProfilesQuality.UHD,
                IsPremium = true,

                Identity = "4KMP4",
                PreferedStreamType = VideoStreamTypes.MP4,
                CreationDate = new DateTime(2014, 6, 6),
                FileFormat = "mp4",
                TargetDevice = VideoConversionProfile.TargetDevices.Original,
                PreferedQuality = 10000,
                
                VideoBitrate = 45000,

                IsPredefinedFormat = true,
                Height = 2160
            });

             // First of five VideoOptionMP4 entries. The three largest use libx264 and the two
             // smallest use mpeg4, all with libfaac audio. This entry has the same Name as
             // VideoFHD.
             DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 (" + ProfilesQuality.FHD + ")",
                PreferedStreamType = VideoStreamTypes.MP4,

                Identity = "VideoOptionMP41080",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp4",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 1000,
                Width = 1920,
                Height = 1080,
                VideoBitrate = 4600,

                IsPredefinedFormat = true
            });

            // Has the same Name as VideoLQ, but uses libx264 and a fixed VideoBitrate of 3000.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 (" + ProfilesQuality.HD + ")",
                PreferedStreamType = VideoStreamTypes.MP4,

                Identity = "VideoOptionMP4720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp4",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,
                VideoBitrate = 3000,

                IsPredefinedFormat = true
            });

            // Uses VideoBitrate 1700 and AudioBitrate 256, the same numbers as the AVI and MOV
            // entries at 720x576.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 (" + ProfilesQuality.SD576 + ")",
                PreferedStreamType = VideoStreamTypes.MP4,

                Identity = "VideoOptionMP4DVD",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp4",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 256,
                PreferedQuality = 1000,
                Width = 720,
                Height = 576,
                VideoBitrate = 1700,

                IsPredefinedFormat = true
            });

             // The first VideoOptionMP4 entry on mpeg4 video. AudioBitrate 150 appears here and in
             // the 320x240 entry below, and in no other profile.
             DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 ("+ProfilesQuality.SD480+")",
                PreferedStreamType = VideoStreamTypes.MP4,

                Identity = "VideoOptionMP4TV",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp4",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 150,
                PreferedQuality = 100,
                Width = 640,
                Height = 480,
                VideoBitrate = 1500,

                IsPredefinedFormat = true
            });

             // VideoBitrate 800, the same as the 320x240 AVI entry.
             DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP4 ("+ProfilesQuality.QVGA+")",
                PreferedStreamType = VideoStreamTypes.MP4,

                Identity = "VideoOptionMP4Mobile",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp4",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 150,
                PreferedQuality = 100,
                Width = 320,
                Height = 240,
                VideoBitrate = 800,


                IsPredefinedFormat = true
            });

            // Five MPEG-container profiles pair mpeg4 video with libmp3lame audio and set no
            // PreferedStreamType. From 1920x1080 down to 320x240, VideoBitrate goes 5000, 4000,
            // 3000, 2000, 500.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MPEG (" + ProfilesQuality.FHD+")",

                Identity = "VideoOptionMpegHD1080",
                CreationDate = new DateTime(2014, 9, 1),
                FileFormat = "mpeg",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                VideoBitrate = 5000,
                AudioBitrate = 256,
                PreferedQuality = 1000,
                Width = 1920,
                Height = 1080,


                IsPredefinedFormat = true
            });

            // Audio stays at 256, as in the 1080p MPEG entry.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MPEG (" + ProfilesQuality.HD + ")",

                Identity = "VideoOptionMpegHD720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mpeg",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                VideoBitrate = 4000,
                AudioBitrate = 256,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,


                IsPredefinedFormat = true
            });

            // Audio drops to 192 here, while PreferedQuality stays at 1000.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MPEG (" + ProfilesQuality.SD576 + ")",

                Identity = "VideoOptionMpegDVD",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mpeg",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                VideoBitrate = 3000,
                AudioBitrate = 192,
                PreferedQuality = 1000,
                Width = 720,
                Height = 576,


                IsPredefinedFormat = true
            });

            // Both PreferedQuality, which drops to 100, and audio, which drops to 128, step down
            // at this size.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MPEG (" + ProfilesQuality.SD480 + ")",

                Identity = "VideoOptionMpegTV",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mpeg",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                VideoBitrate = 2000,
                AudioBitrate = 128,
                PreferedQuality = 100,
                Width = 640,
                Height = 480,


                IsPredefinedFormat = true
            });

            // VideoBitrate 500 is a quarter of the 2000 used at 640x480.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MPEG (" + ProfilesQuality.QVGA + ")",

                Identity = "VideoOptionMpegMobile",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mpeg",
                VideoCodec = "mpeg4",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                VideoBitrate = 500,
                AudioBitrate = 128,
                PreferedQuality = 100,
                Width = 320,
                Height = 240,


                IsPredefinedFormat = true
            });

            // Five WMV profiles use wmv2 video and wmav2 audio. At each of their five sizes, their
            // video bitrate is the highest of any entry with that width and height: 10000, 7000,
            // 5000, 3500, 1500.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMV (" + ProfilesQuality.FHD + ")",

                Identity = "VideoOptionWMVHD1080",
                CreationDate = new DateTime(2014, 9, 1),
                FileFormat = "wmv",
                VideoCodec = "wmv2",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 2000,
                Width = 1920,
                Height = 1080,
                VideoBitrate = 10000,
                AudioBitrate = 256,

                IsPredefinedFormat = true
            });


            // Video drops to 7000 while audio stays at 256.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMV (" + ProfilesQuality.HD + ")",

                Identity = "VideoOptionWMVHD720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wmv",
                VideoCodec = "wmv2",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,
                VideoBitrate = 7000,
                AudioBitrate = 256,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMV (" + ProfilesQuality.SD576 + ")",

                Identity = "VideoOptionWMVDVD",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wmv",
                VideoCodec = "wmv2",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1000,
                Width = 720,
                Height = 576,
                VideoBitrate = 5000,
                AudioBitrate = 192,

                IsPredefinedFormat = true
            });

            // PreferedQuality falls from 1000 to 100 at this size, as it does in the MPEG group.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMV (" + ProfilesQuality.SD480 + ")",

                Identity = "VideoOptionWMVTV",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wmv",
                VideoCodec = "wmv2",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                Width = 640,
                Height = 480,
                VideoBitrate = 3500,
                AudioBitrate = 128,

                IsPredefinedFormat = true
            });

            // VideoBitrate 1500, the figure the AVI and MP4 groups use at 640x480.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMV (" + ProfilesQuality.QVGA + ")",

                Identity = "VideoOptionWMVMobile",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wmv",
                VideoCodec = "wmv2",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                Width = 320,
                Height = 240,
                VideoBitrate = 1500,
                AudioBitrate = 128,

                IsPredefinedFormat = true
            });





            // MOV follows the MP4 codec pattern: libx264 for the three larger sizes and mpeg4
            // below, with libfaac audio throughout. At 1080p it has the same 4700 video and 320
            // audio as the AVI entry.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MOV (" + ProfilesQuality.FHD + ")",

                Identity = "VideoOptionMOVHD1080",
                CreationDate = new DateTime(2014, 9, 1),
                FileFormat = "mov",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 2000,
                Width = 1920,
                Height = 1080,
                VideoBitrate = 4700,
                AudioBitrate = 320,

                IsPredefinedFormat = true
            });

            // Same bitrates as the 720p AVI and VideoOptionMP4720 entries: 3000 video and 320
            // audio.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MOV (" + ProfilesQuality.HD + ")",

                Identity = "VideoOptionMOVHD720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mov",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,
                VideoBitrate = 3000,
                AudioBitrate = 320,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MOV (" + ProfilesQuality.SD576 + ")",

                Identity = "VideoOptionMOVDVD",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mov",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1000,
                Width = 720,
                Height = 576,
                VideoBitrate = 1700,
                AudioBitrate = 256,

                IsPredefinedFormat = true
            });

            // From here down, MOV video switches from libx264 to mpeg4. Audio stays at 256.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MOV (" + ProfilesQuality.SD480 + ")",

                Identity = "VideoOptionMOVTV",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mov",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                Width = 640,
                Height = 480,
                VideoBitrate = 1600,
                AudioBitrate = 256,

                IsPredefinedFormat = true
            });


            // VideoBitrate 900 and AudioBitrate 192, both above the 320x240 MP4 and AVI entries.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MOV (" + ProfilesQuality.QVGA + ")",

                Identity = "VideoOptionMOVMobile",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mov",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                Width = 320,
                Height = 240,
                VideoBitrate = 900,
                AudioBitrate = 192,

                IsPredefinedFormat = true
            });




            // MKV has only three profiles, from 1920x1080 to 720x576, all libx264 with libfaac.
            // Its group therefore holds three entries.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MKV (" + ProfilesQuality.FHD + ")",

                Identity = "VideoOptionMKV1080",
                CreationDate = new DateTime(2014, 9, 1),
                FileFormat = "mkv",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 2000,
                Width = 1920,
                Height = 1080,
                VideoBitrate = 7000,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MKV (" + ProfilesQuality.HD + ")",

                Identity = "VideoOptionMKV720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mkv",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,
                VideoBitrate = 5000,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MKV (" + ProfilesQuality.SD576 + ")",

                Identity = "VideoOptionMKVDVD",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mkv",
                VideoCodec = "libx264",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 256,
                PreferedQuality = 1000,
                Width = 720,
                Height = 576,
                VideoBitrate = 3000,

                IsPredefinedFormat = true
            });


            // All four 3GP entries use TargetDevices.ThreeGP and set Fps. This Name is the literal
            // "3GP (720p)" rather than a ProfilesQuality constant.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "3GP (720p)",

                Identity = "VideoOption3GPHD720",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "3gp",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.ThreeGP,
                VideoBitrate = 1200,
                AudioBitrate = 64,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,

                IsPredefinedFormat = true,
                Fps = 25
            });

            // Keeps the mpeg4 and libfaac pair and 25 fps of the 720p entry, at VideoBitrate 500
            // and AudioBitrate 50.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "3GP ("+ProfilesQuality.QVGA+")",

                Identity = "VideoOption3GP",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "3gp",
                VideoCodec = "mpeg4",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.ThreeGP,
                PreferedQuality = 100,

                IsPredefinedFormat = true,
                Width = 320,
                Height = 240,
                VideoBitrate = 500,
                AudioBitrate = 50,
                Fps = 25
            });

            // The two smallest 3GP entries switch to h263 video and libopencore_amrnb audio, with
            // mono output, AudioSampleRate 8000, 12 fps, VideoBitrate 220 and AudioBitrate 12.
            // They also set IgnoreAspectRatio; 176x144 is an 11:9 frame.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "3GP (" + ProfilesQuality.QCIF + ")",

                Identity = "VideoOption3GP176x144",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "3gp",
                VideoCodec = "h263",
                AudioCodec = "libopencore_amrnb",
                TargetDevice = VideoConversionProfile.TargetDevices.ThreeGP,
                PreferedQuality = 1,

                IsPredefinedFormat = true,
                Width = 176,
                Height = 144,
                VideoBitrate = 220,
                AudioBitrate = 12,
                IgnoreAspectRatio = true,
                IsMono = true,
                AudioSampleRate = 8000,
                Fps = 12
            });


            // Same settings as the 176x144 entry, apart from the 128x96 size, Name and Identity.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "3GP (" + ProfilesQuality.SQCIF + ")",

                Identity = "VideoOption3GP128x96",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "3gp",
                VideoCodec = "h263",
                AudioCodec = "libopencore_amrnb",
                TargetDevice = VideoConversionProfile.TargetDevices.ThreeGP,
                PreferedQuality = 1,

                IsPredefinedFormat = true,
                Width = 128,
                Height = 96,
                VideoBitrate = 220,
                AudioBitrate = 12,
                IgnoreAspectRatio = true,
                IsMono = true,
                AudioSampleRate = 8000,
                Fps = 12
            });


            // Five MP2 entries differ only in Name, Identity and AudioBitrate. AudioBitrate equals
            // the Kbps figure in each Name: 320, 256, 192, 128, 96. All five have PreferedQuality
            // 1.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP2 (320 Kbps)",

                Identity = "AudioOptionMP2320",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp2",
                VideoCodec = "noVideo",
                AudioCodec = "mp2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 320,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP2 (256 Kbps)",

                Identity = "AudioOptionMP2256",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp2",
                VideoCodec = "noVideo",
                AudioCodec = "mp2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 256,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP2 (192 Kbps)",

                Identity = "AudioOptionMP2192",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp2",
                VideoCodec = "noVideo",
                AudioCodec = "mp2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 192,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP2 (128 Kbps)",

                Identity = "AudioOptionMP2128",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp2",
                VideoCodec = "noVideo",
                AudioCodec = "mp2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 128,

                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP2 (96 Kbps)",

                Identity = "AudioOptionMP296",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp2",
                VideoCodec = "noVideo",
                AudioCodec = "mp2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 96,

                IsPredefinedFormat = true
            });


            // Uses the same five bitrates as MP2, but with libmp3lame and PreferedQuality 100.
            // With AudioHQ and AudioLQ these form the seven-entry MP3 group, where two entries
            // encode at 192 and two at 128.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP3 (320 Kbps)",

                Identity = "AudioOptionMP3320",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 320,
                PreferedQuality = 100,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP3 (256 Kbps)",

                Identity = "AudioOptionMP3256",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 256,
                PreferedQuality = 100,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP3 (192 Kbps)",

                Identity = "AudioOptionMP3192",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 192,
                PreferedQuality = 100,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP3 (128 Kbps)",

                Identity = "AudioOptionMP3128",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 128,
                PreferedQuality = 100,
                IsPredefinedFormat = true
            });


            // At 96, this is the lowest bitrate of any mp3 entry.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "MP3 (96 Kbps)",

                Identity = "AudioOptionMP396",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "mp3",
                VideoCodec = "noVideo",
                AudioCodec = "libmp3lame",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 96,
                PreferedQuality = 100,
                IsPredefinedFormat = true
            });


            // AC3 ladder using the ac3 encoder from 320 down to 96, with PreferedQuality 100
            // throughout.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AC3 (320 Kbps)",

                Identity = "AudioOptionAC3320",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "ac3",
                VideoCodec = "noVideo",
                AudioCodec = "ac3",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 320,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AC3 (256 Kbps)",

                Identity = "AudioOptionAC3256",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "ac3",
                VideoCodec = "noVideo",
                AudioCodec = "ac3",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 256,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AC3 (192 Kbps)",

                Identity = "AudioOptionAC3192",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "ac3",
                VideoCodec = "noVideo",
                AudioCodec = "ac3",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 192,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AC3 (128 Kbps)",

                Identity = "AudioOptionAC3128",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "ac3",
                VideoCodec = "noVideo",
                AudioCodec = "ac3",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 128,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AC3 (96 Kbps)",

                Identity = "AudioOptionAC396",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "ac3",
                VideoCodec = "noVideo",
                AudioCodec = "ac3",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 96,
                IsPredefinedFormat = true
            });


            // WMA ladder using wmav2, the same audio codec as the WMV video profiles. Like MP2, it
            // uses PreferedQuality 1 for every bitrate.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMA (320 Kbps)",

                Identity = "AudioOptionWMA320",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wma",
                VideoCodec = "noVideo",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 320,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMA (256 Kbps)",

                Identity = "AudioOptionWMA256",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wma",
                VideoCodec = "noVideo",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 256,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMA (192 Kbps)",

                Identity = "AudioOptionWMA192",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wma",
                VideoCodec = "noVideo",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 192,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMA (128 Kbps)",

                Identity = "AudioOptionWMA128",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wma",
                VideoCodec = "noVideo",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 128,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WMA (96 Kbps)",

                Identity = "AudioOptionWMA96",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wma",
                VideoCodec = "noVideo",
                AudioCodec = "wmav2",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 1,
                AudioBitrate = 96,
                IsPredefinedFormat = true
            });



            // Sets pcm_s16le and leaves AudioBitrate unset. The "WAV" label makes it a one-entry
            // group.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "WAV",

                Identity = "VideoOptionWAV",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "wav",
                VideoCodec = "noVideo",
                AudioCodec = "pcm_s16le",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,

                IsPredefinedFormat = true
            });

            // Also leaves AudioBitrate unset. The "FLAC" label gives it a group of its own.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "FLAC",

                Identity = "AudioOptionFlac",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "flac",
                VideoCodec = "noVideo",
                AudioCodec = "flac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                IsPredefinedFormat = true
            });




            // AAC ladder using libfaac from 320 down to 96. No label maps to "aac", so these five
            // are reachable through DefaultProfiles and Profiles but not through ProfileGroups.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AAC (320 Kbps)",

                Identity = "AudioOptionAAC320",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "aac",
                VideoCodec = "noVideo",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 320,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AAC (256 Kbps)",

                Identity = "AudioOptionAAC256",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "aac",
                VideoCodec = "noVideo",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 256,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AAC (192 Kbps)",

                Identity = "AudioOptionAAC192",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "aac",
                VideoCodec = "noVideo",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 192,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AAC (128 Kbps)",

                Identity = "AudioOptionAAC128",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "aac",
                VideoCodec = "noVideo",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 128,
                IsPredefinedFormat = true
            });

            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "AAC (96 Kbps)",

                Identity = "AudioOptionAAC96",
                CreationDate = new DateTime(2013, 1, 1),
                FileFormat = "aac",
                VideoCodec = "noVideo",
                AudioCodec = "libfaac",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                PreferedQuality = 100,
                AudioBitrate = 96,
                IsPredefinedFormat = true
            });


            

            // Theora video with Vorbis audio. The Name uses the literal "(1080p)" rather than a
            // ProfilesQuality constant. Because "ogg" is the value of two labels, this entry lands
            // in both the OGG Video and OGG Audio groups.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "OGG (1080p)",

                Identity = "OGGVideoHD",
                CreationDate = new DateTime(2013, 11, 14),
                FileFormat = "ogg",
                VideoCodec = "libtheora",
                AudioCodec = "vorbis",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 196,
                PreferedQuality = 2000,
                Width = 1920,
                Height = 1080,
                VideoBitrate = 4700,

                IsPredefinedFormat = true
            });

            // VideoBitrate 2500 is the lowest set for any 1280x720 entry except the 3GP one.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "OGG (720p)",

                Identity = "OGGVideoHQ",
                CreationDate = new DateTime(2013, 11, 14),
                FileFormat = "ogg",
                VideoCodec = "libtheora",
                AudioCodec = "vorbis",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 160,
                PreferedQuality = 1000,
                Width = 1280,
                Height = 720,
                VideoBitrate = 2500,

                IsPredefinedFormat = true
            });

            // The only audio-only ogg entry. VideoCodec "noVideo" separates it from the two Theora
            // entries, but the group filter looks at FileFormat alone, so all three appear in both
            // OGG groups.
            DefaultProfiles.Add(new VideoConversionProfile()
            {
                Name = "OGG Audio",

                Identity = "OGGAudio",
                CreationDate = new DateTime(2013, 11, 14),
                FileFormat = "ogg",
                VideoCodec = "noVideo",
                AudioCodec = "vorbis",
                TargetDevice = VideoConversionProfile.TargetDevices.Computer,
                AudioBitrate = 196,
                PreferedQuality = 1000,

                IsPredefinedFormat = true
            });


            // This runs last so that Profiles receives every entry above, in the same order. After
            // this the two lists are separate objects, so clearing or adding to one leaves the
            // other unchanged.
            Profiles.AddRange(DefaultProfiles);
        }
    }
}
