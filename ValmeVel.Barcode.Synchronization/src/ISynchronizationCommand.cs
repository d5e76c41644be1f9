/*
 * Declares initialize-with-context, execute and uninitialize operations for a synchronization
 * command.
 */
using System.Data.SqlClient;

namespace ValmeVel.Barcode.Synchronization
{
	public interface ISynchronizationCommand
	{
		void Initialize(CommandContext commandContext);
		void Execute();
		void Uninitialize();
	}
}
