/*
 * Each test builds its own Host, drives the module the way the game would (talking, Goto,
 * reloading, audio calls, dying, pausing) and reads the outcome from shared state. That state is
 * the player's state number, the overworld wrapped in the level, the journal's pages, the draw
 * record, the audio fields and the module's two static flags. The first test unregisters early to
 * show that the stub game runs plainly once the module's hooks are off. Expected positions follow
 * from the 1920 by 1080 redraw target.
 */
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CalnoNo;
using Celeste.Mod.CalnoNo.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace CalnoNo.Tests;

/// <summary>
/// One test a job, each started where the host starts it.
/// </summary>
public class JobTests {

    [Fact]
    public void ModuleHoldsTheHostsObjectsAndUnloadTakesEveryHookOff() {
        using Host host = new();
        Assert.IsType<CalnoNoModuleSettings>(CalnoNoModule.Settings);
        Assert.IsType<CalnoNoModuleSession>(CalnoNoModule.Session);
        Assert.IsType<CalnoNoModuleSaveData>(CalnoNoModule.SaveData);
        // Opening the journal first leaves the player held and the counter off, so the checks
        // after Unregister can show that nothing undoes them.
        host.OpenJournal();
        Player player = host.Player;
        Everest.Unregister(host.Module);

        // Both calls report a change because no hook is left to refuse it.
        Assert.True(Audio.SetMusic("event:/music/unloaded"));
        Assert.True(Audio.SetAmbience("event:/env/unloaded"));
        host.Level.Pause();
        // With no hook in place, Die runs the stub body and returns a dead body.
        Assert.NotNull(player.Die(Vector2.Zero));
        Assert.False(host.Counter.Active);
        AssetReloadHelper.ReloadLevel();
        // Reloading no longer sets the held player back, unlike what
        // ReloadingWhileOpenSetsTheHeldPlayerBackFirst shows with the module loaded.
        Assert.Equal(11, player.StateMachine.State);

        CalnoNoModule.OpenCustom = true;
        Overworld overworld = Host.RealOverworld();
        // A real main menu's CreateButtons no longer clears the flag.
        Assert.True(CalnoNoModule.OpenCustom);
        overworld.Goto<OuiJournal>();
        Host.StepUntil(overworld, () => overworld.Current is OuiJournal);
        // The journal's enter event has no handler left, so only the cover is there.
        Assert.Single(((OuiJournal) overworld.Current).Pages);
    }

    [Fact]
    public void TalkingToTheTriggerOpensTheJournalAndTurnsThePromptOff() {
        using Host host = new();
        TalkComponent talk = host.Level.Tracker.GetEntity<JournalTrigger>().Components.OfType<TalkComponent>().Single();
        // The prompt is drawn at 16,16, which is half of the trigger's 32 by 32 size.
        Assert.Equal(new Vector2(16, 16), talk.DrawAt);

        OuiJournal journal = host.OpenJournal();
        // The journal holds the cover and two spreads: page 1 shows the start and b-00, and page 2
        // shows c-00.
        Assert.Equal(3, journal.Pages.Count);
        Assert.False(talk.Enabled);
    }

    [Fact]
    public void OpeningHoldsThePlayerAndRunsTheOverworldInsideTheLevelOnce() {
        using Host host = new();
        Player player = host.Player;
        player.Holding = new Entity();
        InGameOverworldHelper.OpenJournal(player, Host.Area, true);
        host.Step();

        Assert.Null(player.Holding);
        Assert.Equal(11, player.StateMachine.State);
        Assert.False(host.Counter.Active);
        // Overworld.Begin added the snow, mountain and wipe renderers; only the snow remains.
        Assert.IsType<HiresSnow>(Assert.Single(host.Overworld.RendererList.Renderers));
        Host.StepUntil(host.Level, () => host.Overworld.Current is OuiJournal);

        // A second request while the journal is open adds no second overworld and keeps the
        // journal current.
        InGameOverworldHelper.OpenJournal(player, Host.Area, true);
        host.Step();
        Assert.Single(host.Level.Entities.OfType<Celeste.Mod.Entities.SceneWrappingEntity<Overworld>>());
        Assert.IsType<OuiJournal>(host.Overworld.Current);
        Assert.False(CalnoNoModule.OpenCustom || OuiHelper_EnterJournal.Start);
    }

    [Fact]
    public void RequestedJournalHoldsACoverAndTheCheckpointSpreadsOnce() {
        using Host host = new();
        OuiJournal journal = host.OpenJournal();

        Assert.IsType<OuiJournalCover>(journal.Pages[0]);
        // ActiveFont records text wrapped in quotes, so this keeps only the written names.
        string[] Names(int page) => [.. Host.Redraw(journal.Pages[page]).Select(c => c.What).Where(w => w.StartsWith('"'))];
        Assert.Equal(["\"overworld_start\"", "\"cp_b\""], Names(1));
        Assert.Equal(["\"cp_c\""], Names(2));
        Assert.False(CalnoNoModule.OpenCustom);

        // Entering again clears the pages, and with OpenCustom already false only the cover comes
        // back.
        journal.Overworld.Goto<OuiJournal>();
        Host.StepUntil(host.Level, () => journal.Overworld.Current == journal);
        Assert.IsType<OuiJournalCover>(Assert.Single(journal.Pages));
    }

    [Fact]
    public void SpreadDrawsEachCheckpointInItsHalfWithItsBerryRow() {
        using Host host = new();
        DrawCall[] calls = Host.Redraw(host.OpenJournal().Pages[2]);

        // The last two draws are c-00's berries: its table berry and its core berry.
        Assert.Equal(["page", "polaroid", "0/a/c-00", "\"cp_c\"", "collectables/strawberry", "collectables/strawberry"], calls.Select(c => c.What));
        Assert.Equal(calls[1].Position, calls[2].Position);
        // 480 is the middle of the left half of a 1920-wide target, which is where c-00, alone on
        // its spread, is drawn.
        Assert.Equal(480, calls[3].Position.X);
        Assert.True(calls[3].Position.Y > calls[1].Position.Y);
        Assert.Equal([480 - 26.5f, 480 + 26.5f], calls[4..].Select(c => c.Position.X));
        Assert.True(calls[4].Position.Y > calls[3].Position.Y);
    }

    [Fact]
    public void BackingOutFreesThePlayerThenTheSnowFadesAndTheOverworldCloses() {
        using Host host = new();
        Overworld overworld = host.OpenJournal().Overworld;
        overworld.Goto<OuiChapterSelect>();
        // The player is freed while the wrapper is still in the level and the snow still shows.
        Host.StepUntil(host.Level, () => host.Player.StateMachine.State == 0);
        Assert.NotNull(host.Overworld);
        Assert.True(overworld.Snow.Alpha > 0.01f);

        // The wrapper leaves only after the snow's alpha has dropped to 0.01 or lower.
        Host.StepUntil(host.Level, () => host.Overworld == null);
        Assert.True(overworld.Snow.Alpha <= 0.01f);
        Assert.True(host.Counter.Active);
        Assert.False(CalnoNoModule.OpenCustom || OuiHelper_EnterJournal.Start);
    }

    [Fact]
    public void MusicAndAmbienceStayWhileTheJournalIsOpen() {
        using Host host = new();
        Audio.SetMusic("event:/music/level");
        Assert.Equal("event:/music/level", Audio.CurrentMusic);
        host.OpenJournal();

        // Both changes are refused while the journal is open.
        Assert.False(Audio.SetMusic("event:/music/overworld"));
        Assert.False(Audio.SetAmbience("event:/env/overworld"));
        Assert.Equal("event:/music/level", Audio.CurrentMusic);
        // A null path still goes through, and this also clears CurrentMusic for later tests.
        Assert.True(Audio.SetMusic(null));
    }

    [Fact]
    public void ReloadingWhileOpenSetsTheHeldPlayerBackFirst() {
        using Host host = new();
        host.OpenJournal();
        Player player = host.Player;
        // The player is set back to state 0, and the engine's scene becomes the rebuilt level.
        AssetReloadHelper.ReloadLevel();
        Assert.Equal(0, player.StateMachine.State);
        Assert.NotSame(host.Level, Engine.Scene);
    }

    [Fact]
    public void MainMenuClearsLeftoverFlagsOnlyInARealOverworld() {
        using Host host = new();
        Overworld inLevel = host.OpenJournal().Overworld;
        CalnoNoModule.OpenCustom = OuiHelper_EnterJournal.Start = true;
        inLevel.Goto<OuiMainMenu>();
        Host.StepUntil(host.Level, () => inLevel.Current is OuiMainMenu);
        host.Step();
        // Inside the level's overworld, the menu leaves both flags set.
        Assert.True(CalnoNoModule.OpenCustom && OuiHelper_EnterJournal.Start);

        Host.RealOverworld();
        // A real overworld's menu runs CreateButtons, which clears both flags.
        Assert.False(CalnoNoModule.OpenCustom || OuiHelper_EnterJournal.Start);
    }

    [Fact]
    public void UntrackedCoreBerryIsLoadedAsACoreBerryAndListed() {
        using Host host = new();
        Assert.IsAssignableFrom<FrostTempleHelper.CoreBerry>(host.Level.Tracker.GetEntity<UntrackedCoreBerry>());
        Assert.False(Everest.TrackedStrawberries["CalnoNo/UntrackedCoreBerry"]);
        // The third entry of the built data is c-00, and it lists the core berry as untracked.
        Assert.Contains(JournalData.Build(Host.Area, true)[2].Berries, b => b.Untracked);
    }
}
