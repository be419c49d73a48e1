/// <summary>
/// Numbered as the language columns of the text table.
/// </summary>
public enum MyTextLanguage {
    English,
    Japanese,
    Chinese,
}

public static class TextLocalize {
    static MyTextLanguage current = MyTextLanguage.English;

    public static MyTextLanguage GetCurrentLanguage() {
        return current;
    }

    public static void SetCurrentLanguage(MyTextLanguage language) {
        current = language;
    }
}
