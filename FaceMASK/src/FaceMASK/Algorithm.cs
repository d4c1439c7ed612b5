// MosaicTemplate and WarpableTemplate name this namespace in their usings; it holds no types.
namespace FaceMASK.Algorithm
{
}
