// Stand-in for the Nampula framework's conversion extension.
using System;

namespace Nampula.Framework
{
    public static class ObjectExtensions
    {
        public static T To<T>(this object value)
        {
            return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
