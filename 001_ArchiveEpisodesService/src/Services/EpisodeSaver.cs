/*
 * Streams camera frames into the archive's frame writer and splits them into episodes. The first
 * frame opens a writer, and each later frame numbered 0 closes the current writer and opens a new
 * one. Every MaxFramesInMemory frames, unless the frame is the last of its episode, the loop
 * either stops because the client socket closed or asks the hub for the next batch using the
 * frame's token. The writer is disposed on every exit path, and the returned status reports the
 * last frame number seen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Hub;
using ArchiveEpisodesService.Models;
using LongTermArchiveService.Archive.Archiving;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.Services
{
    internal partial class EpisodeSaver : IEpisodeSaver
    {
        public async Task<EpisodeUploadStatus> UploadArchiveEpisodeAsync(
            IAsyncEnumerable<RawFrameWrapperDto> framesStream,
            IArchiveEpisodesServiceClientHub archiveEpisodesServiceClientHub)
        {
            // Counts frames across all episodes handled by this call; only multiples of
            // MaxFramesInMemory trigger the batch check below.
            long framesCounter = 0;

            IArchiveFramesWriterStream currentWriteStream = null;
            int currentFrameNumberInEpisode = 0;
            bool socketIsClosed = false;

            try
            {
                await foreach (RawFrameWrapperDto frameWrapper in framesStream)
                {
                    RawFrameTransferDto cameraFrameRaw = frameWrapper.Frame;

                    // The first frame always opens a writer, even if its number is not 0, so a
                    // stream that starts mid-episode is still written.
                    if (currentWriteStream == null)
                    {
                        using var scope = ServiceActivator.GetScope();
                        var context = scope.ServiceProvider.GetService<ILTAContext>();
                        currentWriteStream = context!.ArchiveStructure.GetCameraFrameWriterStream();
                    }
                    else if (cameraFrameRaw.Metadata.FrameNumberInEpisode == 0)
                    {
                        // Frame 0 arriving after earlier frames marks a new episode, so the
                        // previous episode's writer is closed before a fresh one replaces it.
                        await currentWriteStream.DisposeAsync();

                        using var scope = ServiceActivator.GetScope();
                        var context = scope.ServiceProvider.GetService<ILTAContext>();
                        currentWriteStream = context!.ArchiveStructure.GetCameraFrameWriterStream();
                    }

                    currentFrameNumberInEpisode = cameraFrameRaw.Metadata.FrameNumberInEpisode;

                    if (currentFrameNumberInEpisode == 0)
                    {
                        // Waits five seconds before writing frame 0 of each episode.
                        await Task.Delay(5000);
                    }

                    await currentWriteStream.WriteFrameAsync(
                        cameraFrameRaw.Data.ToArray(),
                        cameraFrameRaw.Metadata.FrameTimestamp);

                    framesCounter++;

                    // Example: with an episode length of 300 frames, frame 299 fails the second
                    // test, so no next batch is requested on an episode's last frame.
                    if (framesCounter % MaxFramesInMemory == 0
                        && cameraFrameRaw.Metadata.FrameNumberInEpisode < cameraFrameRaw.Metadata.EpisodeLengthFrames - 1)
                    {
                        // The socket counts as closed only when a next token is also present;
                        // breaking here skips the request, the finally block disposes the writer,
                        // and an Uploaded status with SocketIsClosed true is returned.
                        socketIsClosed = frameWrapper.SocketIsClosed && !string.IsNullOrEmpty(frameWrapper.NextJwtToken);

                        if (socketIsClosed)
                        {
                            break;
                        }

                        await archiveEpisodesServiceClientHub.RequestFramesAsync(frameWrapper.NextJwtToken);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while reading, opening or writing ends the upload with NotUploaded
                // and the exception message, and the finally block still disposes the writer.
                return new EpisodeUploadStatus()
                {
                    EpisodeNumber = -1,
                    FrameNumber = currentFrameNumberInEpisode,
                    IsSet = false,
                    SocketIsClosed = socketIsClosed,
                    Status = EpisodeStatus.NotUploaded,
                    StatusInfo = exception.Message
                };
            }
            finally
            {
                if (currentWriteStream != null)
                    await currentWriteStream.DisposeAsync();
            }

            return new EpisodeUploadStatus()
            {
                EpisodeNumber = -1,
                FrameNumber = currentFrameNumberInEpisode,
                IsSet = false,
                SocketIsClosed = socketIsClosed,
                Status = EpisodeStatus.Uploaded
            };
        }
    }
}
