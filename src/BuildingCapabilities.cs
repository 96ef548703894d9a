/*
 * Holds plain Inspector flags for equipment fitted to a building and has no logic of its own.
 * Building keeps autoFeedersInstalled in step with assigned AutoFeeder items when they are added
 * or removed. CanFeedFish uses that flag to choose between powered auto-feeding and staffed manual
 * feeding. The other flags are set in the Inspector.
 */
using UnityEngine;

// Attach to Cage or RAS (and optionally Office for shared equipment like Oil Dam/Camera)
public class BuildingCapabilities : MonoBehaviour
{
    [Header("Common / Power")]
    [Tooltip("Local generator attached to this single building (rare). Most backup is via GeneratorHub.")]
    public bool hasBackupGenerator = false;

    [Header("Cage-only")]
    [Tooltip("If the cage has lights installed. Storm logic uses this via PowerManager.AreLightsPowered.")]
    public bool hasLights = false;
    [Tooltip("If auto-feeders are physically installed. Feeding only runs when this is true AND powered.")]
    public bool autoFeedersInstalled = false;
    [Tooltip("If there is a camera on this cage. Used by UI to show detailed fish info.")]
    public bool hasCamera = false;
    [Tooltip("Anti-predator system reduces predator losses & net damage.")]
    public bool hasAntiPredator = false;

    [Header("RAS-only")]
    [Tooltip("Oxygen system present. Required for RAS fish to survive during outages (plus backup power).")]
    public bool hasOxygenSystem = false;

    [Header("Farm-wide mitigation (put on Office)")]
    [Tooltip("Permanent mitigation against oil spills (counts like a boom). Put this on the Office.")]
    public bool hasOilDam = false;
}
