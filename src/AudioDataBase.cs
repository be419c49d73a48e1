using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AudioDataBase
{
	private static bool D = false;
	private static string filepath = "Assets/CSV/SE.csv";
	private static string filepath_resource = "CSV/SE";
	/// <summary>
	/// Maps sound name to a List&lt;int&gt; ordered as the PLAY_* indexes below.
	/// </summary>
	private static Hashtable dict = new Hashtable();
	private static SoundReplaceMode defaultLimitStyle = SoundReplaceMode.OverrideOld;
	private static SoundPlayType defaultPlayType = SoundPlayType.Enviroment;
	private static int defaultPriority = 1000;
	private static int defaultLimit = 4;
	private static SoundReplaceOrder defaultReplaceOrder = SoundReplaceOrder.Old;
	private static bool isBoolInit = false;
    private static bool isChanged = false;

	/// <summary>
	/// Column indexes after the name column in each CSV row.
	/// </summary>
	private const int PLAY_LIMIT = 0;
	private const int PLAY_LIMIT_STYLE = 1;
	private const int PLAY_PRIORITY = 2;
	private const int PLAY_TYPE = 3;
	private const int PLAY_REPLACE_ORDER = 4;

	public static void Init(TextAsset csvAsset)
	{
		OnLoad(csvAsset);
		isBoolInit = true;
	}

	public static bool IsInit()
	{
		return isBoolInit;
	}

	/**
	 * \breif dict를 초기화시킴.
	 */
	private static void OnDictClear()
	{
        dict.Clear();
	}

	private static void OnLoad(TextAsset csvAsset)
	{
		OnDictClear();

		string[] lines = csvAsset.text.Split('\n');

		string name;
		string[] values;
		string[] value;

		var initValues = InitValues();
		var initValuesCount = initValues.Count;

		foreach (string line in lines)
		{
			// Splits only at the first comma: the name, then the rest of the values.
			value = line.Split(new char[]{','}, 2);
			if (value.Length < 2)
			{
                // A line without a comma (such as a trailing blank line) ends the load, so rows
                // after it are ignored.
                return;
			}
			name = value[0];
			values = value[1].Split(',');
			var valuesLength = values.Length;
			if (valuesLength >= initValuesCount)
			{
				// Any non-numeric cell makes int.Parse throw and aborts the load.
				List<int> newValues = new List<int>(values.Select(int.Parse).ToArray());
				dict[name] = newValues;
			}
			else if (valuesLength < initValuesCount)
			{
				List<int> newValues = new List<int>(values.Select(int.Parse).ToArray());
				// Short rows take defaults for missing trailing columns; example "Hit,2" becomes
				// 2, OverrideOld, 1000, Enviroment, Old.
				for (int i = newValues.Count; i < initValues.Count; ++i)
				{
					newValues.Add(initValues[i]);
				}
				dict[name] = newValues;
			}
		}
	}

	///
	/// Get / Set
	/// 

	/**
	 * \breif 플레이 제한 값을 리턴.
	 * \n args
	 * 	- name : 사운드 이름
	 * \n return
	 * 	- 대상 사운드 플레이 제한 값.
	 * \n 해당 키의 밸류값이 없는 경우에 기본 제한 값을 리턴
	 */
	public static int GetLimit(string name)
	{
		if (!IsExistDict(name))
			return defaultLimit;
		return GetValue(name, PLAY_LIMIT);
	}

	/**
	 * \breif 사운드 지역 플레이 제한의 값을 리턴.
	 * \n args
	 * 	- name : 사운드 이름
	 * \n return
	 * 	- 사운드 지역 플레이 제한 값.
	 * \n 해당 키의 밸류값이 없는 경우에 기본 값을 리턴
	 */
	public static SoundReplaceMode GetLimitStyle(string name)
	{
		if (!IsExistDict(name))
			return defaultLimitStyle;
		return (SoundReplaceMode)GetValue(name, PLAY_LIMIT_STYLE);
	}

	/**
	 * \breif 우선순위의 값을 리턴.
	 * \n args
	 * 	- name : 사운드 이름
	 * \n return
	 * 	- 사운드 우선순위 값 
	 * 	  (0이 가장 높은순위)
	 * \n 해당 키의 밸류값이 없는 경우에 기본 값을 리턴
	 */
	public static int GetPriority(string name)
	{
		if (!IsExistDict(name))
			return defaultPriority;
		return GetValue(name, PLAY_PRIORITY);
	}

	/**
	 * \breif 사운드 교체에 대한 값을 리턴.
	 * \n args
	 * 	- name : 사운드 이름
	 * \n return
	 * 	- 사운드 교체 값.
	 * \n 해당 키의 밸류값이 없는 경우에 기본 값을 리턴
	 */
	public static SoundReplaceOrder GetReplaceOrder(string name)
	{
		if (!IsExistDict(name))
			return defaultReplaceOrder;
		return (SoundReplaceOrder)GetValue(name, PLAY_REPLACE_ORDER);
	}

	/**
	 * \breif 사운드 플레이 타입을 리턴.
	 * \n args
	 * 	- name : 대상 사운드 이름
	 * \n return
	 * 	- 대상 사운드 플레이 타입의 값
	 * \n 해당 키의 밸류값이 없는 경우에 기본 값을 리턴
	 */
	public static SoundPlayType GetPlayType(string name)
	{
		if (!IsExistDict(name))
			return defaultPlayType;
		return (SoundPlayType)GetValue(name, PLAY_TYPE);
	}

	///
	/// private
	///

	private static bool IsExistDict(string name)
	{
		return dict.ContainsKey(name);
	}

	private static int GetValue(string name, int id)
	{
		return (dict[name] as List<int>)[id];
	}

	private static List<int> GetValues(string name)
	{
		return (dict[name] as List<int>);
	}

	/// <summary>
	/// Order must match the PLAY_* indexes; OnLoad pads short rows from this list.
	/// </summary>
	private static List<int> InitValues()
	{
		return new List<int>() {
			defaultLimit,
			(int)defaultLimitStyle,
			defaultPriority,
			(int)defaultPlayType,
			(int)defaultReplaceOrder,
		};
	}
}
