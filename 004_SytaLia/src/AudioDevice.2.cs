using System;

using connection = System.IntPtr;

namespace SytaLia
{
}
