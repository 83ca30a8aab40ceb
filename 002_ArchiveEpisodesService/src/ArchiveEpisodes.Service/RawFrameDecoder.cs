/*
 * Builds an empty raw frame object that matches a frame's media type and encoding, wraps it for
 * the archive library, and attaches the caller's still-encoded byte buffer to it. A two-level
 * switch picks the frame class: first on video or sound, then on the encoding. Any type or
 * encoding that is not listed throws. The class itself does no decoding; it only gives the archive
 * a frame object of the right kind that holds the raw data.
 */
using System;
using LongTermArchiveService.Archive;
using LongTermArchiveService.Archive.Frames;
using LongTermArchiveService.Archive.Frames.Sound;
using LongTermArchiveService.Archive.Frames.Video;
using LongTermArchiveService.Archive.RealTimeFrameProviding;

namespace ArchiveEpisodes.Service
{
    public class RawFrameDecoder : LongTermArchiveService.Archive.IFrameDecodingService
    {
        /// <summary>
        /// The concrete frame class is chosen from the (frameType, frameEncodingFormat) pair, then
        /// frameRefData is stored as its undecoded data. For example, Video with H264_P returns a
        /// wrapper around RawH264PFrame, while Sound with H264_I reaches the audio default case and
        /// throws.
        /// </summary>
        public RawFrameWrapper CreateRawFrame(FrameTypes frameType, FrameEncodingFormats frameEncodingFormat, DataBuffer<byte> frameRefData)
        {
            // Every path that does not throw assigns this variable, so it is always set by the
            // time the buffer is attached below.
            RawFrameWrapper createdRawFrame;

            switch (frameType)
            {
                case FrameTypes.Video:

                    // Only video encodings are accepted here, so an audio encoding paired with
                    // FrameTypes.Video ends up in the default case.
                    switch (frameEncodingFormat)
                    {
                        case FrameEncodingFormats.MJPEG:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMJPEGFrame());
                            break;
                        case FrameEncodingFormats.MPEG4_I:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMPEG4IFrame());
                            break;
                        case FrameEncodingFormats.MPEG4_P:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMPEG4PFrame());
                            break;
                        case FrameEncodingFormats.H264_I:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame());
                            break;
                        case FrameEncodingFormats.H264_P:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawH264PFrame());
                            break;
                        case FrameEncodingFormats.H264_B:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawH264BFrame());
                            break;
                        // The H265 enum values map to the Hevc frame classes, so the enum names
                        // and class names differ for these three cases.
                        case FrameEncodingFormats.H265_I:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawHevcIFrame());
                            break;
                        case FrameEncodingFormats.H265_P:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawHevcPFrame());
                            break;
                        case FrameEncodingFormats.H265_B:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawHevcBFrame());
                            break;
                        case FrameEncodingFormats.MX_PEG_I:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMxPegIFrame());
                            break;
                        case FrameEncodingFormats.MX_PEG_P:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMxPegPFrame());
                            break;
                        default:
                            // A plain Exception is thrown, so callers cannot catch a narrower
                            // type; the message includes the rejected encoding value.
                            throw new Exception($"Cannot create frame: Unexpected video FrameEncodingFormat - {frameEncodingFormat}");
                    }
                    break;

                case FrameTypes.Sound:
                    // Only sound encodings are accepted here, so a video encoding paired with
                    // FrameTypes.Sound is rejected below.
                    switch (frameEncodingFormat)
                    {
                        case FrameEncodingFormats.PCM:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawPCMFrame());
                            break;
                        case FrameEncodingFormats.IMA:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawIMAFrame());
                            break;
                        case FrameEncodingFormats.MP3:
                            // MP3 maps to RawMPEGAudioFrame, and ADPCM below maps to
                            // RawMSADPCMFrame; a new format needs its own case that names the
                            // matching class.
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMPEGAudioFrame());
                            break;
                        case FrameEncodingFormats.ADPCM:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawMSADPCMFrame());
                            break;
                        case FrameEncodingFormats.G711_ALAW:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawG711AFrame());
                            break;
                        case FrameEncodingFormats.G711_ULAW:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawG711UFrame());
                            break;
                        case FrameEncodingFormats.G722_1:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawG7221Frame());
                            break;
                        case FrameEncodingFormats.G726:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawG726Frame());
                            break;
                        case FrameEncodingFormats.G729A:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawG729AFrame());
                            break;
                        case FrameEncodingFormats.GSM_AMR:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawGSMAMRFrame());
                            break;
                        case FrameEncodingFormats.AAC:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawAACFrame());
                            break;
                        case FrameEncodingFormats.RTPAAC:
                            createdRawFrame = RawFrameWrapper.CreateFromRawFrame(new RawRTPAACFrame());
                            break;
                        default:
                            throw new Exception($"Cannot create frame: Unexpected audio FrameEncodingFormat - {frameEncodingFormat}");
                    }
                    break;

                // Any frame type other than Video or Sound is rejected before an encoding is
                // looked at.
                default:
                    throw new Exception($"Cannot create frame: Unexpected FrameType - {frameType}");
            }

            // The buffer is attached only after a frame class has been chosen, so a rejected type
            // or encoding never reaches it, and every format gets it the same way.
            createdRawFrame.UndecodedRefData = new UndecodedRefDataWrapper(frameRefData);

            return createdRawFrame;
        }
    }
}
