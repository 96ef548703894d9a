/*
 * Tracks overall building health and, for cages, net health as percentages clamped to 0–100. Both
 * damage methods subtract the absolute value, so negative input still damages. Reaching 0 health
 * sets destroyed, after which DamagePercent ignores further damage until RepairToFull. Net damage
 * always sets netsDamaged, even when the amount is zero.
 */
using UnityEngine;

public class BuildingHealth : MonoBehaviour
{
    [Header("Building Overall Health")]
    [Range(0f, 100f)]
    public float healthPercent = 100f;
    public bool destroyed = false;

    [Header("Cage Only")]
    [Range(0f, 100f)]
    public float netHealthPercent = 100f;
    public bool netsDamaged = false;

    public void DamagePercent(float percent)
    {
        if (destroyed) return;
        healthPercent = Mathf.Clamp(healthPercent - Mathf.Abs(percent), 0f, 100f);

        if (healthPercent <= 0f)
        {
            destroyed = true;
        }
    }

    public void RepairToFull()
    {
        destroyed = false;
        healthPercent = 100f;
    }

    public bool IsFullyRepaired()
    {
        return !destroyed && Mathf.Approximately(healthPercent, 100f);
    }

    public void DamageNets(float percent)
    {
        netsDamaged = true;
        netHealthPercent = Mathf.Clamp(netHealthPercent - Mathf.Abs(percent), 0f, 100f);
    }

    public void RepairNets()
    {
        netsDamaged = false;
        netHealthPercent = 100f;
    }
}
