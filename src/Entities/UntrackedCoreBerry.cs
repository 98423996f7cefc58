/*
 * FrostTempleHelper core berry under its own entity name, registered as a strawberry with both
 * flags false. JournalData looks it up by that name.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CalnoNo.Entities;
[CustomEntity("CalnoNo/UntrackedCoreBerry"), RegisterStrawberry(false, false)]
public class UntrackedCoreBerry : FrostTempleHelper.CoreBerry {
    public UntrackedCoreBerry(EntityData data, Vector2 offset, EntityID gid) : base(data, offset, gid){}
}
