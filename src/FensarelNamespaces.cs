// Namespaces ContentController imports; nothing in them is used any more.
namespace Fensarel.BrushTime.Texting
{
}

namespace Fensarel.BrushTime.Facebook
{
}

namespace Fensarel.BrushTime.Platforms
{
}
