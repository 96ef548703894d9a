// Stand-in for the asset-store package Easy Grid Builder Pro: the asset that describes an object placed freely, off the cells:
// the game only checks that an object has one.
using UnityEngine;

namespace SoulGames.EasyGridBuilderPro
{
    public class BuildableFreeObjectTypeSO : ScriptableObject
    {
    }
}
