// Stand-in for the mod loader's entity attributes and its entity that runs a whole scene inside another.
using System;
using Monocle;

namespace Celeste.Mod.Entities;

/// <summary>
/// The wrapper begins its scene on adding, steps it each update, ends it on removal.
/// </summary>
public class CustomEntityAttribute(params string[] ids) : Attribute {
    public string[] IDs = ids;
}

public class RegisterStrawberryAttribute(bool tracked, bool blocksNormalCollection) : Attribute {
    public bool Tracked = tracked;
    public bool BlocksNormalCollection = blocksNormalCollection;
}

public class SceneWrappingEntity<T>(T wrapped) : Entity where T : Scene {
    public T WrappedScene { get; } = wrapped;
    public event Action<T> OnBegin, OnEnd;

    public override void Added(Scene scene) {
        base.Added(scene);
        WrappedScene.Begin();
        OnBegin?.Invoke(WrappedScene);
    }

    public override void Update() {
        WrappedScene.Update();
        base.Update();
    }

    public override void Removed(Scene scene) {
        WrappedScene.End();
        OnEnd?.Invoke(WrappedScene);
        base.Removed(scene);
    }
}
