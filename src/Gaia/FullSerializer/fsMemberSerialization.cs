/*
 * Three member modes; the attribute silences a plural-name warning.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaia.FullSerializer {
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    public enum fsMemberSerialization {
        OptIn, OptOut, Default
    }
}
