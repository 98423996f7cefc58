// Stand-in for the mod loader (Celeste.Mod): modules, their events, custom entities, asset reload and logging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod;

/// <summary>
/// Register fills the module's settings, session and save data from its types and records its
/// strawberry ids before Load; CreateEntity takes the first type that declares the entity's id.
/// </summary>
public abstract class EverestModule {
    public virtual Type SettingsType => null;
    public virtual Type SessionType => null;
    public virtual Type SaveDataType => null;
    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;
    public abstract void Load();
    public abstract void Unload();
}

public class EverestModuleSettings { }

public class EverestModuleSession { }

public class EverestModuleSaveData { }

public enum LogLevel { Info }

public static class Logger {
    /// <summary>
    /// Setting a log level has no effect in this stub.
    /// </summary>
    public static void SetLogLevel(string tag, LogLevel level) { }
}

public static class Everest {
    public static readonly List<EverestModule> Modules = [];
    public static readonly Dictionary<string, bool> TrackedStrawberries = [];

    internal static IEnumerable<Assembly> Assemblies =>
        Modules.Select(m => m.GetType().Assembly).Prepend(typeof(Everest).Assembly).Distinct();

    public static void Register(EverestModule module) {
        module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
        module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
        module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
        Modules.Add(module);
        foreach (Type type in module.GetType().Assembly.GetTypes()) {
            if (type.GetCustomAttribute<RegisterStrawberryAttribute>() is { } berry) {
                foreach (string id in type.GetCustomAttribute<CustomEntityAttribute>().IDs) TrackedStrawberries[id] = berry.Tracked;
            }
        }
        module.Load();
    }

    public static void Unregister(EverestModule module) {
        module.Unload();
        Modules.Remove(module);
    }

    internal static Entity CreateEntity(EntityData data, Vector2 offset) {
        Type type = Assemblies.SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => t.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true);
        if (type == null) return null;
        return type.GetConstructor([typeof(EntityData), typeof(Vector2), typeof(EntityID)]) is { } withID
            ? (Entity) withID.Invoke([data, offset, new EntityID(data.Level.Name, data.ID)])
            : (Entity) Activator.CreateInstance(type, data, offset);
    }

    public static class Events {
        public static class Journal {
            public static event Action<OuiJournal, Oui> OnEnter;
            internal static void Enter(OuiJournal journal, Oui from) => OnEnter?.Invoke(journal, from);
        }

        public static class Level {
            public static event Action<Celeste.Level, int, bool, bool> OnPause;
            internal static void Pause(Celeste.Level level, int startIndex, bool minimal, bool quickReset) =>
                OnPause?.Invoke(level, startIndex, minimal, quickReset);
        }
    }
}

public static class AssetReloadHelper {
    public static Scene ReturnToScene;

    /// <summary>
    /// Reloading here loads no assets; it only rebuilds the level from the same session and room,
    /// passing through any hooks on this method.
    /// </summary>
    public static void ReloadLevel() => Hook.Run(typeof(AssetReloadHelper).GetMethod(nameof(ReloadLevel)), () => {
        ReturnToScene = Engine.Scene;
        if (ReturnToScene is Level level) {
            Level reloaded = new() { Session = level.Session };
            reloaded.LoadLevel(level.Data);
            Engine.Scene = reloaded;
        }
    });
}
