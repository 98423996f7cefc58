// Stand-in for the game itself: its areas, save, level, player, audio and overworld screens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>
/// The game's types carry only the fields that the module and tests touch. Methods the loader hooks
/// run through the On.Celeste chains. Overworld adds one of each concrete Oui subclass found in the
/// registered assemblies and enters the first one that claims to be the start.
/// </summary>
public enum AreaMode { Normal, BSide, CSide }

public record struct AreaKey(int ID, AreaMode Mode = AreaMode.Normal);

public record struct EntityID(string Level, int ID);

public record CheckpointData(string Level, string Name, int Strawberries);

public class AreaData {
    public static readonly List<AreaData> Areas = [];
    public ModeProperties[] Mode;

    public static string GetCheckpointName(AreaKey area, string level) =>
        Dialog.Clean(Areas[area.ID].Mode[(int) area.Mode].Checkpoints.First(c => c.Level == level).Name);
}

public class ModeProperties {
    public CheckpointData[] Checkpoints = [];
    public int StartStrawberries;
    public EntityData[,] StrawberriesByCheckpoint;
    public MapData MapData = new();
}

public class MapData {
    public List<LevelData> Levels = [];
}

public class LevelData {
    public string Name;
    public Vector2 Position;
    public List<EntityData> Entities = [];
}

public class EntityData {
    public int ID;
    public string Name;
    public LevelData Level;
    public Vector2 Position;
    public int Width, Height;
    public Vector2[] Nodes = [];
    public Dictionary<string, object> Values = [];

    public bool Bool(string key, bool defaultValue) =>
        Values.TryGetValue(key, out object value) ? Convert.ToBoolean(value) : defaultValue;
}

public class SaveData {
    public static SaveData Instance;
    public AreaKey LastArea;
    public List<AreaStats> Areas = [];

    public HashSet<string> GetCheckpoints(AreaKey area) => Areas[area.ID].Modes[(int) area.Mode].Checkpoints;
}

public class AreaStats {
    public AreaModeStats[] Modes = [new(), new(), new()];
}

public class AreaModeStats {
    public HashSet<EntityID> Strawberries = [];
    public HashSet<string> Checkpoints = [];
}

public class Session {
    public AreaKey Area;
    public HashSet<EntityID> Strawberries = [];
}

public static class Dialog {
    public static readonly Dictionary<string, string> Texts = [];
    public static string Clean(string key) => Texts.GetValueOrDefault(key, key);
}

public class Level : Scene {
    public Session Session;
    public LevelData Data;

    public Level() => Add(new TotalStrawberriesDisplay());

    public void LoadLevel(LevelData data) {
        Data = data;
        foreach (EntityData entity in data.Entities) {
            if (entity.Name == "player") Add(new Player(entity.Position + data.Position));
            else if (Everest.CreateEntity(entity, data.Position) is Entity custom) Add(custom);
        }
    }

    public void Pause(int startIndex = 0, bool minimal = false, bool quickReset = false) =>
        Everest.Events.Level.Pause(this, startIndex, minimal, quickReset);
}

public class TotalStrawberriesDisplay : Entity { }

public class PlayerDeadBody : Entity { }

public class Player(Vector2 position) : Entity(position) {
    public StateMachine StateMachine = new();
    public Entity Holding;
    public bool Dead;

    public void Drop() => Holding = null;

    public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
        On.Celeste.Player.Chain((self, _, _, _) => self.DieHere())(this, direction, evenIfInvincible, registerDeathInStats);

    private PlayerDeadBody DieHere() {
        if (Dead) return null;
        Dead = true;
        PlayerDeadBody body = new() { Position = Position };
        Scene.Add(body);
        RemoveSelf();
        return body;
    }

    /// <summary>
    /// Talk stands in for pressing the talk button. It calls every enabled prompt whose bounds hold
    /// the player and ignores PlayerMustBeFacing, which the game checks.
    /// </summary>
    public void Talk() {
        foreach (TalkComponent talk in Scene.Entities.SelectMany(e => e.Components).OfType<TalkComponent>().ToArray()) {
            if (talk.Enabled && talk.Bounds.Contains(Position - talk.Entity.Position)) talk.OnTalk(this);
        }
    }
}

public class Trigger(EntityData data, Vector2 offset) : Entity(data.Position + offset) { }

public class TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk) : Component {
    public Rectangle Bounds = bounds;
    public Vector2 DrawAt = drawAt;
    public Action<Player> OnTalk = onTalk;
    public bool Enabled = true;
    public bool PlayerMustBeFacing = true;
}

public static class Audio {
    public static string CurrentMusic, CurrentAmbience;

    public static bool SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true) =>
        On.Celeste.Audio.Chain((p, _, _) => Change(ref CurrentMusic, p))(path, startPlaying, allowFadeOut);

    public static bool SetAmbience(string path, bool startPlaying = true) =>
        On.Celeste.Audio.Chain((p, _) => Change(ref CurrentAmbience, p))(path, startPlaying);

    /// <summary>
    /// Play does nothing here, whereas the game plays the sound event.
    /// </summary>
    public static void Play(string path) { }

    private static bool Change(ref string current, string path) {
        if (current == path) return false;
        current = path;
        return true;
    }
}

/// <summary>
/// The snow, mountain and wipe renderers draw nothing here, unlike the game's.
/// </summary>
public class HiresSnow : Renderer {
    public float Alpha = 1f, ParticleAlpha = 1f;
}

public class MountainRenderer : Renderer { }

public class ScreenWipe : Renderer { }

public class OverworldLoader(Overworld.StartMode startMode, HiresSnow snow) {
    public Overworld.StartMode StartMode = startMode;
    public HiresSnow Snow = snow;
}

public class Overworld(OverworldLoader loader) : Scene {
    public enum StartMode { MainMenu }

    public HiresSnow Snow = loader.Snow;
    public Oui Current, Next;

    public override void Begin() {
        RendererList.Add(Snow);
        RendererList.Add(new MountainRenderer());
        RendererList.Add(new ScreenWipe());
        foreach (Type type in Everest.Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Oui)) && !t.IsAbstract)) {
            Add((Oui) Activator.CreateInstance(type));
        }
        Entities.UpdateLists();
        Current = Entities.OfType<Oui>().FirstOrDefault(oui => oui.IsStart(this, loader.StartMode));
    }

    public void Goto<T>() where T : Oui {
        Oui last = Current;
        Next = Entities.FindFirst<T>();
        Current = null;
        Entity runner = new();
        runner.Add(new Coroutine(Transition(last, Next, runner)));
        Add(runner);
    }

    private IEnumerator Transition(Oui last, Oui next, Entity runner) {
        if (last != null) yield return last.Leave(next);
        if (next.Scene != null) {
            yield return next.Enter(last);
            Current = next;
        }
        Next = null;
        runner.RemoveSelf();
    }
}

public abstract class Oui : Entity {
    public Overworld Overworld => SceneAs<Overworld>();
    public virtual bool IsStart(Overworld overworld, Overworld.StartMode start) => false;
    public abstract IEnumerator Enter(Oui from);
    public abstract IEnumerator Leave(Oui next);
}

public class OuiChapterSelect : Oui {
    public override IEnumerator Enter(Oui from) { yield break; }
    public override IEnumerator Leave(Oui next) { yield break; }
}

public class OuiMainMenu : Oui {
    public override bool IsStart(Overworld overworld, Overworld.StartMode start) {
        if (start != Overworld.StartMode.MainMenu) return false;
        Add(new Coroutine(Enter(null)));
        return true;
    }

    public override IEnumerator Enter(Oui from) {
        CreateButtons();
        yield break;
    }

    public override IEnumerator Leave(Oui next) { yield break; }

    public void CreateButtons() => On.Celeste.OuiMainMenu.Chain(_ => { })(this);
}

public class OuiJournal : Oui {
    public List<OuiJournalPage> Pages = [];

    /// <summary>
    /// Enter adds only a cover before the loader's event runs; the game's journal also builds its
    /// progress and other pages.
    /// </summary>
    public override IEnumerator Enter(Oui from) {
        Pages.Clear();
        Pages.Add(new OuiJournalCover(this));
        Everest.Events.Journal.Enter(this, from);
        yield break;
    }

    public override IEnumerator Leave(Oui next) { yield break; }
}

public class OuiJournalPage(OuiJournal journal) {
    public OuiJournal Journal = journal;
    public string PageTexture;

    public virtual void Redraw(VirtualRenderTarget buffer) =>
        Draw.Calls.Add(new DrawCall(PageTexture, new Vector2(buffer.Width, buffer.Height) / 2f, Color.White, 1f, 0f));
}

public class OuiJournalCover : OuiJournalPage {
    public OuiJournalCover(OuiJournal journal) : base(journal) => PageTexture = "cover";
}

public static class OuiChapterPanel {
    public static string GetCheckpointPreviewName(AreaKey area, string level) =>
        $"{area.ID}/{(char) ('a' + (int) area.Mode)}/{level ?? "start"}";
}

public static class GFX {
    public static readonly Atlas Gui = new();
}

public static class MTN {
    public static readonly Atlas Checkpoints = new();
}

public static class ActiveFont {
    public static void Draw(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color) =>
        Monocle.Draw.Calls.Add(new DrawCall($"\"{text}\"", position, color, scale.X, 0f));
}
