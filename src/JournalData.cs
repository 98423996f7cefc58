/*
 * Builds, for one area mode, the checkpoint entries shown in the custom journal: a name, a preview
 * image, a fixed tilt and offset for its photo, and one marker per berry. Entry 0 is the chapter
 * start and entry i is checkpoint i. With onlyDiscovered, checkpoints missing from the save's
 * checkpoint set are skipped, while the start always appears. Berries taken in the current session
 * show as collected, and berries found only in save data show as ghosts.
 */
using System;
using Celeste.Mod.Entities;
using YamlDotNet.Serialization;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Celeste.Mod.CalnoNo;

/// <summary>
/// Collected means taken in the current session. Ghost means saved as collected but not taken in
/// this session. Untracked marks core berries found by entity name.
/// </summary>
public class BerryInfo {
    public bool Collected;
    public bool Untracked;
    public bool Ghost;
}

public class CheckpointInfo {
    public string    Name;
    public string    Image;
    public float     Rotation;
    public Vector2   Offset;
    public List<BerryInfo> Berries = [];
}

public static class JournalData {

    /// <summary>
    /// Session is null outside a running Level. In that case no berry counts as collected, and
    /// saved berries show as ghosts.
    /// </summary>
    public static List<CheckpointInfo> Build(AreaKey area, bool onlyDiscovered)
    {
        ModeProperties modeData = AreaData.Areas[area.ID].Mode[(int) area.Mode];
        AreaModeStats saveMode = SaveData.Instance.Areas[area.ID].Modes[(int) area.Mode];
        HashSet<string> checkpoints = SaveData.Instance.GetCheckpoints(area);

        Session session = (Engine.Scene as Level)?.Session;

        List<CheckpointInfo> result = [];
        Dictionary<int, CheckpointInfo> lookup = [];

        for (int i = 0; i <= modeData.Checkpoints.Length; i++) {
            string level = i == 0 ? null : modeData.Checkpoints[i - 1].Level;
            if (i > 0 && onlyDiscovered && !checkpoints.Contains(level))
                continue;

            int berryCount = i == 0 ? modeData.StartStrawberries : modeData.Checkpoints[i - 1].Strawberries;
            CheckpointInfo info = new CheckpointInfo {
                Name = i == 0 ? Dialog.Clean("overworld_start") : AreaData.GetCheckpointName(area, level),
                Image = OuiChapterPanel.GetCheckpointPreviewName(area, level)
            };

            // The seed is hashed from the image name, so a given photo always gets the same
            // placement; int overflow only changes the seed. Rotation is plus or minus 0.05 to
            // 0.20 radians, and each offset axis is an integer from -16 to 16.
            int hash = 23;
            foreach (char ch in info.Image)
                hash = hash * 31 + ch;
            System.Random rnd = new(hash);
            info.Rotation = (rnd.Next(2) == 0 ? -1 : 1) * (0.05f + (float)rnd.NextDouble() * 0.15f);
            info.Offset = new Vector2(rnd.Next(-16, 17), rnd.Next(-16, 17));

            for (int j = 0; j < berryCount; j++) {
                // A null slot gives a marker that is neither collected nor ghost.
                EntityData berry = modeData.StrawberriesByCheckpoint[i, j];
                bool wasCollected = false;
                bool wasCollectedInSession = false;

                if (berry != null) {
                    EntityID key = new EntityID(berry.Level.Name, berry.ID);
                    wasCollected = saveMode.Strawberries.Contains(key);
                    wasCollectedInSession = session != null && session.Strawberries.Contains(key);
                }

                info.Berries.Add(new BerryInfo {
                    Collected = wasCollectedInSession,
                    Ghost = wasCollected && !wasCollectedInSession
                });
            }

            result.Add(info);
            lookup[i] = info;
        }

        // Levels are walked in map order, and checkpointID carries over between them. A room whose
        // name matches a checkpoint's level takes that checkpoint's number. Any other room keeps
        // the last number, so it belongs to the latest checkpoint room listed before it.
        int checkpointID = 0;
        foreach (LevelData levelData in modeData.MapData.Levels) {
            for (int k = 0; k < modeData.Checkpoints.Length; k++) {
                if (modeData.Checkpoints[k].Level == levelData.Name) {
                    checkpointID = k + 1;
                }
            }
            // Rooms under a skipped checkpoint add nothing.
            if (!lookup.TryGetValue(checkpointID, out CheckpointInfo info))
                continue;

            // Untracked berries are appended after that checkpoint's tracked berries.
            foreach (EntityData data in levelData.Entities) {
                if (data.Name != "CalnoNo/UntrackedCoreBerry") continue;

                EntityID key = new EntityID(levelData.Name, data.ID);
                bool wasCollected = saveMode.Strawberries.Contains(key);
                bool wasCollectedInSession = session != null && session.Strawberries.Contains(key);
                info.Berries.Add(new BerryInfo {
                    Untracked = true,
                    Collected = wasCollectedInSession,
                    Ghost = wasCollected && !wasCollectedInSession
                });
            }
        }

        return result;
    }
}
