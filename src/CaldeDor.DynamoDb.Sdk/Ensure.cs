/*
 * Argument guards that throw when a value is null, or when a string is null or empty, passing the
 * parameter name to the exception.
 */
using System;

namespace CaldeDor.DynamoDb.Sdk
{
    public static class Ensure
    {
        public static class Argument
        {
            /// <summary>
            /// The name defaults to null, so the exception then carries no parameter name.
            /// </summary>
            public static void NotNull(object value, string name = null)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(name);
                }
            }

            public static void NotNullOrEmpty(string value, string name)
            {
                // The null check runs first, so a null string gets ArgumentNullException rather
                // than ArgumentException; whitespace-only strings pass.
                NotNull(value, name);

                if (value.Length == 0)
                {
                    throw new ArgumentException("Value should not be empty", name);
                }
            }
        }
    }
}
