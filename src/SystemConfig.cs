/*
 * Objects register callbacks, and ChangeLanguage runs them in registration order after setting the
 * current language in TextLocalize.
 */
using System;
using System.Collections.Generic;

public static class SystemConfig {
    static List<Action> changeLanguageCallbacks = new List<Action>();

    public static void RegisterChangeLanguageCallback(Action callback) {
        changeLanguageCallbacks.Add(callback);
    }

    public static void UnRegisterChangeLanguageCallback(Action callback) {
        changeLanguageCallbacks.Remove(callback);
    }

    /// <summary>
    /// Sets the language, then lets every registered object redraw its texts.
    /// </summary>
    public static void ChangeLanguage(MyTextLanguage language) {
        TextLocalize.SetCurrentLanguage(language);
        // A copy is iterated so that a callback may register or unregister during the loop.
        foreach (Action callback in changeLanguageCallbacks.ToArray()) {
            callback();
        }
    }
}
