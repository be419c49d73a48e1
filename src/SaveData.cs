/*
 * The singleton is read lazily from save.json on first access, or created fresh when that file is
 * missing. Save writes the whole object back as JSON. MainData holds the player name and the
 * tutorial flag. RushData keeps per-stage bests in seven-slot arrays and can save right after each
 * update.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's records, kept as JSON in Application.persistentDataPath and read back on first use.
/// </summary>
[Serializable]
public class SaveData {
    static SaveData instance;

    public static SaveData Instance {
        get {
            if (instance == null) {
                instance = File.Exists(FilePath) ? JsonUtility.FromJson<SaveData>(File.ReadAllText(FilePath)) : new SaveData();
            }
            return instance;
        }
    }

    static string FilePath {
        get { return Path.Combine(Application.persistentDataPath, "save.json"); }
    }

    public MainData main = new MainData();
    public RushData rush = new RushData();

    public void Save() {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonUtility.ToJson(this));
    }

    [Serializable]
    public class MainData {
        public string playerName = "Player";
        public bool finishedTutorial;

        public string GetPlayerName() {
            return playerName;
        }

        public void SetFinishedTutorial() {
            finishedTutorial = true;
        }
    }

    /// <summary>
    /// Per stage (BaseEnemy.enemyNumber): the fewest turns to a win and the largest single attack.
    /// </summary>
    [Serializable]
    public class RushData {
        public int[] defeatTurn = new int[7];
        public int[] maxDamage = new int[7];

        public void SetDefeatTurn(int stage, int turns, bool save) {
            // Zero means no record yet, so the first win at any turn count is stored; after that
            // only a smaller count replaces it.
            if (defeatTurn[stage] == 0 || turns < defeatTurn[stage]) {
                defeatTurn[stage] = turns;
            }
            if (save) {
                Instance.Save();
            }
        }

        public void SetMaxDamage(int stage, int damage, bool save) {
            // With the default arrays, stage must be 0 to 6, or indexing throws.
            if (damage > maxDamage[stage]) {
                maxDamage[stage] = damage;
            }
            if (save) {
                Instance.Save();
            }
        }
    }
}
