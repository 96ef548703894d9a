// What the scene files would hold: each builder makes a scene's objects, their components, the values
// an inspector would set and the listeners a scene sets.
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("Lobby_Scene", BuildLobby);
        Engine.RegisterScene("MainGame_Scene", BuildMainGame);
        Engine.RegisterScene("Notice_Scene", BuildNotice);
        Engine.RegisterScene("CreditsScene", BuildCredits);
    }

    static void BuildNotice()
    {
        Ui.Add<LevelLoader>(Ui.Obj("LevelLoader"));
    }
}
