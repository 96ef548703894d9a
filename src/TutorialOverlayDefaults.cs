/*
 * Serializable bundle of default settings for the tutorial message overlay: anchor preset,
 * position and size, sprites, and colours for background, portrait and text.
 */
using UnityEngine;
[System.Serializable]
public class TutorialOverlayDefaults
{
    public TutorialMessageAnchorPreset preset;
    /// <summary>
    /// Presumably decides whether sizeDelta is applied; that use is not shown here.
    /// </summary>
    public bool overrideSize;
    public Sprite backgroundSprite;
    public Sprite portraitSprite;
    public Vector2 anchoredPosition = new Vector2(0, 60);
    public Vector2 sizeDelta = new Vector2(720, 180);
    public Color backgroundColor = Color.white;

    public bool showPortrait = true;
    public Color portraitColor = Color.white;
    public Color textColor = Color.white;
    
}
