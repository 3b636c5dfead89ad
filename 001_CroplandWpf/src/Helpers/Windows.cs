/*
 * Mirrors the Win32 POINT and MINMAXINFO structures with sequential layout, so marshalled fields
 * follow native order; reordering or inserting fields would break that mapping.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace CroplandWpf.Helpers
{
  // POINT struct
  [StructLayout(LayoutKind.Sequential)]
  public struct POINT
  {
    public int x;
    public int y;
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct MINMAXINFO
  {
    public POINT ptReserved;
    public POINT ptMaxSize;
    public POINT ptMaxPosition;
    public POINT ptMinTrackSize;
    public POINT ptMaxTrackSize;
  };

}
