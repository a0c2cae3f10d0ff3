/*
 * Numbers server events from 1 upward; each later member is one more than the previous, so
 * LowMemory is 2.
 */
namespace Sydavan.Client {
	/// <summary>
	/// StateServer event codes.
	/// </summary>
    public enum StateServerEventCode
	{
		ObjectTimeout = 1,
		LowMemory,
		Dependency,
		LoadFromBackingStore,
		StoreInBackingStore,
		EraseFromBackingStore,
		StopInvocationGrid,
		SignalInvocationGrid,
		SignalMetaInvocationGrid,
	}
}
