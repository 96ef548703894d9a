/*
 * Maps each item kind to the unit word shown beside amounts. Baths report ml, matching how the
 * shop stores them, and unlisted kinds get an empty string.
 */
using UnityEngine;

public static class TreatmentUnits
{
    public static string GetUnit(ItemKind kind)
    {
        return kind switch
        {
            ItemKind.Hydrogen_Peroxide_Bath => "ml",
            ItemKind.Formalin_Bath => "ml",
            ItemKind.Vaccines => "vaccines",
            ItemKind.Treatment_Tarpaulin => "piece",

            ItemKind.Vaccination_Machine => "units",
            ItemKind.Vaccination_Crew => "units",

            _ => ""
        };
    }
}
