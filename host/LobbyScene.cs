// Lobby_Scene and CreditsScene as their scene files would hold them.
using TMPro;
using TransitionsPlus;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Entry 0 runs the tutorial; Rhode is the sandbox's location; Reno and LA have month temperatures
    // in the main scene (GameTimeManager).
    static readonly string[] LobbyLocations = { "Tutorial", "Rhode", "Reno", "LA" };

    // The species ids that the main scene's fish shop (ShopFishBinder) knows and the market prices.
    static readonly string[] LobbySpecies = { "Corvina", "Red Drum", "Atlantic Salmon", "European Seabass", "Gilthead Seabream" };

    /// <summary>
    /// Size of the avatar sprite array that BuildLobby shares between the avatar display and both
    /// avatar pickers; with 4, the sprites are named Avatar0 to Avatar3.
    /// </summary>
    const int LobbyAvatarCount = 4;

    /// <summary>
    /// Builds the lobby under one canvas. The order carries references: the fish popup exists
    /// before the location picker receives it, the avatar sprites exist before the profile panel
    /// and settings take them, and the settings' effects slider exists before the audio managers
    /// subscribe to it.
    /// </summary>
    static void BuildLobby()
    {
        var canvas = Ui.Add<Canvas>(Ui.Obj("Canvas")).transform;

        // The species popup: its confirm enables the transition, whose end calls Confirm.
        var popup = Ui.Child<FishPickerPopup>(canvas, "FishPicker");
        var p = popup.transform;
        // One option per species, in LobbySpecies order, with the id doubling as the shown name;
        // the five species fill options 0 to 4.
        popup.options = new FishPickerPopup.FishOption[LobbySpecies.Length];
        for (int i = 0; i < LobbySpecies.Length; i++)
            popup.options[i] = new FishPickerPopup.FishOption { id = LobbySpecies[i], displayName = LobbySpecies[i] };
        popup.fishLabel = Ui.Text(p, "Label");
        popup.fishImage = Ui.Child<Image>(p, "Image");
        popup.difficultyLabel = Ui.Text(p, "Difficulty");
        popup.leftButton = Ui.Button(p, "Left");
        popup.rightButton = Ui.Button(p, "Right");
        popup.confirmButton = Ui.Button(p, "Confirm");
        popup.closeButton = Ui.Button(p, "Close");
        popup.backdrop = Ui.Button(p, "Backdrop");
        var transition = Ui.Child<TransitionAnimator>(canvas, "Transition");
        transition.enabled = false;
        transition.onTransitionEnd.AddListener(popup.Confirm);
        popup.Transition = transition.gameObject;
        // The popup starts hidden; the location picker gets a reference to it further down as
        // fishPopup.
        popup.gameObject.SetActive(false);

        var picker = Ui.Child<LobbyLocationPicker>(canvas, "LocationPicker");
        var l = picker.transform;
        // Writes into the picker's own locations array rather than allocating one, so that array
        // must already exist with at least four slots (one per LobbyLocations entry) or the loop
        // throws.
        for (int i = 0; i < LobbyLocations.Length; i++)
        {
            // Each entry's marker image is a child named Location0 to Location3, so index i
            // matches the same index in LobbyLocations.
            picker.locations[i] = new LobbyLocationPicker.LocationUI
            {
                id = LobbyLocations[i],
                displayName = LobbyLocations[i],
                dot = Ui.Child<Image>(l, "Location" + i)
            };
        }
        picker.locationLabel = Ui.Text(l, "Label");
        picker.leftButton = Ui.Button(l, "Left");
        picker.rightButton = Ui.Button(l, "Right");
        picker.chooseFishButton = Ui.Button(l, "ChooseFish");
        Ui.Set(picker, "fishPopup", popup.gameObject);

        var sandbox = Ui.Button(canvas, "Sandbox");
        // The LobbySandboxButton component lives on the button's own object, and its StartSandbox
        // is the click listener.
        sandbox.onClick.AddListener(Ui.Add<LobbySandboxButton>(sandbox.gameObject).StartSandbox);

        var saves = Ui.Child<LobbySaveButtons>(canvas, "SaveButtons");
        // Only the Continue button is handed to the save component, under the name continueButton;
        // Delete just gets DeleteSaveGame as its listener.
        Ui.Set(saves, "continueButton", Ui.Button(saves.transform, "Continue", saves.ContinueGame));
        Ui.Button(saves.transform, "Delete", saves.DeleteSaveGame);

        // The notice scene's button: OneTimeSceneButtonLoader finds the Button and adds its listener.
        Ui.Add<OneTimeSceneButtonLoader>(Ui.Button(canvas, "Notice").gameObject);

        // The player's avatar and name with its reward border; the pickers show the same sprites.
        var avatars = new Sprite[LobbyAvatarCount];
        // Sprites that carry only a name. The same array instance goes to the display and to both
        // pickers, so an avatar index picks the same sprite everywhere.
        for (int i = 0; i < avatars.Length; i++) avatars[i] = Blank("Avatar" + i);
        var avatar = Ui.Child<PlayerAvatarDisplay>(canvas, "Avatar");
        Ui.Set(avatar, "avatarSprites", avatars);
        Ui.Set(avatar, "avatarImage", Ui.Child<Image>(avatar.transform, "Image"));
        Ui.Set(avatar, "usernameText", Ui.Text(avatar.transform, "Name"));
        // The border is a child of the avatar display, and its image target is an Image on the
        // border's own object.
        var border = Ui.Child<AvatarRewardBorderController>(avatar.transform, "Border");
        Ui.Set(border, "imageTarget", Ui.Add<Image>(border.gameObject));
        Ui.Set(border, "blueBorderSprite", Blank("BlueBorder"));
        Ui.Set(border, "purpleBorderSprite", Blank("PurpleBorder"));
        Ui.Set(border, "goldBorderSprite", Blank("GoldBorder"));

        // The first-launch panel: the component stays active and shows or hides its panel.
        var profile = Ui.Child<FirstLaunchUsernamePanel>(canvas, "Profile");
        var panel = Ui.Obj("Panel", profile.transform);
        Ui.Set(profile, "usernamePanel", panel);
        Ui.Set(profile, "usernameInputField", Ui.Child<TMP_InputField>(panel.transform, "Name"));
        Ui.Set(profile, "submitButton", Ui.Button(panel.transform, "Submit"));
        Ui.Set(profile, "statusText", Ui.Text(panel.transform, "Status"));
        // A second AvatarPickerUI, built under the panel so that hiding the panel hides the picker
        // too; settings builds another one from the same sprites.
        Ui.Set(profile, "avatarPicker", AvatarPicker(panel.transform, avatars));

        var user = Ui.Button(canvas, "User");
        // The opener sits on the User button and keeps the first-launch panel component as its
        // target.
        var opener = Ui.Add<LobbyUserPopupOpener>(user.gameObject);
        Ui.Set(opener, "firstLaunchUsernamePanel", profile);
        user.onClick.AddListener(opener.OpenUserPopup);

        // Settings, opened and closed through the LevelLoader.
        var settings = Ui.Child<SettingsUI>(canvas, "Settings");
        var s = settings.transform;
        settings.masterVolumeSlider = Ui.Child<Slider>(s, "Master");
        settings.musicVolumeSlider = Ui.Child<Slider>(s, "Music");
        settings.ambientVolumeSlider = Ui.Child<Slider>(s, "Ambient");
        // The effects slider is not handed to SettingsUI; it is kept as a local only to feed the
        // two effects managers further down.
        var effects = Ui.Child<Slider>(s, "Effects");
        settings.promptsToggle = Ui.Child<Toggle>(s, "Prompts");
        settings.promptsToggleLabel = Ui.Text(s, "PromptsLabel");
        settings.usernameInputField = Ui.Child<TMP_InputField>(s, "Name");
        settings.saveUsernameButton = Ui.Button(s, "SaveName");
        settings.usernameStatusText = Ui.Text(s, "NameStatus");
        settings.avatarPicker = AvatarPicker(s, avatars);
        settings.saveAvatarButton = Ui.Button(s, "SaveAvatar");
        Ui.Button(s, "Credits", settings.OpenCredits);
        Ui.Button(s, "Quit", settings.QuitGame);
        // The LevelLoader gets its own object and holds the settings panel, so both the
        // SettingsButton and the panel's Close button go through it.
        var loader = Ui.Add<LevelLoader>(Ui.Obj("LevelLoader"));
        loader.SettingsPanel = settings.gameObject;
        Ui.Button(canvas, "SettingsButton", loader.OpenSettingsPanel);
        Ui.Button(s, "Close", loader.CloseSettingsPanel);
        // Settings is hidden only after all its wiring is done, and stays hidden until the loader
        // opens it.
        settings.gameObject.SetActive(false);

        // The three audio managers; the effects slider feeds the two that play effects.
        var music = Ui.Add<AudioManager>(Ui.Obj("AudioManager"));
        music.musicSource = Ui.Child<AudioSource>(music.transform, "Music");
        music.ambientSource = Ui.Child<AudioSource>(music.transform, "Ambient");
        var ui = Ui.Add<UIAudioManager>(Ui.Obj("UIAudioManager"));
        ui.audioSource = Ui.Add<AudioSource>(ui.gameObject);
        var fx = Ui.Obj("FxSoundManager");
        // The AudioSource goes on the object before FxSoundManager is added, so it is already
        // there when the manager arrives.
        Ui.Add<AudioSource>(fx);
        // Both listeners receive the slider's new value on every change, in the order added: the
        // FX manager first, then the UI audio manager.
        effects.onValueChanged.AddListener(Ui.Add<FxSoundManager>(fx).SetSfxVolume);
        effects.onValueChanged.AddListener(ui.SetSfxVolume);

        // The reward flag service gets its own object; nothing else here references it.
        Ui.Add<BackendRewardFlagService>(Ui.Obj("BackendRewardFlagService"));
    }

    /// <summary>
    /// The credits scene has a canvas of its own, a scroller holding a text child that reads
    /// "Credits", and a Close button that calls the scroller's CloseCredits.
    /// </summary>
    static void BuildCredits()
    {
        var canvas = Ui.Add<Canvas>(Ui.Obj("CreditsCanvas")).transform;
        var scroller = Ui.Child<CreditsScroller>(canvas, "Credits");
        Ui.Text(scroller.transform, "Text", "Credits");
        Ui.Button(canvas, "Close", scroller.CloseCredits);
    }

    /// <summary>
    /// Builds an avatar picker under parent with a preview image, an index label and previous/next
    /// buttons, each handed to the picker by field name along with the shared sprite array. Called
    /// once for the first-launch panel and once for settings.
    /// </summary>
    static AvatarPickerUI AvatarPicker(Transform parent, Sprite[] avatars)
    {
        var picker = Ui.Child<AvatarPickerUI>(parent, "AvatarPicker");
        var t = picker.transform;
        Ui.Set(picker, "avatarSprites", avatars);
        Ui.Set(picker, "avatarPreviewImage", Ui.Child<Image>(t, "Image"));
        Ui.Set(picker, "avatarIndexLabel", Ui.Text(t, "Label"));
        Ui.Set(picker, "previousButton", Ui.Button(t, "Previous"));
        Ui.Set(picker, "nextButton", Ui.Button(t, "Next"));
        return picker;
    }

    static Sprite Blank(string name)
    {
        // A sprite with only its name set; no texture is assigned here.
        return new Sprite { name = name };
    }
}
