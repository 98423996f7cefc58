/*
 * xUnit tests that each build a fresh Host in a using block and check how JournalData.Build lists
 * checkpoints and berries, how the journal pages are laid out and drawn, and when pause, death or
 * the EnterJournal start flag opens or closes the journal. The States helper turns a checkpoint's
 * berries into a short string, so whole berry lists can be compared at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.CalnoNo;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace CalnoNo.Tests;

/// <summary>
/// The rules that the jobs rest on: which checkpoints and berries are listed, how a spread is laid
/// out and drawn, and when the journal closes.
/// </summary>
public class RuleTests {

    /// <summary>
    /// Each berry becomes an optional "u" for untracked, then "C" if collected, else "G" if ghost,
    /// else "-". Collected wins over ghost, so an untracked ghost berry reads "uG".
    /// </summary>
    private static string States(CheckpointInfo cp) =>
        string.Join(" ", cp.Berries.Select(b => (b.Untracked ? "u" : "") + (b.Collected ? "C" : b.Ghost ? "G" : "-")));

    [Fact]
    public void BuildListsTheStartAndTheDiscoveredCheckpointsWithTheirBerries() {
        using Host host = new();
        // The true flag limits the list to the start and the discovered checkpoints, while false
        // lists every checkpoint.
        List<CheckpointInfo> list = JournalData.Build(Host.Area, true);

        Assert.Equal(["overworld_start", "cp_b", "cp_c"], list.Select(c => c.Name));
        // a-01 comes before the first checkpoint, so its core berry belongs to the start.
        Assert.Equal("G C u-", States(list[0]));
        // The empty slot still counts; d-00's core berry is left out with its checkpoint.
        Assert.Equal("C -", States(list[1]));
        Assert.Equal("- uG", States(list[2]));
    }

    [Fact]
    public void BuildWithEveryCheckpointKeepsTheirRoomsAndSteadyTilts() {
        using Host host = new();
        List<CheckpointInfo> all = JournalData.Build(Host.Area, false);

        Assert.Equal(["overworld_start", "cp_b", "cp_c", "cp_d", "cp_e"], all.Select(c => c.Name));
        Assert.Equal("- u-", States(all[3]));
        Assert.Empty(all[4].Berries);
        // Every tilt must lie between 0.05 and 0.2 in size, and both offsets must stay within ±16.
        Assert.All(all, cp => {
            Assert.InRange(Math.Abs(cp.Rotation), 0.05f, 0.2f);
            Assert.InRange(cp.Offset.X, -16, 16);
            Assert.InRange(cp.Offset.Y, -16, 16);
        });
        // Both signs must appear, so the tilts cannot all lean the same way.
        Assert.Contains(all, cp => cp.Rotation < 0);
        Assert.Contains(all, cp => cp.Rotation > 0);
        // The filtered build gives its three entries the same image, tilt and offset as the full
        // build. A checkpoint's look therefore does not depend on which others are listed.
        Assert.Equal(all.Take(3).Select(c => (c.Image, c.Rotation, c.Offset)),
            JournalData.Build(Host.Area, true).Select(c => (c.Image, c.Rotation, c.Offset)));
    }

    [Fact]
    public void TriggerNodeAndEveryCheckpointGiveThreeSpreadsWithTheLastRightHalfEmpty() {
        using Host host = new(trigger => {
            trigger.Position = new Vector2(8, 8);
            trigger.Nodes = [new Vector2(20, 40)];
            trigger.Values["onlyDiscoveredCheckpoints"] = false;
        });
        TalkComponent talk = host.Level.Tracker.GetEntity<JournalTrigger>().Components.OfType<TalkComponent>().Single();
        // The talk point is the node taken relative to the trigger: (20, 40) − (8, 8) = (12, 32).
        Assert.Equal(new Vector2(12, 32), talk.DrawAt);
        host.Player.Position = new Vector2(10, 10);

        OuiJournal journal = host.OpenJournal();
        // Five checkpoints fill three spreads, which sit at indices 1 to 3 after one leading page.
        Assert.Equal(4, journal.Pages.Count);
        // X 1440 is past the 960 midline, so cp_b sits on the right half of the first spread.
        Assert.Contains(Host.Redraw(journal.Pages[1]), c => c.What == "\"cp_b\"" && c.Position.X == 1440);
        // Apart from the first draw call, everything on the last spread stays left of 960, which
        // leaves its right half empty.
        Assert.All(Host.Redraw(journal.Pages[3])[1..], c => Assert.True(c.Position.X < 960));
    }

    [Fact]
    public void BerriesTakeTheirTextureAndColourAndMissingTexturesFallBack() {
        using Host host = new();
        CheckpointInfo cp = new() {
            Name = "x",
            Image = "missing",
            Berries = [new() { Collected = true }, new(), new() { Untracked = true }, new() { Untracked = true, Ghost = true }]
        };
        OuiJournalCheckpoints page = new(new OuiJournal(), cp, null);
        Color dimmed = Color.Black * 0.3f;
        const string strawberry = "collectables/strawberry";

        // Collected and ghost berries draw in white, and the other two are dimmed. With no special
        // textures registered, all four fall back to the strawberry.
        Assert.Equal([(strawberry, Color.White), (strawberry, dimmed), (strawberry, dimmed), (strawberry, Color.White)],
            Host.Redraw(page)[^4..].Select(c => (c.What, c.Color)));

        GFX.Gui["CalnoNo/coreberry"] = new MTexture("CalnoNo/coreberry", 64, 64);
        GFX.Gui["CalnoNo/ghostberry"] = new MTexture("CalnoNo/ghostberry", 64, 64);
        MTN.Checkpoints.Remove("polaroid");
        DrawCall[] calls = Host.Redraw(page);
        // Once their textures exist, the two untracked berries draw as core and ghost berries,
        // while tracked berries keep the strawberry.
        Assert.Equal(["page", "\"x\"", strawberry, strawberry, "CalnoNo/coreberry", "CalnoNo/ghostberry"], calls.Select(c => c.What));
        // Without a polaroid, its height is taken as 300: the name sits at 80 + 300 + 50.
        Assert.Equal(430, calls[1].Position.Y);
    }

    [Fact]
    public void PauseClosesTheJournalAtOnce() {
        using Host host = new();
        host.OpenJournal();
        Player player = host.Player;
        host.Level.Pause();

        // The counter is already active after the pause. The journal then closes on the next step,
        // and the player returns to state 0.
        Assert.True(host.Counter.Active);
        host.Step();
        Assert.Null(host.Overworld);
        Assert.Equal(0, player.StateMachine.State);
    }

    [Fact]
    public void DeathClosesTheJournalOnlyWhenABodyComesBack() {
        using Host host = new();
        host.OpenJournal();
        Player player = host.Player;
        player.Dead = true;
        // Die gives null while the player is already dead, so the journal stays open until a call
        // returns a body.
        Assert.Null(player.Die(Vector2.Zero));
        host.Step();
        Assert.NotNull(host.Overworld);

        player.Dead = false;
        Assert.NotNull(player.Die(Vector2.Zero));
        host.Step();
        Assert.Null(host.Overworld);
        Assert.Equal(0, player.StateMachine.State);
    }

    [Fact]
    public void EnterJournalClaimsOneStartARequest() {
        // The first IsStart takes the set flag and returns true. The second returns false because
        // the flag has been used.
        OuiHelper_EnterJournal.Start = true;
        OuiHelper_EnterJournal oui = new();
        Assert.True(oui.IsStart(null, Overworld.StartMode.MainMenu));
        Assert.False(oui.IsStart(null, Overworld.StartMode.MainMenu));
    }
}
