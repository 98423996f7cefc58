/*
 * Overworld start screen that claims the start when the static Start flag is set and goes straight
 * to the journal with its select sound. IsStart clears the flag on use, so only one overworld
 * start takes it. Leave does nothing.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.CalnoNo;

public class OuiHelper_EnterJournal : Oui {

    public static bool Start;

    public override bool IsStart(Overworld overworld, Overworld.StartMode start) {
        if (Start) {
            Start = false;
            Add(new Coroutine(Enter(null)));
            return true;
        }
        return false;
    }

    public override IEnumerator Enter(Oui from) {
        Audio.Play("event:/ui/world_map/journal/select");
        Overworld.Goto<OuiJournal>();
        yield break;
    }

    public override IEnumerator Leave(Oui next) {
        yield break;
    }
}
