using System;
using System.Diagnostics;

namespace Pririren.Diagnostics
{
	public delegate void TraceDelegate(TraceLevel level, string message);

	public static class TraceManager
	{
		/// <summary>
		/// Gets a delegate that writes to System.Diagnostics.Trace under the owner's type name.
		/// </summary>
		public static TraceDelegate GetTraceDelegate(object owner)
		{
			// Read once here: a null owner throws at this call, and the delegate keeps only the
			// type name, not the owner.
			string category = owner.GetType().Name;
			return (level, message) => Trace.WriteLine($"{level}: {message}", category);
		}

		/// <summary>
		/// Traces an exception as an error, after the message.
		/// </summary>
		public static void Exception(TraceDelegate trace, Exception ex, string message)
			=> trace(TraceLevel.Error, $"{message}: {ex}");
	}
}
