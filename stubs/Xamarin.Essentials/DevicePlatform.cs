// Stand-in for Xamarin.Essentials (DevicePlatform): a platform name compared by value; ToString gives the name.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A platform name compared by ordinal value, as in Xamarin.Essentials. This stub, however,
    /// defines only Android and iOS and has no Create.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DevicePlatform left, DevicePlatform right)
        {
            return !left.Equals(right);
        }

        public bool Equals(DevicePlatform other)
        {
            return string.Equals(_name, other._name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePlatform other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }

        public override string ToString()
        {
            return _name ?? string.Empty;
        }
    }
}
