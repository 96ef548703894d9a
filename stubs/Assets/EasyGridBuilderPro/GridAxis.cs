// Stand-in for the asset-store package Easy Grid Builder Pro: the plane a grid lies in (this stand-in builds XZ grids).
namespace SoulGames.EasyGridBuilderPro
{
    public enum GridAxis
    {
        XZ,
        XY
    }
}
