using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's parameter table: the key,value rows of Resources/CSV/Param, read on first use.
/// </summary>
public class BaseParam
{
	private static BaseParam _instance = null;
	public static BaseParam Instance
	{
		get
		{
			if (_instance == null)
				_instance = new BaseParam();
			return _instance;
		}
	}

	private Dictionary<string, string> values = new Dictionary<string, string>();

	private BaseParam()
	{
		var csv = Resources.Load<TextAsset>("CSV/Param");
		if (csv == null)
			throw new System.IO.FileNotFoundException("Resources/CSV/Param is missing");
		foreach (var row in CsvReader.Read(csv.text))
		{
			if (row.Count >= 2)
				values[row[0].Trim()] = row[1].Trim();
		}
	}

	/// <summary>
	/// An unknown key throws KeyNotFoundException.
	/// </summary>
	public string GetString(string key)
	{
		return values[key];
	}

	public int GetInt(string key)
	{
		return int.Parse(GetString(key), CultureInfo.InvariantCulture);
	}
}
