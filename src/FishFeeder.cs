/*
 * Holds a fish pack reference and a daily food amount in kilograms.
 */
using UnityEngine;

public class FishFeeder : MonoBehaviour
{
    public FishPackSimulator fishPack;
    public float dailyFoodKg = 750; // optimal value
}
