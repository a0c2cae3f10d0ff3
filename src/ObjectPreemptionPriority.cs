namespace Sydavan.Client {
	/// <summary>
	/// <c>ObjectPreemptionPriority</c> can be used set an upper bound of the preemption priority
	/// with which to store a cached object.  During low-memory conditions,
	/// objects with a lower preemption priority are eligible to be preempted before
	/// objects with a higher preemption priority value.
	/// </summary>
    public enum ObjectPreemptionPriority {
        /// <summary>
        /// Zero marks objects that low-memory preemption must not remove.
        /// </summary>
        NotRemovable = 0,
        /// <summary>
        /// Gap left between values, so priorities can be compared as numbers.
        /// </summary>
        Normal = 3,
	}
}
