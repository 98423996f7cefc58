/*
 * Empty session type registered by the module, with no fields of its own.
 */
using Monocle;

namespace Celeste.Mod.CalnoNo;

public class CalnoNoModuleSession : EverestModuleSession {
}
