// Plays the host: registers the module, loads a room of a small area, talks to the journal trigger,
// prints the journal's pages and their draws, then backs out and shows the level running again.
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CalnoNo;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

// The module is registered before the room loads, because custom entities are only created from
// the assemblies of registered modules. The textures, dialog entries, save and session are also
// set up before the first Update. Nothing runs in real time: the room is stepped by hand, and
// StepUntil gives up after 600 frames, so a journal that never opens cannot hang the run.
// Draw.Calls is cleared before each page is redrawn, so only that page's draws are printed.
CalnoNoModule module = new();
Everest.Register(module);

AreaKey area = new(0);
MTN.Checkpoints["polaroid"] = new MTexture("polaroid", 800, 900);
foreach (string checkpoint in new[] { null, "b-00", "c-00", "d-00" }) {
    // A null checkpoint names the start, so for area 0 in Normal mode the names are 0/a/start,
    // 0/a/b-00, 0/a/c-00 and 0/a/d-00.
    string path = OuiChapterPanel.GetCheckpointPreviewName(area, checkpoint);
    MTN.Checkpoints[path] = new MTexture(path, 720, 405);
}
GFX.Gui["collectables/strawberry"] = new MTexture("collectables/strawberry", 64, 64);
// Dialog.Clean returns the key itself when no text is set, so without these entries the pages
// would show the raw keys such as cp_b.
Dialog.Texts["overworld_start"] = "Start";
Dialog.Texts["cp_b"] = "Old Bridge";
Dialog.Texts["cp_c"] = "Ice Cave";
Dialog.Texts["cp_d"] = "Summit";

// Rooms sit 320 units apart and LoadLevel adds that offset, so the player placed at x 100 in c-00
// ends up at 3 * 320 + 100 = 1060.
LevelData[] rooms = [.. new[] { "a-00", "a-01", "b-00", "c-00", "d-00" }.Select((name, i) => new LevelData { Name = name, Position = new Vector2(i * 320, 0) })];
EntityData Place(string room, string name, int id, float x) {
    LevelData level = rooms.First(r => r.Name == room);
    EntityData data = new() { ID = id, Name = name, Level = level, Position = new Vector2(x, 0), Width = 32, Height = 32 };
    level.Entities.Add(data);
    return data;
}

ModeProperties mode = new() {
    Checkpoints = [new("b-00", "cp_b", 2), new("c-00", "cp_c", 1), new("d-00", "cp_d", 1)],
    StartStrawberries = 2,
    StrawberriesByCheckpoint = new EntityData[4, 2] {
        { Place("a-00", "strawberry", 10, 40), Place("a-01", "strawberry", 11, 40) },
        { Place("b-00", "strawberry", 20, 40), null },
        { Place("c-00", "strawberry", 30, 40), null },
        { Place("d-00", "strawberry", 40, 40), null }
    },
    MapData = new MapData { Levels = [.. rooms] }
};
AreaData.Areas.Add(new AreaData { Mode = [mode] });
// The player stands 10 units right of the trigger, and that offset is what Talk tests against the
// prompt's bounds.
Place("c-00", "player", 1, 100);
Place("c-00", "CalnoNo/JournalTrigger", 2, 90);
Place("c-00", "CalnoNo/UntrackedCoreBerry", 31, 200);

SaveData.Instance = new SaveData { LastArea = area, Areas = [new AreaStats()] };
AreaModeStats stats = SaveData.Instance.Areas[0].Modes[0];
stats.Checkpoints.UnionWith(["b-00", "c-00"]);
stats.Strawberries.UnionWith([new("a-00", 10), new("c-00", 31), new("a-01", 11), new("b-00", 20)]);

Level room = new() { Session = new Session { Area = area, Strawberries = [new("a-01", 11), new("b-00", 20)] } };
room.LoadLevel(rooms[3]);
Engine.Scene = room;
room.Update();

void StepUntil(Func<bool> done) {
    for (int frame = 0; frame < 600 && !done(); frame++) room.Update();
}

Player player = room.Tracker.GetEntity<Player>();
player.Talk();
// An entity added during Talk only enters the list at the next UpdateLists, so one Update must run
// before FindFirst can see the wrapper.
room.Update();
Overworld overworld = room.Entities.FindFirst<SceneWrappingEntity<Overworld>>().WrappedScene;
StepUntil(() => overworld.Current is OuiJournal);

Console.WriteLine($"Journal open, player in state {player.StateMachine.State}");
foreach (OuiJournalPage page in ((OuiJournal) overworld.Current).Pages) {
    Console.WriteLine(page.GetType().Name);
    Draw.Calls.Clear();
    page.Redraw(new VirtualRenderTarget(1920, 1080));
    foreach (DrawCall call in Draw.Calls) Console.WriteLine($"  {call}");
}

overworld.Goto<OuiChapterSelect>();
StepUntil(() => room.Entities.FindFirst<SceneWrappingEntity<Overworld>>() == null);
Console.WriteLine($"Journal closed, player in state {player.StateMachine.State}, berry counter running: {room.Entities.FindFirst<TotalStrawberriesDisplay>().Active}");
Everest.Unregister(module);
