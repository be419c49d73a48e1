using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's text table, keyed by text id, each text in every language. It is read from
/// Resources/CSV/Text (id, then one column per MyTextLanguage) on first use.
/// </summary>
public class BaseText {
    public static Dictionary<int, BaseText> data = Load();

    public MyText text;

    static Dictionary<int, BaseText> Load() {
        Dictionary<int, BaseText> table = new Dictionary<int, BaseText>();
        foreach (List<string> row in CsvReader.Read(Resources.Load<TextAsset>("CSV/Text").text)) {
            table[CsvReader.Int(row[0])] = new BaseText { text = new MyText(row.GetRange(1, row.Count - 1).ToArray()) };
        }
        return table;
    }
}

public class MyText {
    string[] texts;

    public MyText(string[] texts) {
        this.texts = texts;
    }

    /// <summary>
    /// The text in the current language.
    /// </summary>
    public string GetText() {
        return texts[(int)TextLocalize.GetCurrentLanguage()];
    }
}
