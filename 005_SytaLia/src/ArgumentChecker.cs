/*
 * Throws a new T, constructed with the argument name, whenever the given condition is false.
 */
using System;

namespace SytaLia
{
    class ArgumentChecker
    {
        public static void CheckArgument<T>(bool condition, String argumentName = "") where T : ArgumentException
        {
            if (!condition)
            {
                throw (T)Activator.CreateInstance(typeof(T), args: argumentName);
            }
        }
    }
}
