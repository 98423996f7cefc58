/*
 * Runs an Overworld scene inside the current Level, wrapped in an entity, so the journal can be
 * shown without leaving play. Load installs hooks that close the wrapper on pause or player death,
 * drop music and ambience changes while it is the active scene, reset the player's state before an
 * asset reload, and clear the start flags for a standalone overworld. OpenJournal sets the flags
 * read by CalnoNoModule and OuiHelper_EnterJournal, then Open puts the player in state 11 and adds
 * the wrapper. UpdateRoutine fades the snow every frame and calls Close once no Oui is showing.
 * The static overworldWrapper field is the shared state, and null means closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;

namespace Celeste.Mod.CalnoNo;

public static class InGameOverworldHelper {

    /// <summary>
    /// Non-null while a wrapped overworld exists. The OnEnd handler clears it only if the ending
    /// scene is still the tracked one.
    /// </summary>
    private static SceneWrappingEntity<Overworld> overworldWrapper;

    /// <summary>
    /// Detour on the parameterless AssetReloadHelper.ReloadLevel, found by reflection. Unload
    /// disposes it and sets it to null.
    /// </summary>
    private static Hook onReloadLevelHook;

    /// <summary>
    /// True only when the wrapper is attached to the scene the engine is running.
    /// </summary>
    public static bool IsOpen => overworldWrapper?.Scene == Engine.Scene;

    internal static void Load() {
        Everest.Events.Level.OnPause += OnPause;
        On.Celeste.Audio.SetMusic += OnSetMusic;
        On.Celeste.Audio.SetAmbience += OnSetAmbience;
        On.Celeste.Player.Die += OnPlayerDie;
        On.Celeste.OuiMainMenu.CreateButtons += OnOuiMainMenuCreateButtons;
        onReloadLevelHook = new Hook(typeof(AssetReloadHelper).GetMethod("ReloadLevel", Type.EmptyTypes),
            typeof(InGameOverworldHelper).GetMethod("OnReloadLevel", BindingFlags.Static | BindingFlags.NonPublic));
    }

    internal static void Unload() {
        Everest.Events.Level.OnPause -= OnPause;
        On.Celeste.Audio.SetMusic -= OnSetMusic;
        On.Celeste.Audio.SetAmbience -= OnSetAmbience;
        On.Celeste.Player.Die -= OnPlayerDie;
        On.Celeste.OuiMainMenu.CreateButtons -= OnOuiMainMenuCreateButtons;

        onReloadLevelHook?.Dispose();
        onReloadLevelHook = null;
    }

    private static void OnPause(Level level, int startIndex, bool minimal, bool quickReset) {
        if (overworldWrapper != null) {
            Close(level, true, true);
        }
    }

    /// <summary>
    /// Calls the original first. A null dead body means no death took place, so the overlay stays
    /// open.
    /// </summary>
    private static PlayerDeadBody OnPlayerDie(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) {
        PlayerDeadBody deadBody = orig(self, direction, evenIfInvincible, registerDeathInStats);
        if (deadBody != null && self.Scene is Level level && overworldWrapper != null) {
            Close(level, true, true);
        }
        return deadBody;
    }

    /// <summary>
    /// Before the original reload runs, a player that Open left in state 11 is put back to state 0.
    /// </summary>
    private static void OnReloadLevel(Action orig) {
        if (overworldWrapper != null) {
            // During a reload the current scene may not be the Level, so the scene to return to is
            // tried next.
            Level level = Engine.Scene as Level ?? AssetReloadHelper.ReturnToScene as Level;
            Player player = level?.Tracker.GetEntity<Player>();
            if (player != null && player.StateMachine.State == 11) {
                player.StateMachine.State = 0;
            }
        }
        orig();
    }

    /// <summary>
    /// Returning false without calling the original drops every non-null music change while the
    /// overlay is the active scene, so the level's track stays as it is.
    /// </summary>
    private static bool OnSetMusic(On.Celeste.Audio.orig_SetMusic orig, string path, bool startPlaying, bool allowFadeOut) {
        if (path != null && overworldWrapper?.Scene == Engine.Scene) {
            return false;
        }
        return orig(path, startPlaying, allowFadeOut);
    }

    private static bool OnSetAmbience(On.Celeste.Audio.orig_SetAmbience orig, string path, bool startPlaying) {
        if (path != null && overworldWrapper?.Scene == Engine.Scene) {
            return false;
        }
        return orig(path, startPlaying);
    }

    /// <summary>
    /// Drops any held object and sets the flags for a journal start with custom pages. If Open
    /// refuses, the flags are rolled back. JournalArea and OnlyDiscovered stay set in that case,
    /// but they are only read while OpenCustom is true.
    /// </summary>
    public static void OpenJournal(Player player, AreaKey area, bool onlyDiscovered) {
        player.Drop();
        OuiHelper_EnterJournal.Start = true;
        CalnoNoModule.OpenCustom = true;
        CalnoNoModule.JournalArea = area;
        CalnoNoModule.OnlyDiscovered = onlyDiscovered;
        Open(player, out bool opened);
        if (!opened) {
            OuiHelper_EnterJournal.Start = false;
            CalnoNoModule.OpenCustom = false;
        }
    }

    /// <summary>
    /// Inside the wrapper Engine.Scene is the Level, so this only clears the flags for a standalone
    /// Overworld, where a pending journal start must not fire.
    /// </summary>
    private static void OnOuiMainMenuCreateButtons(On.Celeste.OuiMainMenu.orig_CreateButtons orig, OuiMainMenu self) {
        orig(self);
        if (Engine.Scene is Overworld) {
            OuiHelper_EnterJournal.Start = false;
            CalnoNoModule.OpenCustom = false;
        }
    }

    /// <summary>
    /// Does nothing when an overlay is already active or the player is already in state 11.
    /// Otherwise it reports success through opened.
    /// </summary>
    private static void Open(Player player, out bool opened) {
        opened = false;
        if (overworldWrapper?.Scene == Engine.Scene || player.StateMachine.State == 11) {
            return;
        }

        player.StateMachine.State = 11;
        opened = true;
        Level level = player.Scene as Level;

        // The strawberry counter is paused here and reactivated in Close.
        TotalStrawberriesDisplay display = level.Entities.FindFirst<TotalStrawberriesDisplay>();
        if (display != null) {
            display.Active = false;
        }

        // Snow starts fully transparent with particles at 0.25, and UpdateRoutine fades it in.
        overworldWrapper = new SceneWrappingEntity<Overworld>(
            new Overworld(new OverworldLoader((Overworld.StartMode) (-1), new HiresSnow {
                Alpha = 0f,
                ParticleAlpha = 0.25f
            })));

        // Removes the mountain renderer and the screen wipe once the overworld begins, so neither
        // is drawn over the level.
        overworldWrapper.OnBegin += overworld => {
            overworld.RendererList.Remove(overworld.RendererList.Renderers.Find(r => r is MountainRenderer));
            overworld.RendererList.Remove(overworld.RendererList.Renderers.Find(r => r is ScreenWipe));
            overworld.RendererList.UpdateLists();
        };

        // Resets state only if this overworld is still the tracked one, so a late OnEnd from an
        // older wrapper cannot clear a newer one.
        overworldWrapper.OnEnd += overworld => {
            if (overworldWrapper?.WrappedScene == overworld) {
                OuiHelper_EnterJournal.Start = false;
                CalnoNoModule.OpenCustom = false;
                overworldWrapper = null;
            }
        };

        level.Add(overworldWrapper);
        overworldWrapper.Add(new Coroutine(UpdateRoutine(overworldWrapper)));
    }

    /// <summary>
    /// removeScene flushes pending entity changes in the wrapped scene, detaches the wrapper and
    /// resumes the strawberry counter. resetPlayer returns a player in state 11 to state 0 at the
    /// end of the frame, not immediately.
    /// </summary>
    public static void Close(Level level, bool removeScene, bool resetPlayer) {
        if (removeScene) {
            overworldWrapper?.WrappedScene?.Entities.UpdateLists();
            overworldWrapper?.RemoveSelf();

            TotalStrawberriesDisplay display = level.Entities.FindFirst<TotalStrawberriesDisplay>();
            if (display != null) {
                display.Active = true;
            }
        }
        if (resetPlayer) {
            Player player = level.Tracker.GetEntity<Player>();
            if (player != null && player.StateMachine.State == 11) {
                Engine.Scene.OnEndOfFrame += () => player.StateMachine.State = 0;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then resets only the player. The wrapper is left to UpdateRoutine.
    /// </summary>
    private static IEnumerator DelayedCloseRoutine(Level level) {
        yield return null;
        Close(level, false, true);
    }

    private static IEnumerator UpdateRoutine(SceneWrappingEntity<Overworld> wrapper) {
        Level level = wrapper.Scene as Level;
        Overworld overworld = wrapper.WrappedScene;
        while (overworldWrapper?.Scene == Engine.Scene) {
            // A move to OuiChapterSelect is stopped by removing that Oui, and a delayed close
            // releases the player on the next frame.
            if (overworld.Next is OuiChapterSelect) {
                overworld.Next.RemoveSelf();
                overworldWrapper.Add(new Coroutine(DelayedCloseRoutine(level)));
            }
            overworld.Snow.ParticleAlpha = 0.25f;

            // Snow approaches 1 while a Oui is current or an incoming one is in the scene, and
            // approaches 0 otherwise. The rate is 2 per second, so at 60 fps a full fade takes
            // about 30 frames. Below 0.01 the overlay closes.
            if (overworld.Current != null || overworld.Next?.Scene != null) {
                overworld.Snow.Alpha = Calc.Approach(overworld.Snow.Alpha, 1f, Engine.DeltaTime * 2f);
            } else {
                overworld.Snow.Alpha = Calc.Approach(overworld.Snow.Alpha, 0f, Engine.DeltaTime * 2f);
                if (overworld.Snow.Alpha <= 0.01f) {
                    Close(level, true, true);
                }
            }
            yield return null;
        }
        // Once the loop ends, this wrapper is still detached if it is attached to a scene.
        if (wrapper.Scene != null) {
            wrapper.RemoveSelf();
        }
    }
}
