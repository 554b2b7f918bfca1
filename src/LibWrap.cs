/*
 * P/Invoke declarations for the open-file and save-file dialogs in the Windows common dialog
 * library. Each call marshals an OpenFileName structure in and back out, and returns whether the
 * user confirmed a file.
 */
using UnityEngine;

/// <summary>
/// native file dialog wrap
/// </summary>
public static class LibWrap
{
    [System.Runtime.InteropServices.DllImport("Comdlg32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool GetOpenFileName([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] OpenFileName ofn);

    [System.Runtime.InteropServices.DllImport("Comdlg32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool GetSaveFileName([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] OpenFileName ofn);

}
