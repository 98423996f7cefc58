/*
 * Trigger where the player talks to open the journal for the current area. The talk prompt sits at
 * the first node relative to the trigger, or at its centre when there is no node. It is disabled
 * every frame while the overlay is open.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CalnoNo;

[CustomEntity("CalnoNo/JournalTrigger")]
public class JournalTrigger : Trigger {

    private readonly TalkComponent talkComponent;

    private readonly bool onlyDiscoveredCheckpoints;

    public JournalTrigger(EntityData data, Vector2 offset) : base(data, offset) {
        // Defaults to true when the map does not set it.
        onlyDiscoveredCheckpoints = data.Bool("onlyDiscoveredCheckpoints", true);
        Add(talkComponent = new TalkComponent(new Rectangle(0, 0, data.Width, data.Height), data.Nodes.Length != 0 ? data.Nodes[0] - data.Position : new Vector2(data.Width / 2f, data.Height / 2f), player => InGameOverworldHelper.OpenJournal(player, SceneAs<Level>().Session.Area, onlyDiscoveredCheckpoints)) {
            PlayerMustBeFacing = false
        });
    }

    public override void Update() {
        base.Update();
        talkComponent.Enabled = !InGameOverworldHelper.IsOpen;
    }
}
