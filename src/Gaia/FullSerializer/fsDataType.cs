using System.Diagnostics.CodeAnalysis;

namespace Gaia.FullSerializer {
    public enum fsDataType {
        /// <summary>
        /// Names the kinds of value an fsData node can hold.
        /// </summary>
        Array, Object, Double, Int64, UInt64, Boolean, String, Null
    }
}
