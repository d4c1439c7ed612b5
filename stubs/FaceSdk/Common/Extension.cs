// Stand-in for the face SDK's extension methods (Microsoft.FaceSdk.Common.Extension) on point lists.
using System;
using System.Collections.Generic;

namespace Microsoft.FaceSdk.Common.Extension
{
    /// <summary>
    /// Helpers on point lists and shapes.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The smallest rectangle around the points.
        /// </summary>
        public static RectangleF AroundRect(this IEnumerable<PointF> points)
        {
            float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
            foreach (var p in points)
            {
                left = Math.Min(left, p.X);
                right = Math.Max(right, p.X);
                top = Math.Min(top, p.Y);
                bottom = Math.Max(bottom, p.Y);
            }
            return new RectangleF(left, right, top, bottom);
        }

        /// <summary>
        /// Replaces every item in place with update(item).
        /// </summary>
        public static void UpdateEach<T>(this IList<T> items, Func<T, T> update)
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i] = update(items[i]);
            }
        }
    }
}
