/*
 * Wraps the Windows open and save file dialogs. Each method fills the OpenFileName record with its
 * size, new text buffers and their lengths, and the no-change-directory flag. It then calls
 * LibWrap and returns the chosen path, or null when that call returns false.
 */
using System.Runtime.InteropServices;

public static class WindowsUtility
{
    /// <summary>
    /// Win32 flag that restores the process's current directory after the dialog closes.
    /// </summary>
    private const int OFN_NOCHANGEDIR = 0x00000008;
    public static string GetOpenFileName(OpenFileName ofn)
    {
        ofn.structSize = Marshal.SizeOf(ofn);
        // A 256-character buffer receives the full path, and maxFile tells the dialog its
        // capacity.
        ofn.file = new string(new char[256]);
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]);
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.flags = OFN_NOCHANGEDIR;

        if (LibWrap.GetOpenFileName(ofn))
        {
            return ofn.file;
        }
        return null;
    }
    public static string GetSaveFileName(OpenFileName ofn)
    {
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.file = new string(new char[256]);
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]);
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.flags = OFN_NOCHANGEDIR;

        if (LibWrap.GetSaveFileName(ofn))
        {
            return ofn.file;
        }
        return null;
    }
}
