/*
 * Mirrors a native callback struct with sequential layout: a user data pointer, a Cdecl function
 * pointer for stats reports, and a trailing reserved pointer, so the field order must match the
 * native side. ConvertStats copies a native array of stats entries into managed PublisherRtcStats
 * objects.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace SytaLia
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct PublisherRtcStatsReportCallback {
        public IntPtr userData;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void on_rtc_stats_report_delegate(IntPtr publisher, IntPtr user_data, IntPtr stats, int entries);
        public on_rtc_stats_report_delegate on_rtc_stats_report;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct otc_publisher_rtc_stats
        {
            public string connection_id;
            public string json_array_of_reports;
        };

        public static Publisher.PublisherRtcStats[] ConvertStats(IntPtr stats, int entries) 
        {
            var returnStats = new Publisher.PublisherRtcStats[entries];
            var structSize = Marshal.SizeOf(typeof(otc_publisher_rtc_stats));
            foreach (var index in Enumerable.Range(0, entries))
            {
                // Each entry is read at stats plus index times the marshaled struct size; for
                // example, with two string pointers on 64-bit the size is 16, so entry 2 starts 32
                // bytes in.
                var nativeStats = (otc_publisher_rtc_stats)Marshal.PtrToStructure(new IntPtr(stats.ToInt64() + index * structSize), typeof(otc_publisher_rtc_stats));
                returnStats[index] = new Publisher.PublisherRtcStats 
                { 
                    ConnectionId = nativeStats.connection_id, 
                    JsonArrayOfReports = nativeStats.json_array_of_reports 
                };
            }

            return returnStats;
        }

        private IntPtr reserved;
    }
}
