/*
 * Converts a string to a member of enum type T, ignoring letter case.
 */
using System;

namespace FaceMASK.Common
{
    public class EnumHelper
    {
        public static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
