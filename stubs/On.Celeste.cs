// Stand-in for the hook events that the mod loader makes from the game's methods: the last hook added runs outermost.
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using Game = Celeste;

namespace On.Celeste;

/// <summary>
/// Hooks take effect only in the stub methods that call Chain, and an event with no subscribers
/// leaves the plain body to run.
/// </summary>
public static class Audio {
    public delegate bool orig_SetMusic(string path, bool startPlaying, bool allowFadeOut);
    public delegate bool hook_SetMusic(orig_SetMusic orig, string path, bool startPlaying, bool allowFadeOut);
    public delegate bool orig_SetAmbience(string path, bool startPlaying);
    public delegate bool hook_SetAmbience(orig_SetAmbience orig, string path, bool startPlaying);
    public static event hook_SetMusic SetMusic;
    public static event hook_SetAmbience SetAmbience;

    internal static orig_SetMusic Chain(orig_SetMusic body) =>
        Hooks.Chain(SetMusic, body, (hook, next) => (path, start, fade) => hook(next, path, start, fade));
    internal static orig_SetAmbience Chain(orig_SetAmbience body) =>
        Hooks.Chain(SetAmbience, body, (hook, next) => (path, start) => hook(next, path, start));
}

public static class Player {
    public delegate Game.PlayerDeadBody orig_Die(Game.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public delegate Game.PlayerDeadBody hook_Die(orig_Die orig, Game.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public static event hook_Die Die;

    internal static orig_Die Chain(orig_Die body) =>
        Hooks.Chain(Die, body, (hook, next) => (self, direction, even, register) => hook(next, self, direction, even, register));
}

public static class OuiMainMenu {
    public delegate void orig_CreateButtons(Game.OuiMainMenu self);
    public delegate void hook_CreateButtons(orig_CreateButtons orig, Game.OuiMainMenu self);
    public static event hook_CreateButtons CreateButtons;

    internal static orig_CreateButtons Chain(orig_CreateButtons body) =>
        Hooks.Chain(CreateButtons, body, (hook, next) => self => hook(next, self));
}
