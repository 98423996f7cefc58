/*
 * The game's state lives in statics, so the constructor resets or replaces every piece a test
 * touches: the module's flags, the draw record, the atlases, the area list and the save. For the
 * same reason the assembly runs tests one at a time. Disposing unregisters the module, so its
 * Unload runs before the next host registers it again. The helpers step the level, or a separate
 * main-menu overworld, and fail the test if a wait runs past 600 frames.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CalnoNo;
using Celeste.Mod.Entities;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalnoNo.Tests;

/// <summary>
/// Plays the host: registers the module, builds an area of a start and four checkpoints (two
/// reached) and loads room c-00, with the player, a journal trigger and a core berry, as the scene.
/// </summary>
public sealed class Host : IDisposable {
    public static readonly AreaKey Area = new(0);
    public readonly CalnoNoModule Module = new();
    public readonly Level Level;

    public Player Player => Level.Tracker.GetEntity<Player>();
    public Overworld Overworld => Level.Entities.FindFirst<SceneWrappingEntity<Overworld>>()?.WrappedScene;
    public TotalStrawberriesDisplay Counter => Level.Entities.FindFirst<TotalStrawberriesDisplay>();

    /// <summary>
    /// The callback can change the journal trigger's data before the room is loaded.
    /// </summary>
    public Host(Action<EntityData> trigger = null) {
        CalnoNoModule.OpenCustom = OuiHelper_EnterJournal.Start = false;
        Draw.Calls.Clear();
        GFX.Gui.Clear();
        GFX.Gui["collectables/strawberry"] = new MTexture("collectables/strawberry", 64, 64);
        MTN.Checkpoints["polaroid"] = new MTexture("polaroid", 800, 900);
        string picture = OuiChapterPanel.GetCheckpointPreviewName(Area, "c-00");
        MTN.Checkpoints[picture] = new MTexture(picture, 720, 405);

        // No room gets a position, so every entity sits at 0,0 and the player stands right on the
        // trigger.
        LevelData[] rooms = [.. "a-00 a-01 b-00 c-00 d-00 e-00".Split(' ').Select(name => new LevelData { Name = name })];
        EntityData Place(int room, string name, int id) {
            EntityData data = new() { ID = id, Name = name, Level = rooms[room], Width = 32, Height = 32 };
            rooms[room].Entities.Add(data);
            return data;
        }
        // The table has one row for the start and one per checkpoint; e-00 lists no berries, so
        // its row is empty.
        ModeProperties mode = new() {
            Checkpoints = [new("b-00", "cp_b", 2), new("c-00", "cp_c", 1), new("d-00", "cp_d", 1), new("e-00", "cp_e", 0)],
            StartStrawberries = 2,
            StrawberriesByCheckpoint = new EntityData[5, 2] {
                { Place(0, "strawberry", 10), Place(1, "strawberry", 11) },
                { Place(2, "strawberry", 20), null },
                { Place(3, "strawberry", 30), null },
                { Place(4, "strawberry", 40), null },
                { null, null }
            },
            MapData = new MapData { Levels = [.. rooms] }
        };
        // The core berries are kept out of the table, and only the one in c-00, id 31, is also in
        // the save.
        Place(1, "CalnoNo/UntrackedCoreBerry", 12);
        Place(3, "CalnoNo/UntrackedCoreBerry", 31);
        Place(4, "CalnoNo/UntrackedCoreBerry", 41);
        Place(3, "player", 1);
        EntityData journalTrigger = Place(3, "CalnoNo/JournalTrigger", 2);
        trigger?.Invoke(journalTrigger);
        // The list is cleared so that this area sits at index 0, matching AreaKey 0.
        AreaData.Areas.Clear();
        AreaData.Areas.Add(new AreaData { Mode = [mode] });

        // The save's last area does not exist, so a journal must be opened for the level's area.
        SaveData.Instance = new SaveData { LastArea = new AreaKey(1), Areas = [new AreaStats()] };
        AreaModeStats stats = SaveData.Instance.Areas[0].Modes[0];
        stats.Checkpoints.UnionWith(["b-00", "c-00"]);
        stats.Strawberries.UnionWith([new("a-00", 10), new("a-01", 11), new("b-00", 20), new("c-00", 31)]);

        // The module is registered before the room loads, so CreateEntity can find its entity
        // types.
        Everest.Register(Module);
        Level = new Level { Session = new Session { Area = Area, Strawberries = [new("a-01", 11), new("b-00", 20)] } };
        Level.LoadLevel(rooms[3]);
        Engine.Scene = Level;
        // This first update takes the loaded entities into the level, so the tracker can find
        // them.
        Level.Update();
    }

    public static void StepUntil(Scene scene, Func<bool> done) {
        for (int frame = 0; frame < 600 && !done(); frame++) scene.Update();
        // Checking once more makes a wait that ran out of frames fail the test instead of carrying
        // on.
        Assert.True(done());
    }

    public void Step() => Level.Update();

    public OuiJournal OpenJournal() {
        Player.Talk();
        // One step adds the overworld wrapper; until then the Overworld property is null.
        Step();
        StepUntil(Level, () => Overworld.Current is OuiJournal);
        return (OuiJournal) Overworld.Current;
    }

    public static Overworld RealOverworld() {
        Overworld overworld = new(new OverworldLoader(Overworld.StartMode.MainMenu, new HiresSnow()));
        // Setting the scene begins the overworld, which adds its screens and starts the main menu;
        // the one update then runs the menu's Enter and, with it, any CreateButtons hooks.
        Engine.Scene = overworld;
        overworld.Update();
        return overworld;
    }

    public static DrawCall[] Redraw(OuiJournalPage page) {
        Draw.Calls.Clear();
        page.Redraw(new VirtualRenderTarget(1920, 1080));
        return [.. Draw.Calls];
    }

    public void Dispose() => Everest.Unregister(Module);
}
