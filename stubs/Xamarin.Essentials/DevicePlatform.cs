// Stand-in for Xamarin.Essentials DevicePlatform: a platform name compared by value.
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        /// <summary>
        /// A null or empty name becomes Unknown in this stub, while Xamarin.Essentials throws an
        /// argument exception for it.
        /// </summary>
        public static DevicePlatform Create(string name) => new DevicePlatform(string.IsNullOrEmpty(name) ? "Unknown" : name);

        public bool Equals(DevicePlatform other) => string.Equals(name ?? "Unknown", other.name ?? "Unknown");

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => (name ?? "Unknown").GetHashCode();

        public override string ToString() => name ?? "Unknown";

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
