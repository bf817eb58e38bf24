// Stand-in for Mono.Android (Java.Lang): char sequences, java.lang.String, System and Math as the app calls them.
using System;

namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();

        char CharAt(int index);

        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public int Length() => _value.Length;

        /// <summary>
        /// A bad index throws IndexOutOfRangeException here, where Android throws
        /// StringIndexOutOfBoundsException.
        /// </summary>
        public char CharAt(int index) => _value[index];

        public override string ToString() => _value;
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static class Math
    {
        public static double Sqrt(double value) => System.Math.Sqrt(value);
    }
}
