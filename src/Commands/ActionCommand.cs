/*
 * Wraps a delegate as a command so any action can be queued like other commands, and Execute
 * simply invokes it.
 */
using System;

namespace PoolKit.Commands
{
	/// <summary>
	/// Performs the specified action.
	/// </summary>
	internal class ActionCommand : Command
	{
		private readonly Action _commandAction;
		public ActionCommand(Action commandAction)
		{
			if (commandAction == null) throw new ArgumentNullException("commandAction");

			_commandAction = commandAction;
		}

		public override void Execute()
		{
			_commandAction();
		}
	}
}
