/*
 * Builds empty raw frame objects for a frame type and encoding format and attaches the caller's
 * undecoded bytes, without decoding anything. The frame type picks the video or sound table, the
 * encoding picks the concrete frame class, and the result is wrapped through
 * RawFrameWrapper.CreateFromRawFrame. Any pair outside those tables throws a plain Exception that
 * names the offending value.
 */
using System;
using LongTermArchiveService.Archive;
using LongTermArchiveService.Archive.Frames.Sound;
using LongTermArchiveService.Archive.Frames.Video;
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using LongTermArchiveService.Archive.ReusableStorages;

namespace ArchiveEpisodesService.Archive.FakeServices;

/// <summary>
/// Заглушка сервиса создания кадров
/// </summary>
public class FakeFrameDecodingService : IFrameDecodingService
{
    /// <summary>
    /// The frame classes are created with their default constructors, so no header or payload is
    /// parsed, and the only data the wrapper carries is undecData. For example, (Video, H264I)
    /// yields a wrapper around a new RawH264IFrame whose UndecodedRefData refers to undecData.
    /// </summary>
    public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
        {
            // Every branch that does not throw assigns this, so the assignment after the switch
            // always has a frame to attach to.
            RawFrameWrapper frw;

            switch (ft)
            {
                case FrameTypes.Video:

                    // Only the MJPEG, MP4, H264, HEVC and MXPEG members listed here are accepted
                    // for video. A sound encoding such as PCM passed with FrameTypes.Video reaches
                    // the default and throws.
                    switch (ef)
                    {
                        case FrameEncodingFormats.MJPEG:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMJPEGFrame());
                            break;

                        case FrameEncodingFormats.MP4I:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMPEG4IFrame());
                            break;

                        case FrameEncodingFormats.MP4P:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMPEG4PFrame());
                            break;

                        case FrameEncodingFormats.H264I:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame());
                            break;

                        case FrameEncodingFormats.H264P:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawH264PFrame());
                            break;

                        case FrameEncodingFormats.H264B:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawH264BFrame());
                            break;

                        case FrameEncodingFormats.HEVC_I:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawHevcIFrame());
                            break;

                        case FrameEncodingFormats.HEVC_P:
                            frw = RawFrameWrapper.CreateFromRawFrame(new RawHevcPFrame());
                            break;

                        // HEVC_FRAME maps to RawHevcBFrame, the one HEVC case whose enum name does
                        // not match its frame class.
                        case FrameEncodingFormats.HEVC_FRAME:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawHevcBFrame());
                            break;

                        case FrameEncodingFormats.MXPEG_I:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMxPegIFrame());
                            break;

                        case FrameEncodingFormats.MXPEG_P:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMxPegPFrame());

                            break;

                        default:
                            // The message appends the enum value's text, which is its name, or its
                            // number when the value is not a defined member.
                            throw new Exception("Cannot create frame: Unexpected video FrameEncodingFormat - " + ef);
                    }

                    break;

                case FrameTypes.Sound:

                    // Sound accepts only the PCM, IMA, MPEGA, MSADPCM, G711, G722_1, G726, G729A,
                    // GSM_AMR and AAC members listed here. A video format passed with
                    // FrameTypes.Sound throws.
                    switch (ef)
                    {
                        case FrameEncodingFormats.PCM:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawPCMFrame());

                            break;

                        case FrameEncodingFormats.IMA:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawIMAFrame());

                            break;

                        case FrameEncodingFormats.MPEGA:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMPEGAudioFrame());

                            break;

                        case FrameEncodingFormats.MSADPCM:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawMSADPCMFrame());

                            break;

                        case FrameEncodingFormats.G711A:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawG711AFrame());

                            break;

                        case FrameEncodingFormats.G711U:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawG711UFrame());

                            break;

                        case FrameEncodingFormats.G722_1:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawG7221Frame());

                            break;

                        case FrameEncodingFormats.G726:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawG726Frame());

                            break;

                        case FrameEncodingFormats.G729A:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawG729AFrame());

                            break;

                        case FrameEncodingFormats.GSM_AMR:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawGSMAMRFrame());

                            break;

                        case FrameEncodingFormats.AAC:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawAACFrame());

                            break;

                        case FrameEncodingFormats.RTP_AAC:

                            frw = RawFrameWrapper.CreateFromRawFrame(new RawRTPAACFrame());

                            break;

                        default:
                            throw new Exception("Cannot create frame: Unexpected audio FrameEncodingFormat - " + ef);
                    }

                    break;

                default:
                    // Frame types other than Video and Sound are rejected before any frame object
                    // is created.
                    throw new Exception("Cannot create frame: Unexpected FrameType - " + ft);
            }

            // This runs once after the switch, so every accepted type and format gets its
            // undecoded data attached the same way. An earlier throw leaves this method without
            // touching undecData.
            frw.UndecodedRefData = new ReferencedBytes(undecData);

            return frw;
        }

}
