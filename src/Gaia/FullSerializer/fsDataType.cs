/*
 * Names eight data kinds, from Array and Object through to Null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaia.FullSerializer {
    public enum fsDataType {
        Array, Object, Double, Int64, UInt64, Boolean, String, Null
    }
}
