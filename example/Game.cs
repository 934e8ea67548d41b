using UnityEngine.Hosting;

/// <summary>This instance's settings: the command line of the start.</summary>
public sealed class Settings
{
    public string Ip = "127.0.0.1";
    public string ServerAddress = "127.0.0.1";
    public int Port = 7777;
    public string DataPath;
}

/// <summary>What Unity's player does for this game: an engine with the project's layers and its two scenes, scene 0 loaded.</summary>
public static class Game
{
    public static readonly string[] LayerNames =
    {
        "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
        "Player", "Boss", "Minion", "PlayerProjectile", "BossProjectile", "Terrain", "Ammo",
    };

    public static Engine Create(Settings settings)
    {
        Engine engine = new Engine(settings.Ip, settings.DataPath);
        for (int i = 0; i < LayerNames.Length; i++)
            engine.Layers[i] = LayerNames[i];
        engine.RegisterScene(0, () => LobbyScene.Build(settings));
        engine.RegisterScene(1, () => BattleScene.Build(settings));
        engine.LoadScene(0);
        return engine;
    }
}
