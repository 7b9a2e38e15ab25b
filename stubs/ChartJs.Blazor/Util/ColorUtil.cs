// Stand-in for ChartJs.Blazor 1.x: colour helpers.
using System;

namespace ChartJs.Blazor.Util
{
    public static class ColorUtil
    {
        /// <summary>
        /// A random opaque colour as a CSS string, e.g. "rgba(12, 200, 77, 1)".
        /// </summary>
        public static string RandomColorString()
        {
            return $"rgba({Random.Shared.Next(256)}, {Random.Shared.Next(256)}, {Random.Shared.Next(256)}, 1)";
        }
    }
}
