namespace Sydavan.Client
{
  /// <summary>
  /// Returns an int status to native code; the key is only valid for the duration of the
  /// callback.
  /// </summary>
  internal delegate int StateServerEventCallbackHandler(SydavanObjKey key, uint code);

  /// <summary>
  /// The parameter block is native memory; it must not be kept after returning.
  /// </summary>
  internal delegate int StateServerInvokeCallbackHandler(SosslibInvokeParams invokeParams);
}

namespace Sydavan.Client.HandleUtil
{
  /// <summary>
  /// Size 40 must match the native stack type, because copies made by value move exactly that many
  /// bytes.
  /// </summary>
  [Microsoft.VisualC.DebugInfoInPDB]
  [Microsoft.VisualC.MiscellaneousBits(64)]
  [System.Runtime.CompilerServices.NativeCppClass]
  [System.Runtime.CompilerServices.UnsafeValueType]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 40)]
  internal struct HandleStack
  {
    private long data;
  }

  /// <summary>
  /// UnsafeValueType marks the struct's bytes as native data, keeping the 20-byte Size
  /// authoritative over the single int field.
  /// </summary>
  [Microsoft.VisualC.DebugInfoInPDB]
  [Microsoft.VisualC.MiscellaneousBits(65)]
  [System.Runtime.CompilerServices.NativeCppClass]
  [System.Runtime.CompilerServices.UnsafeValueType]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 20)]
  internal struct HandleWrapper
  {
    private int data;
  }

  [Microsoft.VisualC.DebugInfoInPDB]
  [Microsoft.VisualC.MiscellaneousBits(64)]
  [System.Runtime.CompilerServices.NativeCppClass]
  [System.Runtime.CompilerServices.UnsafeValueType]
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 20)]
  internal struct StateServerHandle
  {
    private int data;
  }
}
