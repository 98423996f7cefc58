/*
 * Empty save-data type registered by the module, with no fields of its own.
 */
using Monocle;

namespace Celeste.Mod.CalnoNo;

public class CalnoNoModuleSaveData : EverestModuleSaveData {
}
