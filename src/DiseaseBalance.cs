/*
 * Holds the fixed per-day disease numbers, looked up by disease type and then severity.
 * DiseaseTracker reads one row per sick day in ApplyDailyDiseaseEffects. It passes mortalityRate,
 * stressPerDay and growthLossPerDay to the fish pack, and compares daysToNextStage with the pack's
 * running disease day count to decide whether severity steps up. Each of the four listed types has
 * Mild, Moderate and Severe rows, and DiseaseType.None has none, so the tracker must skip the
 * lookup for a healthy pack. Harsher severities carry higher rates in every type, and Viral
 * escalates fastest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static, so the table is built once and shared by every tracker.
/// </summary>
public static class DiseaseBalance
{
    /// <summary>
    /// daysToNextStage is compared with the total days since onset, not the days spent in the
    /// current stage, so a pack past a threshold can step up again the next day. Trace for Viral:
    /// the onset day is day 1 with no effects, days 2 and 3 apply Mild, and at the end of day 3 (3
    /// &gt;= 3) it becomes Moderate; day 4 applies Moderate and, as 4 &gt;= 3, it ends Severe. The
    /// field is readonly, but the dictionaries inside can still be changed, and a missing type or
    /// severity key makes the indexer throw.
    /// </summary>
    public static readonly Dictionary<DiseaseType, Dictionary<DiseaseSeverity, DiseaseDailyStats>> Table =
        new Dictionary<DiseaseType, Dictionary<DiseaseSeverity, DiseaseDailyStats>>
        {
            {
                DiseaseType.Bacterial,
                new Dictionary<DiseaseSeverity, DiseaseDailyStats>()
                {
                    {
                        DiseaseSeverity.Mild,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.003f,
                            stressPerDay = 0.02f,
                            growthLossPerDay = 0.05f,
                            daysToNextStage = 6
                        }
                    },
                    {
                        DiseaseSeverity.Moderate,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.010f,
                            stressPerDay = 0.04f,
                            growthLossPerDay = 0.15f,
                            daysToNextStage = 6
                        }
                    },
                    {
                        DiseaseSeverity.Severe,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.030f,
                            stressPerDay = 0.08f,
                            growthLossPerDay = 0.40f,
                            daysToNextStage = 12
                        }
                    }
                }
            },
            {
                DiseaseType.Parasitic,
                new Dictionary<DiseaseSeverity, DiseaseDailyStats>()
                {
                    {
                        DiseaseSeverity.Mild,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.001f,
                            stressPerDay = 0.03f,
                            growthLossPerDay = 0.03f,
                            daysToNextStage = 6
                        }
                    },
                    {
                        DiseaseSeverity.Moderate,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.004f,
                            stressPerDay = 0.05f,
                            growthLossPerDay = 0.10f,
                            daysToNextStage = 6
                        }
                    },
                    {
                        DiseaseSeverity.Severe,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.009f,
                            stressPerDay = 0.10f,
                            growthLossPerDay = 0.25f,
                            daysToNextStage = 12
                        }
                    }
                }
            },
            {
                DiseaseType.Viral,
                new Dictionary<DiseaseSeverity, DiseaseDailyStats>()
                {
                    {
                        DiseaseSeverity.Mild,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.005f,
                            stressPerDay = 0.04f,
                            growthLossPerDay = 0.15f,
                            daysToNextStage = 3
                        }
                    },
                    {
                        DiseaseSeverity.Moderate,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.020f,
                            stressPerDay = 0.08f,
                            growthLossPerDay = 0.35f,
                            daysToNextStage = 3
                        }
                    },
                    {
                        DiseaseSeverity.Severe,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.060f,
                            stressPerDay = 0.12f,
                            growthLossPerDay = 0.70f,
                            daysToNextStage = 8
                        }
                    }
                }
            },
            {
                DiseaseType.Nutritional,
                new Dictionary<DiseaseSeverity, DiseaseDailyStats>()
                {
                    {
                        DiseaseSeverity.Mild,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.001f,
                            stressPerDay = 0.01f,
                            growthLossPerDay = 0.05f,
                            daysToNextStage = 6
                        }
                    },
                    {
                        DiseaseSeverity.Moderate,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.003f,
                            stressPerDay = 0.03f,
                            growthLossPerDay = 0.15f,
                            daysToNextStage = 8
                        }
                    },
                    {
                        DiseaseSeverity.Severe,
                        new DiseaseDailyStats()
                        {
                            mortalityRate = 0.010f,
                            stressPerDay = 0.06f,
                            growthLossPerDay = 0.30f,
                            daysToNextStage = 16
                        }
                    }
                }
            },
        };
}
