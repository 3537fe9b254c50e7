using System.Diagnostics.CodeAnalysis;

namespace Gaia.FullSerializer {
    /// <summary>
    /// Names a plural enum that is not used as a flags enum.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    public enum fsMemberSerialization {
        /// <summary>
        /// Controls which members are serialized.
        /// </summary>
        OptIn, OptOut, Default
    }
}
