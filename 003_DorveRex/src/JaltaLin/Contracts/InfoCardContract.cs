/*
 * Describes an info card owned by a profile: title, uploaded file name and timestamp,
 * image-version flag and file count, and sort order. It also holds per-format media strings (WebM,
 * Ogg, Mp4, Mp3) and a YouTube string, plus a Video flag and a nullable conversion flag.
 */
using System;

namespace JaltaLin.Contracts
{
    public class InfoCardContract
    {
        public Guid Id { get; set; }
        public bool Readonly { get; set; }
        public Guid ProfileId { get; set; }

        public bool Deleted { get; set; }

        public string Title { get; set; }

        public string FileName { get; set; }

        public long TimeStampUploaded { get; set; }

        public bool HasImageVersion { get; set; }
        public int ImageVersionFilesCount { get; set; }

        public int SortOrder { get; set; }

        public string WebM { get; set; }
        public string Ogg { get; set; }
        public string Mp4 { get; set; }
        public string Mp3 { get; set; }

        public bool Video { get; set; }

        public string YouTube { get; set; }
        public bool? FileConverted { get; set; }

    }
}
