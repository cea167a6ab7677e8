/*
 * Reads a stream handle's id, name, media flags, video size and type, creation time and
 * connection, and copies or deletes the handle. The connection comes back as a handle, not as
 * data.
 */
using System;

namespace SytaLia
{
    internal interface IStreamNative
    {
        string otc_stream_get_stream_id(IntPtr stream);

        string otc_stream_get_name(IntPtr stream);

        bool otc_stream_has_video(IntPtr stream);

        bool otc_stream_has_audio(IntPtr stream);

        bool otc_stream_has_captions(IntPtr stream);

        IntPtr otc_stream_copy(IntPtr stream);

        int otc_stream_delete(IntPtr stream);

        int otc_stream_get_video_width(IntPtr stream);

        int otc_stream_get_video_height(IntPtr stream);

        long otc_stream_get_creation_time(IntPtr stream);

        int otc_stream_get_video_type(IntPtr stream);

        IntPtr otc_stream_get_connection(IntPtr stream);
    }
}
