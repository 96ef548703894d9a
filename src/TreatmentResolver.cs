/*
 * Builds a new TreatmentDefinition on each call from a diagnosis type and the cage's volume.
 * Bacterial and Parasitic need one reusable tarpaulin plus hydrogen peroxide, and Viral needs one
 * tarpaulin plus formalin. Each chemical is dosed per cubic metre, and each of these treatments
 * lasts two days. Nutritional lasts one day and needs no items.
 */
using System.Collections.Generic;

public static class TreatmentResolver
{
    // ============================================================
    // TREATMENT CHEAT SHEET (Balance per m³)
    // ------------------------------------------------------------
    // Bacterial  → Hydrogen Peroxide: 200 ml per m³
    // Parasitic  → Hydrogen Peroxide: 200 ml per m³
    // Viral      → Formalin:          150 ml per m³
    // Nutritional→ No items required
    // ------------------------------------------------------------

    const int HYDROGEN_ML_PER_M3 = 200;
    const int FORMALIN_ML_PER_M3 = 150;

    public static TreatmentDefinition GetTreatment(DiagnosisType type, Building cage)
    {
        // A null cage gives a volume of 0, so the chemical requirement becomes 0 ml while the
        // tarpaulin is still required.
        int vol = cage != null ? cage.GetCageVolumeM3() : 0;

        switch (type)
        {
            case DiagnosisType.Bacterial:
            case DiagnosisType.Parasitic:
                // For a 5 m³ cage this asks for 5 × 200 = 1000 ml of hydrogen peroxide.
                return new TreatmentDefinition
                {
                    disease = type,
                    durationDays = 2,
                    requirements = new List<TreatmentRequirement>
                    {
                        new TreatmentRequirement
                        {
                            // Amount 1 and not consumable, so the tarpaulin is needed but not used
                            // up.
                            kind = ItemKind.Treatment_Tarpaulin,
                            amount = 1,
                            consumable = false
                        },
                        new TreatmentRequirement
                        {
                            kind = ItemKind.Hydrogen_Peroxide_Bath,
                            amount = vol * HYDROGEN_ML_PER_M3,
                            consumable = true
                        }
                    }
                };

            case DiagnosisType.Viral:
                // A 5 m³ cage needs 5 × 150 = 750 ml of formalin.
                return new TreatmentDefinition
                {
                    disease = type,
                    durationDays = 2,
                    requirements = new List<TreatmentRequirement>
                    {
                        new TreatmentRequirement
                        {
                            kind = ItemKind.Treatment_Tarpaulin,
                            amount = 1,
                            consumable = false
                        },
                        new TreatmentRequirement
                        {
                            kind = ItemKind.Formalin_Bath,
                            amount = vol * FORMALIN_ML_PER_M3,
                            consumable = true
                        }
                    }
                };

            // The requirement list is empty rather than null.
            case DiagnosisType.Nutritional:
                return new TreatmentDefinition
                {
                    disease = type,
                    durationDays = 1,
                    requirements = new List<TreatmentRequirement>() // no items
                };
        }

        // Any other DiagnosisType gets null, so callers must check the result.
        return null;
    }
}
