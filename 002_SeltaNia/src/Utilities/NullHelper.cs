namespace SeltaNia.Utilities
{
    using System;

    /// <summary>
    /// A helper class for when a value needs to be typed to null in a paramater.
    /// </summary>
    public static class NullHelper
    {
        /// <summary>
        /// Returns a null that can be handled by a Type which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static object Null()
        {
            // Typed as object, so it only matches parameters declared as object.
            return null;
        }

        /// <summary>
        /// Returns a string null that can be handled by a string datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static string StringNull()
        {
            // Returning a typed string null avoids ambiguity between overloads that differ only in
            // reference parameter types.
            return null;
        }

        /// <summary>
        /// Returns a string array null that can be handled by a string array datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static string[] StringArrayNull()
        {
            return null;
        }

        /// <summary>
        /// Returns a byte array null that can be handled by a byte array datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static byte[] ByteArrayNull()
        {
            return null;
        }

        /// <summary>
        /// Returns a byte null that can be handled by a nullable byte datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static byte? ByteNull()
        {
            // new byte?() has HasValue false, the same as null for a nullable byte.
            return new byte?();
        }

        /// <summary>
        /// Returns a short null that can be handled by a nullable short datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static short? ShortNull()
        {
            return new short?();
        }

        /// <summary>
        /// Returns a integer null that can be handled by a nullable integer datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static int? IntNull()
        {
            return new int?();
        }

        /// <summary>
        /// Returns a long null that can be handled by a nullable long datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        public static long? LongNull()
        {
            return new long?();
        }

        /// <summary>
        /// Returns a null that can be handled by a Nullable{T} datatype which translates to a "null".
        /// </summary>
        /// <returns>A "null".</returns>
        /// <typeparam name="T">The optional parameter to be nullable.</typeparam>
        public static T? GetNull<T>() where T : struct
        {
            // Works for any value type, so the fixed helpers above are only conveniences for
            // common types.
            return new T?();
        }

        /// <summary>
        /// Returns the given byte as a nullable byte.
        /// </summary>
        /// <param name="b">The value to return as nullable byte.</param>
        /// <returns>The value as nullable byte.</returns>
        public static byte? GetNullableByte(byte b)
        {
            // Wraps a value so it can be passed where a nullable parameter is expected without a
            // cast at the call site.
            return new byte?(b);
        }

        /// <summary>
        /// Returns the given short as a nullable short.
        /// </summary>
        /// <param name="s">The value to return as nullable short.</param>
        /// <returns>The value as nullable short.</returns>
        public static short? GetNullableShort(short s)
        {
            return new short?(s);
        }

        /// <summary>
        /// Returns the given integer as a nullable integer.
        /// </summary>
        /// <param name="i">The value to return as nullable integer.</param>
        /// <returns>The value as nullable integer.</returns>
        public static int? GetNullableInt(int i)
        {
            return new int?(i);
        }

        /// <summary>
        /// Returns the given long as a nullable long.
        /// </summary>
        /// <param name="l">The value to return as nullable long.</param>
        /// <returns>The value as nullable long.</returns>
        public static long? GetNullableLong(long l)
        {
            return new long?(l);
        }

        /// <summary>
        /// Returns the given value as a Nullable{T}.
        /// </summary>
        /// <typeparam name="T">The optional parameter to be nullable.</typeparam>
        /// <returns>The value as Nullable{T}.</returns>
        public static T? GetNullable<T>(T value) where T : struct
        {
            // The result always has HasValue true, even when value is the type's default such as
            // zero.
            return new T?(value);
        }
    }
}
