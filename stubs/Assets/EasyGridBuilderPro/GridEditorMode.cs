// Stand-in for the asset-store package Easy Grid Builder Pro: how a grid keeps its cells (None builds no grid).
namespace SoulGames.EasyGridBuilderPro
{
    public enum GridEditorMode
    {
        None,
        GridLite
    }
}
