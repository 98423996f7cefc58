// Stand-in for the other mod's core berry (FrostTempleHelper): an entity at its data's position.
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace FrostTempleHelper;

public class CoreBerry(EntityData data, Vector2 offset, EntityID gid) : Entity(data.Position + offset) {
    public EntityID ID = gid;
}
