// Stand-in for the maker's network video sender SDK, which can't be had here. It sends nothing
// over the network: it hands the window a sender handle and takes its frames, and for a sender
// created with clock_audio it returns from an audio send only after the frame's duration, so the
// window's tone loop runs in real time.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace NewTek
{
    public static class NDIlib
    {
        /// <summary>Timecode that asks the sender to make the timecode itself.</summary>
        public const long send_timecode_synthesize = long.MaxValue;

        public enum FourCC_type_e
        {
            FourCC_type_UYVY,
            FourCC_type_UYVA
        }

        public enum frame_format_type_e
        {
            frame_format_type_progressive
        }

        public struct send_create_t
        {
            public IntPtr p_ndi_name;
            public IntPtr p_groups;
            public bool clock_video;
            public bool clock_audio;
        }

        public struct video_frame_v2_t
        {
            public int xres;
            public int yres;
            public FourCC_type_e FourCC;
            public int frame_rate_N;
            public int frame_rate_D;
            public float picture_aspect_ratio;
            public frame_format_type_e frame_format_type;
            public long timecode;
            public IntPtr p_data;
            public int line_stride_in_bytes;
        }

        public struct audio_frame_v2_t
        {
            public int sample_rate;
            public int no_channels;
            public int no_samples;
            public long timecode;
            public IntPtr p_data;
            public int channel_stride_in_bytes;
        }

        public static void initialize()
        {
        }

        public static void destroy()
        {
        }

        /// <summary>The handle keeps the sender's settings until send_destroy.</summary>
        public static IntPtr send_create(ref send_create_t create_settings)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(create_settings));
        }

        public static void send_destroy(IntPtr p_instance)
        {
            if (p_instance != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(p_instance).Free();
            }
        }

        public static void send_send_video_v2(IntPtr p_instance, ref video_frame_v2_t p_video_data)
        {
        }

        public static void send_send_audio_v2(IntPtr p_instance, ref audio_frame_v2_t p_audio_data)
        {
            var settings = (send_create_t)GCHandle.FromIntPtr(p_instance).Target;
            if (settings.clock_audio && p_audio_data.sample_rate > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds((double)p_audio_data.no_samples / p_audio_data.sample_rate));
            }
        }
    }
}
