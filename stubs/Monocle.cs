// Stand-in for the game's engine (Monocle): scenes, entities, components, and a renderer that only records its draws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

/// <summary>
/// Scenes step their entities and end-of-frame actions without time passing. Textures write each
/// draw into Draw.Calls for tests to read.
/// </summary>
public static class Engine {
    private static Scene scene;
    public static Scene Scene {
        get => scene;
        // Setting the scene ends the old one and begins the new one at once, whereas Monocle waits
        // until the current frame has ended.
        set { scene?.End(); scene = value; scene?.Begin(); }
    }
    public static float DeltaTime => 1f / 60f;
}

public class Scene {
    public EntityList Entities { get; }
    public Tracker Tracker { get; }
    public RendererList RendererList { get; } = new();
    public event Action OnEndOfFrame;

    public Scene() {
        Entities = new EntityList(this);
        Tracker = new Tracker(this);
    }

    public virtual void Begin() { }
    public virtual void End() { }

    public virtual void Update() {
        Entities.UpdateLists();
        foreach (Entity entity in Entities.ToArray()) {
            if (entity.Active) entity.Update();
        }
        Action endOfFrame = OnEndOfFrame;
        OnEndOfFrame = null;
        endOfFrame?.Invoke();
    }

    public void Add(Entity entity) => Entities.Add(entity);
}

public class EntityList(Scene scene) : IEnumerable<Entity> {
    private readonly List<Entity> entities = [], adding = [], removing = [];

    public void Add(Entity entity) => adding.Add(entity);
    public void Remove(Entity entity) => removing.Add(entity);
    public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();

    public void UpdateLists() {
        Entity[] added = [.. adding], removed = [.. removing];
        adding.Clear();
        removing.Clear();
        foreach (Entity entity in added.Where(e => !entities.Contains(e))) {
            entities.Add(entity);
            entity.Added(scene);
        }
        foreach (Entity entity in removed.Where(entities.Remove)) entity.Removed(scene);
    }

    public IEnumerator<Entity> GetEnumerator() => entities.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Tracker(Scene scene) {
    public T GetEntity<T>() where T : Entity => scene.Entities.FindFirst<T>();
}

public class Entity {
    public Scene Scene { get; private set; }
    public bool Active = true;
    public Vector2 Position;
    public readonly List<Component> Components = [];

    public Entity() { }
    public Entity(Vector2 position) => Position = position;

    public void Add(Component component) {
        Components.Add(component);
        component.Entity = this;
    }

    public void Remove(Component component) => Components.Remove(component);
    public void RemoveSelf() => Scene?.Entities.Remove(this);
    public T SceneAs<T>() where T : Scene => Scene as T;

    public virtual void Update() {
        foreach (Component component in Components.ToArray()) component.Update();
    }

    public virtual void Added(Scene scene) => Scene = scene;
    public virtual void Removed(Scene scene) => Scene = null;
}

public class Component {
    public Entity Entity;
    public virtual void Update() { }
    public void RemoveSelf() => Entity?.Remove(this);
}

public class Coroutine(IEnumerator routine) : Component {
    private readonly Stack<IEnumerator> routines = new([routine]);

    /// <summary>
    /// Each update advances the routine by one step, and yielded numbers are not waited out, unlike
    /// Monocle's Coroutine, which waits that many seconds.
    /// </summary>
    public override void Update() {
        IEnumerator top = routines.Peek();
        if (!top.MoveNext()) {
            routines.Pop();
            if (routines.Count == 0) RemoveSelf();
        } else if (top.Current is IEnumerator inner) {
            routines.Push(inner);
        }
    }
}

/// <summary>
/// This holds only a state number, whereas Monocle's state machine also runs per-state callbacks.
/// </summary>
public class StateMachine {
    public int State;
}

public class Renderer { }

public class RendererList {
    public List<Renderer> Renderers = [];
    private readonly List<Renderer> removing = [];

    public void Add(Renderer renderer) => Renderers.Add(renderer);
    public void Remove(Renderer renderer) {
        if (renderer != null) removing.Add(renderer);
    }

    public void UpdateLists() {
        Renderers.RemoveAll(removing.Contains);
        removing.Clear();
    }
}

public static class Calc {
    public static float Approach(float value, float target, float maxMove) =>
        value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);
}

public record DrawCall(string What, Vector2 Position, Color Color, float Scale, float Rotation);

public static class Draw {
    public static readonly Batch SpriteBatch = new();
    public static readonly List<DrawCall> Calls = [];
}

public class Batch {
    private bool begun;

    public void Begin() => Begin(default, null, null, null, null);

    public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState) {
        if (begun) throw new InvalidOperationException("Begin called twice without End.");
        begun = true;
    }

    public void End() {
        if (!begun) throw new InvalidOperationException("End called without Begin.");
        begun = false;
    }
}

public class MTexture(string path, int width, int height) {
    public int Width => width;
    public int Height => height;

    public void DrawCentered(Vector2 position, Color color, float scale, float rotation = 0f) =>
        Draw.Calls.Add(new DrawCall(path, position, color, scale, rotation));
}

public class Atlas : Dictionary<string, MTexture> {
    public bool Has(string id) => ContainsKey(id);
}

public class VirtualRenderTarget(int width, int height) {
    public int Width => width;
    public int Height => height;
}
