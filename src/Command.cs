using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// Defines a base for all command objects, providing an execution entry point.
	/// </summary>
	internal abstract class Command
	{
		/// <summary>
		/// The method that starts the execution of the command.
		/// </summary>
		public abstract void Execute();
	}
}
