/*
 * A Command whose Execute does nothing.
 */
namespace PoolKit
{
    internal class DummyCommand : Command
    {
        public override void Execute() {}
    }
}
