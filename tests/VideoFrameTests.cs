/*
 * Tests a native-backed video frame wrapper by building frames from a pinned managed buffer, from
 * plane pointer arrays and from a bitmap, then reading pixels back through plane copies or an
 * in-place conversion to ARGB. Buffers handed to the native side are pinned with GCHandle and
 * freed in finally blocks, so the pointers stay valid for every call that uses them. A second test
 * creates and disposes many large frames and checks that the working set stays bounded. A third
 * checks which conversions are refused and with which exception.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using SytaLia;
using Xunit;

namespace Tests
{
    public class VideoFrameTests
    {
        static byte[] Plane(VideoFrame frame, int index)
        {
            // GetPlaneSize gives the byte count of one plane, and Marshal.Copy reads that many
            // bytes from the native pointer into a managed array.
            var bytes = new byte[frame.GetPlaneSize(index)];
            Marshal.Copy(frame.GetPlane(index), bytes, 0, bytes.Length);
            return bytes;
        }

        // ARGB as stored in memory: B, G, R, A.
        static byte[] ToArgb(VideoFrame frame)
        {
            var argb = new byte[frame.Width * frame.Height * 4];
            // Pinning stops the garbage collector from moving the array while the conversion
            // writes through its address.
            var handle = GCHandle.Alloc(argb, GCHandleType.Pinned);
            try
            {
                // One destination plane is passed, with a stride of four bytes per pixel and no
                // row padding.
                frame.ConvertInPlace(SytaLia.PixelFormat.FormatArgb32, new[] { handle.AddrOfPinnedObject() }, new[] { frame.Width * 4 });
            }
            finally
            {
                handle.Free();
            }
            return argb;
        }

        [Fact]
        public void FramesFromABufferPlanesAndABitmapHoldTheirPixels()
        {
            // Four pixels of one BGRA value fill a 2x2 frame in 16 bytes.
            var red = new byte[] { 0, 0, 255, 255, 0, 0, 255, 255, 0, 0, 255, 255, 0, 0, 255, 255 };
            var handle = GCHandle.Alloc(red, GCHandleType.Pinned);
            try
            {
                using (var argb = VideoFrame.CreateFrameFromBuffer(SytaLia.PixelFormat.FormatArgb32, 2, 2, handle.AddrOfPinnedObject()))
                {
                    Assert.Equal(red, Plane(argb, 0));
                    Assert.Equal(SytaLia.PixelFormat.FormatArgb32, argb.PixelFormat);
                }
                // A stride of 8 is 2 pixels times 4 bytes. At 2x2, 4:2:0 yields four luma bytes
                // and one sample each in the U and V planes.
                using (var i420 = VideoFrame.CreateYuv420pFrameFromBuffer(SytaLia.PixelFormat.FormatArgb32, 2, 2, new[] { handle.AddrOfPinnedObject() }, new[] { 8 }))
                {
                    Assert.Equal(3, i420.NumberOfPlanes);
                    Assert.Equal(new byte[] { 82, 82, 82, 82 }, Plane(i420, 0));
                    Assert.Equal((90, 240), (Plane(i420, 1)[0], Plane(i420, 2)[0]));
                }
            }
            finally
            {
                handle.Free();
            }

            using (var bitmap = new Bitmap(4, 2))
            {
                for (var x = 0; x < 4; x++) { bitmap.SetPixel(x, 0, Color.Blue); bitmap.SetPixel(x, 1, Color.Blue); }
                using (var frame = VideoFrame.CreateYuv420pFrameFromBitmap(bitmap))
                {
                    Assert.Equal((4, 2, SytaLia.PixelFormat.FormatYuv420p), (frame.Width, frame.Height, frame.PixelFormat));
                    // Converting back to ARGB goes through YUV, so colour bytes are checked within
                    // a small tolerance and only alpha exactly.
                    var back = ToArgb(frame);
                    Assert.InRange(back[0], 250, 255);
                    Assert.InRange(back[1], 0, 5);
                    Assert.InRange(back[2], 0, 5);
                    Assert.Equal(255, back[3]);

                    frame.Metadata = new byte[] { 1, 2, 3 };
                    Assert.Equal(new byte[] { 1, 2, 3 }, frame.Metadata);
                }
            }
        }

        [Fact]
        public void FramesTheFactoriesMakeAreFreedOnDispose()
        {
            // 1280 x 720 x 4 is 3,686,400 bytes, enough for one ARGB frame of that size.
            var pixels = new byte[1280 * 720 * 4];
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                var planes = new[] { handle.AddrOfPinnedObject() };
                var strides = new[] { 1280 * 4 };
                using (var bitmap = new Bitmap(1280, 720))
                {
                    var factories = new Func<VideoFrame>[]
                    {
                        () => VideoFrame.CreateFrameFromBuffer(SytaLia.PixelFormat.FormatArgb32, 1280, 720, handle.AddrOfPinnedObject()),
                        () => VideoFrame.CreateFrameFromBuffer(SytaLia.PixelFormat.FormatArgb32, 1280, 720, planes, strides),
                        () => VideoFrame.CreateYuv420pFrameFromBuffer(SytaLia.PixelFormat.FormatArgb32, 1280, 720, planes, strides),
                        () => VideoFrame.CreateYuv420pFrameFromBitmap(bitmap),
                    };
                    foreach (var factory in factories)
                    {
                        // One frame is made before measuring so one-time allocations stay out of
                        // the difference.
                        factory().Dispose();
                        var before = Process.GetCurrentProcess().WorkingSet64;
                        // 50 frames of at least 1.3 MiB each.
                        for (var i = 0; i < 50; i++)
                            factory().Dispose();
                        // Fifty leaked frames would add well over 20 << 20 bytes (20,971,520), so
                        // growth under that bound means frames are freed. The lower bound of
                        // long.MinValue accepts any shrinkage.
                        Assert.InRange(Process.GetCurrentProcess().WorkingSet64 - before, long.MinValue, 20 << 20);
                    }
                }
            }
            finally
            {
                handle.Free();
            }
        }

        [Fact]
        public void ConversionsTheEngineDoesNotSupportAreRefused()
        {
            // 64 bytes cover a 4x4 YUV 4:2:0 frame, which needs 16 + 4 + 4 = 24.
            var y = new byte[16 * 4];
            var handle = GCHandle.Alloc(y, GCHandleType.Pinned);
            try
            {
                using (var frame = VideoFrame.CreateFrameFromBuffer(SytaLia.PixelFormat.FormatYuv420p, 4, 4, handle.AddrOfPinnedObject()))
                {
                    var error = Assert.Throws<SytaLiaException>(() =>
                        frame.ConvertInPlace(SytaLia.PixelFormat.FormatNv12, new[] { handle.AddrOfPinnedObject() }, new[] { 4 }));
                    Assert.Equal("Destination Format not supported.", error.Message);
                }
                // An MJPEG source is refused when the factory is called, with ArgumentException
                // rather than the engine's own exception type.
                Assert.Throws<ArgumentException>(() => VideoFrame.CreateYuv420pFrameFromBuffer(SytaLia.PixelFormat.FormatMjpeg, 4, 4, new[] { handle.AddrOfPinnedObject() }, new[] { 4 }));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
