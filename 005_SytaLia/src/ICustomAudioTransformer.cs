/*
 * Public audio transform hook plus a Cdecl callback type that brings user data and audio data to
 * managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaLia
{
    public interface ICustomAudioTransformer
    {
    	void Transform(AudioData audioData);
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void on_publisher_audio_data_transform_delegate(IntPtr userData, AudioData audioData);
}
