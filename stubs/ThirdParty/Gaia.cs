// Stand-in for the Gaia terrain tool's types that the game's Gaia files name: ResourceProtoDNA and FullSerializer's
// fsData, here empty as nothing in the game reads them.
namespace Gaia
{
    public class ResourceProtoDNA { }
}

namespace Gaia.FullSerializer
{
    public class fsData { }
}
