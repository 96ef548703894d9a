/*
 * Fills one row of a building's staff list from a PersonnelData: name, daily salary, portrait,
 * mood and energy bars with percentage labels, and a shift line. Setup stores the person and the
 * building, and the remove button and Refresh use them later. Removing clears the links on both
 * the building and the person, then calls OpenBuilding for the same building. Refresh redraws only
 * mood and energy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class PersonnelUIEntry : MonoBehaviour
{
    [Header("UI")]
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI salaryText;
    public TextMeshProUGUI infoText;
    public Slider energySlider;
    public Slider moodSlider;

    public TextMeshProUGUI energyLabelText;
    public TextMeshProUGUI moodLabelText;
    public Image portraitImage;

    public Button removeButton;

    private PersonnelData person;
    private Building building;

    /// <summary>
    /// Shared by all rows and filled once, on the first lookup for a person without an explicit
    /// portrait.
    /// </summary>
    private static Dictionary<PersonnelType, Sprite> portraitByRoleCache;

    public void Setup(PersonnelData data, Building parentBuilding)
    {
        person = data;
        building = parentBuilding;

        nameText.text = data.name;
        salaryText.text = $"{data.salary}/day";
        if (portraitImage != null)
        {
            portraitImage.sprite = ResolvePortrait(data);
        }

        if (moodSlider != null)
        {
            moodSlider.value = ToSliderValue(moodSlider, data.mood);
        }
        if (moodLabelText != null)
        {
            moodLabelText.text = $"{data.mood:0}%";
        }

        if (energySlider != null)
        {
            energySlider.value = ToSliderValue(energySlider, data.energy);
        }
        if (energyLabelText != null)
        {
            energyLabelText.text = $"{data.energy:0}%";
        }

        // Without a building, or in a building that takes no shifts, the row shows regular hours;
        // shift times appear only once the person's shift is ready.
        if (building == null || !building.SupportsShifts())
        {
            infoText.text = "Shift: Regular working hours";
        }
        else if (data.IsShiftReady)
        {
            // The end hour is wrapped to a clock hour, so a ShiftEndHour of 28 shows as 04:00 and
            // a 20:00 start reads "20:00 -> 04:00".
            infoText.text = $"Shift: {data.shiftStartHour:00}:00 -> {data.ShiftEndHour % 24:00}:00";
        }
        else
        {
            infoText.text = "Shift: Schedule pending";
        }

        /* 🔥 REMOVE BUTTON BEHAVIOR */
        removeButton.onClick.RemoveAllListeners();
        removeButton.onClick.AddListener(() =>
        {
            RemovePersonnel();
        });

        // Force layout so scroll size recalculates
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    private void RemovePersonnel()
    {
        if (building == null || person == null) return;

        // The building side is cleared before the person drops the building. Its single worker
        // slot is cleared only if it holds this person, and every shift entry for this person is
        // removed.
        if (building.assignedPersonnel == person)
            building.assignedPersonnel = null;

        if (building.personnelShifts != null)
        {
            building.personnelShifts.RemoveAll(s => s.worker == person);
        }

        person.UnassignFromBuilding(building);

        // Rebuild UI so list updates instantly
        FishUIPanelController.Instance.OpenBuilding(building);
    }

    public void Refresh()
    {
        if (person == null) return;

        if (moodSlider != null)
        {
            moodSlider.value = ToSliderValue(moodSlider, person.mood);
        }
        if (moodLabelText != null)
        {
            moodLabelText.text = $"{person.mood:0}%";
        }

        if (energySlider != null)
        {
            energySlider.value = ToSliderValue(energySlider, person.energy);
        }
        if (energyLabelText != null)
        {
            energyLabelText.text = $"{person.energy:0}%";
        }
    }

    private static float ToSliderValue(Slider slider, float percentValue)
    {
        // The value is clamped to 0..100 first. A slider whose max is at most 1.5 is treated as
        // 0..1, so 75 becomes 0.75 there but stays 75 on a 0..100 slider.
        float clamped = Mathf.Clamp(percentValue, 0f, 100f);
        if (slider == null) return clamped;

        // If slider is configured 0..1, normalize percent to 0..1.
        if (slider.maxValue <= 1.5f)
        {
            return clamped / 100f;
        }

        return clamped;
    }

    private static Sprite ResolvePortrait(PersonnelData data)
    {
        if (data == null) return null;

        if (data.portrait != null)
            return data.portrait;

        // The first PersonnelPrefabData found for each type wins. FindObjectsOfTypeAll also sees
        // loaded assets and inactive objects. The cache is never rebuilt, so data loaded after the
        // first lookup is not seen.
        if (portraitByRoleCache == null)
        {
            portraitByRoleCache = new Dictionary<PersonnelType, Sprite>();
            var allPrefabData = Resources.FindObjectsOfTypeAll<PersonnelPrefabData>();
            foreach (var entry in allPrefabData)
            {
                if (entry == null || entry.portrait == null) continue;
                if (!portraitByRoleCache.ContainsKey(entry.type))
                {
                    portraitByRoleCache.Add(entry.type, entry.portrait);
                }
            }
        }

        if (portraitByRoleCache.TryGetValue(data.role, out Sprite portrait))
        {
            return portrait;
        }

        return null;
    }
}
