using System.Runtime.InteropServices;

namespace Sydavan.Client {
	/// <summary>
	/// <c>InvokeParamLocation</c> specifies where the parameter to a distributed method
	/// invocation is located.
	/// </summary>
	[ComVisible(false), System.Serializable(), Guid("EB01F959-963D-437B-8EBB-9CABAD156954")]
    internal enum InvokeParamLocation {
        /// <summary>
        /// The order sets the numeric values, so new members go at the end.
        /// </summary>
        Object,
        Immediate,
        Inline,
    }
}
