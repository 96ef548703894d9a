// Stand-in for the asset-store package Easy Grid Builder Pro: the asset that describes an object placed on the edge of a cell:
// the game only checks that an object has one.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableEdgeObjectTypeSO : ScriptableObject
    {
    }
}
