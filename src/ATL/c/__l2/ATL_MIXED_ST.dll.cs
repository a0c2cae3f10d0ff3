/*
 * Declares opaque value types that mirror native C++ types by fixed size only; none exposes a
 * member, so managed code here cannot read their contents.
 */
namespace ATL.c.__l2
{
  [Microsoft.VisualC.DebugInfoInPDB]
  [Microsoft.VisualC.MiscellaneousBits(65)]
  [System.Runtime.CompilerServices.NativeCppClass]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
  internal struct keymap
  {
    /// <summary>
    /// The long field covers 8 bytes; the layout Size of 16 pads the struct to its full native
    /// size.
    /// </summary>
    private long data;
  }
}

namespace ATL.d.__l2
{
  [Microsoft.VisualC.DebugInfoInPDB]
  [Microsoft.VisualC.MiscellaneousBits(65)]
  [System.Runtime.CompilerServices.NativeCppClass]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
  internal struct typemap
  {
    private long data;
  }
}

namespace Inconsistent_definition_of_symbol__ATL_MIXED
{
  [Microsoft.VisualC.DebugInfoInPDB]
  [Microsoft.VisualC.MiscellaneousBits(65)]
  [System.Runtime.CompilerServices.NativeCppClass]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
  internal struct _Please_define_it_the_same_throughout_your_project
  {
    /// <summary>
    /// Here the long field fills the declared Size of 8 exactly, so no padding is added.
    /// </summary>
    private long data;
  }
}
