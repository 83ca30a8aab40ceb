using Microsoft.EntityFrameworkCore;
using System;

namespace ArchiveEpisodesService.Models
{
    [Index(nameof(CameraId))]
    [Index(nameof(Comment))]
    [Index(nameof(Status))]
    public class EpisodeData
    {
        /// <summary>
        /// time based id. 64 bit, 40 bit is milliseconds from 1970, 24 bit is fragment id.
        /// </summary>
        public long Id { get; set; }

        public DateTime CreationTimeUtc { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public DateTime EndTimeUtc { get; set; }

        public Guid CameraId { get; set; }

        public Guid UserId { get; set; }

        public Guid ServerId { get; set; }

        public string Comment { get; set; }

        public EpisodeStatus Status { get; set; }

        /// <summary>
        /// Episode size in megabytes.
        /// </summary>
        public int Size { get; set; }

        public DateTime ActualEndTimeUtc { get; set; }

        public Guid InternalCameraId { get; set; }
    }
}
