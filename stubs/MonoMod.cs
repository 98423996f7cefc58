// Stand-in for MonoMod's hook machinery: a hooked host method runs through each hook, handed its own body as orig.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MonoMod.RuntimeDetour {
    /// <summary>
    /// Hooks here act only on methods that call Run, whereas MonoMod's Hook detours the method
    /// itself.
    /// </summary>
    public class Hook : IDisposable {
        private static readonly List<Hook> active = [];
        private readonly MethodBase from;
        private readonly MethodInfo to;

        public Hook(MethodBase from, MethodInfo to) {
            this.from = from;
            this.to = to;
            active.Add(this);
        }

        public void Dispose() => active.Remove(this);

        internal static void Run(MethodBase method, Action body) {
            foreach (Hook hook in active.Where(h => h.from == method).ToArray()) {
                Action orig = body;
                body = () => hook.to.Invoke(null, [orig]);
            }
            body();
        }
    }
}

namespace MonoMod.Utils {
    internal static class Hooks {
        public static T Chain<H, T>(H hooks, T body, Func<H, T, T> bind) where H : Delegate {
            foreach (H hook in hooks?.GetInvocationList().Cast<H>() ?? []) body = bind(hook, body);
            return body;
        }
    }
}
