/*
 * Reads, moves and hides the OS cursor through user32 on Windows, falling back to Unity's Input
 * and Cursor elsewhere, with positions in pixels from a top-left origin; WorldToCursorPosition
 * turns a world point into those coordinates.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class SystemCursor
{
    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out Point point);

    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    [DllImport("user32.dll")]
    private static extern int ShowCursor(bool show);

    /// <summary>
    /// Cached so ShowCursor is called only on an actual change, since ShowCursor keeps a display
    /// counter and repeated calls would stack.
    /// </summary>
    static private bool s_Visible = true;

    // user32 is Windows' own: elsewhere the engine's cursor stands in
    static private readonly bool s_Windows = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;

    static public Vector2Int position
    {
        get
        {
            if (!s_Windows)
                return new Vector2Int((int) Input.mousePosition.x, Screen.height - (int) Input.mousePosition.y);
            Point p;
            GetCursorPos(out p);
            return p;
        }
        set
        {
            // Off Windows, setting the position does nothing.
            if (s_Windows)
                SetCursorPos(value.x, value.y);
        }
    }

    static public bool visible
    {
        get { return s_Visible; }
        set
        {
            if (s_Visible != value)
            {
                s_Visible = value;
                if (s_Windows)
                    ShowCursor(value);
                else
                    Cursor.visible = value;
            }
        }
    }

    public struct Point {
        public int X;
        public int Y;

        static public implicit operator Vector2Int(Point p)
        {
            return new Vector2Int(p.X, p.Y);
        }

        static public implicit operator Vector2(Point p)
        {
            return new Vector2(p.X, p.Y);
        }
    }

    static public Vector2Int WorldToCursorPosition(Vector3 objPos, Camera cam)
    {
        Vector2 mousePosition = Input.mousePosition;
        mousePosition.y = Screen.height - mousePosition.y;
        // Offset between OS screen coordinates and the game view's, e.g. a window whose client
        // area starts at (100, 50) gives (100, 50); off Windows it is zero.
        Vector2 mouseScreenSpace = (Vector2) position - mousePosition;
        Vector3 screenPos = cam.WorldToScreenPoint(objPos);
        return new Vector2Int((int) (screenPos.x + mouseScreenSpace.x), (int) (Screen.height - screenPos.y + mouseScreenSpace.y));
    }
}
