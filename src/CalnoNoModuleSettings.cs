/*
 * Empty settings type registered by the module, with no fields of its own.
 */
using Monocle;

namespace Celeste.Mod.CalnoNo;

public class CalnoNoModuleSettings : EverestModuleSettings {
}
