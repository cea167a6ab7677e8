/*
 * When a condition is false, throws the caller-chosen ArgumentException subtype, built by
 * reflection from the argument name.
 */
using System;
using System.Runtime.CompilerServices;

namespace SytaLia
{
    class ArgumentChecker
    {
        public static void CheckArgument<T>(bool condition, string argumentName = "") where T : ArgumentException
        {
            if (!condition)
            {
                throw (T)Activator.CreateInstance(typeof(T), argumentName);
            }
        }
    }
}
