// Stand-ins for two plug-ins that can't be had here. VirtualKeyboard launches Windows' touch keyboard,
// a host program: this one keeps whether it is shown and logs it. SFB (StandaloneFileBrowser) is
// imported by MediaManagerLight and never called: one empty class lets the import compile.
using UnityEngine;

public class VirtualKeyboard
{
    public static VirtualKeyboard Instance { get; } = new VirtualKeyboard();
    public bool IsShown { get; private set; }

    public void ShowTouchKeyboard()
    {
        IsShown = true;
        Debug.Log("Touch keyboard shown");
    }

    public void HideTouchKeyboard()
    {
        IsShown = false;
        Debug.Log("Touch keyboard hidden");
    }
}

namespace SFB
{
    public class StandaloneFileBrowser { }
}
