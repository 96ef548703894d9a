/*
 * Draws a draggable immediate-mode debug window that lets a tester advance the game clock,
 * schedule or fire random events, repair buildings and flip building capability flags. OnGUI hands
 * DrawWindow to GUI.Window. Each button press then calls straight into the GameTimeManager,
 * RandomEventManager, BuildingManager and PromptsManager singletons during that GUI pass. The two
 * integer fields keep the text-box values between frames, because immediate-mode controls hold no
 * state of their own. The building helpers walk lists from BuildingManager, read or add components
 * on each entry, and report the result through a prompt.
 */
using UnityEngine;

/// <summary>
/// DEV-ONLY TESTER for the Random Events system.
/// Drop on a GameObject in a scene (e.g. MainGame) to get a small
/// on-screen panel with buttons for force-testing events, skipping days,
/// repairing buildings, and toggling capability flags.
/// Remove from scene before shipping.
/// </summary>
public class DevEventTester : MonoBehaviour
{
    /// <summary>
    /// Serves as the window's starting placement and, after a drag, its current one; the size is
    /// 340 by 540 pixels.
    /// </summary>
    public Rect panel = new Rect(10, 10, 340, 540);
    private int daysToAdvance = 1;
    /// <summary>
    /// Passed as both daysFromNow and warnDaysBefore when the storm is scheduled.
    /// </summary>
    private int stormWarn = 3;

    void OnGUI()
    {
        // GUI.Window returns the rectangle after any drag, so storing it back keeps the window
        // where it was moved.
        panel = GUI.Window(9981, panel, DrawWindow, "DEV • Events Tester");
    }

    void DrawWindow(int id)
    {
        GUILayout.BeginVertical();

        GUILayout.Label($"Day (absolute): {GameTimeManager.Instance.AbsoluteDay}");

        // ---------------- Day skipping ----------------
        GUILayout.BeginHorizontal();
        GUILayout.Label("Advance days:");
        // TryParse writes its out value even when it fails, so clearing the box or typing a
        // non-number sets the count to 0 at once.
        int.TryParse(GUILayout.TextField(daysToAdvance.ToString(), GUILayout.Width(60)), out daysToAdvance);
        if (GUILayout.Button("+ Advance", GUILayout.Width(120)))
        {
            Advance(daysToAdvance);
        }
        GUILayout.EndHorizontal();

        if (GUILayout.Button("+1 Day")) Advance(1);
        if (GUILayout.Button("+7 Days")) Advance(7);

        GUILayout.Space(8);
        GUILayout.Label("FORCE EVENTS");

        // ---------------- Force events ----------------
        if (GUILayout.Button("Schedule Oil Spill (in 2 days, warn 2)"))
            RandomEventManager.Instance.ScheduleEvent(GameEventType.OilSpill, daysFromNow: 2, warnDaysBefore: 2);

        if (GUILayout.Button("Trigger Oil Spill NOW"))
            RandomEventManager.Instance.TriggerNow(GameEventType.OilSpill);

        GUILayout.Space(4);
        if (GUILayout.Button("Trigger Predator Attack NOW"))
            RandomEventManager.Instance.TriggerNow(GameEventType.PredatorAttack);

        GUILayout.Space(4);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Storm warn days:");
        int.TryParse(GUILayout.TextField(stormWarn.ToString(), GUILayout.Width(40)), out stormWarn);
        if (GUILayout.Button("Schedule Storm (now+warn)", GUILayout.Width(180)))
            RandomEventManager.Instance.ScheduleEvent(GameEventType.Storm, daysFromNow: stormWarn, warnDaysBefore: stormWarn);
        GUILayout.EndHorizontal();
        if (GUILayout.Button("Trigger Storm NOW"))
            RandomEventManager.Instance.TriggerNow(GameEventType.Storm);

        GUILayout.Space(4);
        if (GUILayout.Button("Trigger Power Shortage (1 day)"))
            RandomEventManager.Instance.TriggerNow(GameEventType.PowerShortage);

        GUILayout.Space(8);
        GUILayout.Label("REPAIRS / FLAGS");

        if (GUILayout.Button("Repair ALL buildings to 100%"))
        {
            RepairAllBuildings();
        }

        if (GUILayout.Button("Repair ALL cage nets"))
        {
            RepairAllNets();
        }

        if (GUILayout.Button("Office: Toggle Backup Generator"))
        {
            ToggleOfficeGenerator();
        }

        if (GUILayout.Button("Cages: Toggle Lights"))
        {
            ToggleCageLights();
        }

        if (GUILayout.Button("RAS: Toggle Backup Generator"))
        {
            ToggleRasGenerator();
        }

        if (GUILayout.Button("RAS: Toggle Oxygen System"))
        {
            ToggleRasOxygen();
        }

        GUILayout.EndVertical();
        // Called after the controls so the buttons get their clicks first; with no rectangle
        // given, the whole window acts as the drag handle.
        GUI.DragWindow();
    }

    private void Advance(int days)
    {
        // Mathf.Max turns 0 or a negative count into one day, so 0 gives 1 call and 5 gives 5
        // calls; each day goes through AdvanceOneDay rather than one jump.
        for (int i = 0; i < Mathf.Max(1, days); i++)
            GameTimeManager.Instance.AdvanceOneDay();
    }

    private void RepairAllBuildings()
    {
        foreach (var b in BuildingManager.Instance.allBuildings)
        {
            // Entries without BuildingHealth are skipped, and the prompt below still appears, even
            // for an empty list.
            var bh = b.GetComponent<BuildingHealth>();
            if (bh != null) bh.RepairToFull();
        }
        PromptsManager.Instance.CreateNewPrompt("All buildings repaired to 100%.");
    }

    private void RepairAllNets()
    {
        foreach (var b in BuildingManager.Instance.GetCageBuildings())
        {
            var bh = b.GetComponent<BuildingHealth>();
            if (bh != null) bh.RepairNets();
        }
        PromptsManager.Instance.CreateNewPrompt("All cage nets repaired.");
    }

    private void ToggleOfficeGenerator()
    {
        foreach (var b in BuildingManager.Instance.GetBuildingsByType(BuildingCategory.Office))
        {
            var c = b.GetComponent<BuildingCapabilities>();
            // A building without the capabilities component gets one added, which then stays on
            // the object; the flag is flipped from that new component's initial value.
            if (c == null) c = b.gameObject.AddComponent<BuildingCapabilities>();
            c.hasBackupGenerator = !c.hasBackupGenerator;
            // One prompt per office, so several offices give several messages, each showing its
            // own new value.
            PromptsManager.Instance.CreateNewPrompt($"Office backup generator = {c.hasBackupGenerator}");
        }
    }

    private void ToggleCageLights()
    {
        foreach (var b in BuildingManager.Instance.GetCageBuildings())
        {
            var c = b.GetComponent<BuildingCapabilities>();
            if (c == null) c = b.gameObject.AddComponent<BuildingCapabilities>();
            // Each cage flips on its own, so cages that start out of step stay out of step; one
            // summary prompt follows.
            c.hasLights = !c.hasLights;
        }
        PromptsManager.Instance.CreateNewPrompt("Cage lights toggled (all cages).");
    }

    private void ToggleRasGenerator()
    {
        foreach (var b in BuildingManager.Instance.GetRASBuildings())
        {
            var c = b.GetComponent<BuildingCapabilities>();
            if (c == null) c = b.gameObject.AddComponent<BuildingCapabilities>();
            c.hasBackupGenerator = !c.hasBackupGenerator;
            PromptsManager.Instance.CreateNewPrompt($"RAS generator = {c.hasBackupGenerator}");
        }
    }

    private void ToggleRasOxygen()
    {
        foreach (var b in BuildingManager.Instance.GetRASBuildings())
        {
            var c = b.GetComponent<BuildingCapabilities>();
            if (c == null) c = b.gameObject.AddComponent<BuildingCapabilities>();
            c.hasOxygenSystem = !c.hasOxygenSystem;
            PromptsManager.Instance.CreateNewPrompt($"RAS oxygen system = {c.hasOxygenSystem}");
        }
    }
}
