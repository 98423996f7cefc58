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
    public void TalkingToTheTriggerOpensTheJournalAndTurnsThePromptOff() {
        using Host host = new();
        TalkComponent talk = host.Level.Tracker.GetEntity<JournalTrigger>().Components.OfType<TalkComponent>().Single();
        Assert.Equal(new Vector2(16, 16), talk.DrawAt);

        OuiJournal journal = host.OpenJournal();
        Assert.Equal(3, journal.Pages.Count);
        Assert.False(talk.Enabled);
    }
}
