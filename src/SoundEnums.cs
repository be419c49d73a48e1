/// <summary>
/// What AudioManager does when a sound is already playing as many times as its limit. The values
/// are the numbers in the limit style column of CSV/SE.
/// </summary>
public enum SoundReplaceMode {
    OverrideOld = 0,    // stop the one SoundReplaceOrder names and play the new one
    Ignore = 1,         // the new one is not played
}

/// <summary>
/// The play type column of CSV/SE. AudioManager does not use it yet.
/// </summary>
public enum SoundPlayType {
    Enviroment = 0,
}

/// <summary>
/// Which playing sound OverrideOld replaces: the replace order column of CSV/SE.
/// </summary>
public enum SoundReplaceOrder {
    Old = 0,            // the one started first
    New = 1,            // the one started last
}
