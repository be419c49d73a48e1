using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the objects that run a CSV table: one row becomes one data object.
/// </summary>
public class DataBase : MonoBehaviour {
    public TextAsset csvText;

    /// <summary>
    /// The cells of the row being built, as strings. Each data constructor reads them.
    /// </summary>
    public static List<object> cells = new List<object>();

    /// <summary>
    /// Adds one new T per row, keyed 0, 1, 2, ... in row order.
    /// </summary>
    public void LoadData2<T>(TextAsset csv, Dictionary<int, T> data) where T : new() {
        foreach (List<string> row in CsvReader.Read(csv.text)) {
            cells = new List<object>(row);
            data.Add(data.Count, new T());
        }
    }
}
