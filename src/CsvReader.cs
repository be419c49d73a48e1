using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Splits the game's CSV tables and reads their cells.
/// </summary>
public static class CsvReader {

    /// <summary>
    /// Rows of cells. A quoted cell may hold commas, and "" stands for one quote. Blank lines are
    /// skipped.
    /// </summary>
    public static List<List<string>> Read(string text) {
        List<List<string>> rows = new List<List<string>>();
        foreach (string line in text.Replace("\r", string.Empty).Split('\n')) {
            if (line.Trim() == string.Empty) {
                continue;
            }

            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++) {
                char c = line[i];
                if (quoted) {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') {
                        cell.Append('"');
                        i++;
                    } else if (c == '"') {
                        quoted = false;
                    } else {
                        cell.Append(c);
                    }
                } else if (c == '"') {
                    quoted = true;
                } else if (c == ',') {
                    cells.Add(cell.ToString());
                    cell.Clear();
                } else {
                    cell.Append(c);
                }
            }
            cells.Add(cell.ToString());
            rows.Add(cells);
        }
        return rows;
    }

    /// <summary>
    /// An empty cell is 0.
    /// </summary>
    public static int Int(object cell) {
        string s = (string.Empty + cell).Trim();
        return s == string.Empty ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
    }

    public static float Float(object cell) {
        string s = (string.Empty + cell).Trim();
        return s == string.Empty ? 0 : float.Parse(s, CultureInfo.InvariantCulture);
    }
}
