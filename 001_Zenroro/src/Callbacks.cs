/*
 * Scriptable assets that hold delegate fields which other scripts subscribe to and fire through
 * Invoke methods. Callbacks bundles four event kinds in one asset, while CallbackEmpty,
 * CallbackFileData, CallbackGeneric and CallbackUI each carry only one of them. Every Invoke
 * method uses the null-conditional call, so firing an event with no subscribers does nothing. The
 * delegates are public fields, so subscribers add handlers to them directly, and any holder can
 * also replace or clear them.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/School/Callback Module")]
public class Callbacks : ScriptableObject {
    public delegate void CallbackEventEmpty();

    public delegate void CallbackEventFileData(string json, string folderName);

    public delegate void CallbackEventGeneric(params object[] args);

    public delegate void CallbackEventUI(int uiCode);

    public CallbackEventEmpty callbackEventEmpty;
    public CallbackEventFileData callbackEventFileData;
    public CallbackEventUI callbackEventUI;
    public CallbackEventGeneric callbackEventGeneric;

    public void InvokeCallbackEventEmpty() {
        callbackEventEmpty?.Invoke();
    }

    public void InvokeCallbackEventFileDataReceived(string json, string folderName) {
        callbackEventFileData?.Invoke(json, folderName);
    }

    /// <summary>
    /// The shown code raises 0 when a player enters the board trigger, -1 when the player leaves it
    /// and 2 after a file list loads; subscribers give these codes their meaning.
    /// </summary>
    public void InvokeCallbackEventUI(int uiCode) {
        callbackEventUI?.Invoke(uiCode);
    }

    /// <summary>
    /// The params array is passed on as one array argument, so handlers receive exactly the objects
    /// given here.
    /// </summary>
    public void InvokeCallbackGeneric(params object[] args) {
        callbackEventGeneric?.Invoke(args);
    }
}

[CreateAssetMenu(menuName = "Scriptable Objects/School/Callbacks/Empty")]
public class CallbackEmpty : ScriptableObject {
    public delegate void CallbackEventEmpty();

    public CallbackEventEmpty callbackEventEmpty;

    public void InvokeCallbackEventEmpty() {
        callbackEventEmpty?.Invoke();
    }
}

[CreateAssetMenu(menuName = "Scriptable Objects/School/Callbacks/File Data")]
public class CallbackFileData : ScriptableObject {
    public delegate void CallbackEventFileData(string json, string folderName);

    public CallbackEventFileData callbackEventFileData;

    public void InvokeCallbackEventFileDataReceived(string json, string folderName) {
        callbackEventFileData?.Invoke(json, folderName);
    }
}

[CreateAssetMenu(menuName = "Scriptable Objects/School/Callbacks/Generic")]
public class CallbackGeneric : ScriptableObject {
    public delegate void CallbackEventGeneric(params object[] args);

    public CallbackEventGeneric callbackEventGeneric;

    public void InvokeCallbackGeneric(params object[] args) {
        callbackEventGeneric?.Invoke(args);
    }
}

[CreateAssetMenu(menuName = "Scriptable Objects/School/Callbacks/UI")]
public class CallbackUI : ScriptableObject {
    public delegate void CallbackEventUI(int uiCode);

    public CallbackEventUI callbackEventUI;

    public void InvokeCallbackEventUI(int uiCode) {
        callbackEventUI?.Invoke(uiCode);
    }
}
