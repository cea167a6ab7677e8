/*
 * Sequential-layout sampling rate and channel count, laid out for passing audio settings to native
 * code.
 */
using System.Runtime.InteropServices;

namespace SytaLia
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct OTCAudioDeviceSettings
	{
		public int sampling_rate;
		public int num_channels;
	};
}
