/*
 * Everest module that holds the shared flags for opening a custom journal and replaces the
 * journal's pages when it opens. InGameOverworldHelper.OpenJournal sets OpenCustom, JournalArea
 * and OnlyDiscovered before the overworld starts. OnJournalEnter then reads them and rebuilds the
 * pages from JournalData.Build. It clears OpenCustom afterwards, so later journal visits keep
 * their normal pages.
 */
using System;
using YamlDotNet.Serialization;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Celeste.Mod.CalnoNo;

public class CalnoNoModule : EverestModule {

    /// <summary>
    /// Cleared once OnJournalEnter uses it. It is also cleared when opening fails, when the wrapped
    /// overworld ends, or when main-menu buttons are built in an Overworld scene.
    /// </summary>
    public static bool OpenCustom; 
    public static AreaKey? JournalArea;
    public static bool OnlyDiscovered;

    public static CalnoNoModule Instance { get; private set; }

    public override Type SettingsType => typeof(CalnoNoModuleSettings);
    public static CalnoNoModuleSettings Settings => (CalnoNoModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(CalnoNoModuleSession);
    public static CalnoNoModuleSession Session => (CalnoNoModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(CalnoNoModuleSaveData);
    public static CalnoNoModuleSaveData SaveData => (CalnoNoModuleSaveData) Instance._SaveData;

    public CalnoNoModule() {
        Instance = this;
        Logger.SetLogLevel("CalnoNoModule", LogLevel.Info);
    }

    public override void Load() {
        Everest.Events.Journal.OnEnter += OnJournalEnter;
        InGameOverworldHelper.Load();
    }

    public override void Unload() {
        Everest.Events.Journal.OnEnter -= OnJournalEnter;
        InGameOverworldHelper.Unload();
    }
    private static void OnJournalEnter(OuiJournal journal, Oui from) {
        if (!OpenCustom) return;

        journal.Pages.Clear();
        journal.Pages.Add(new OuiJournalCover(journal));

        // Uses the save's last area when no area was set.
        List<CheckpointInfo> list = JournalData.Build(JournalArea ?? Celeste.SaveData.Instance.LastArea, OnlyDiscovered);

        // Entries go two per page. With 3 entries, i = 0 makes a page holding entries 0 and 1, and
        // i = 2 makes a page with entry 2 on the left and null on the right.
        for (int i = 0; i < list.Count; i += 2)
            journal.Pages.Add(new OuiJournalCheckpoints(journal, list[i], i + 1 < list.Count ? list[i + 1] : null));

        OpenCustom = false;
    }
}
