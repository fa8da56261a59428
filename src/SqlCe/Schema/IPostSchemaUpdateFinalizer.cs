/*
 * Declares a hook that receives the database once a schema update has run.
 */
namespace SELVEREN.Common.SqlCe.Schema
{
	public interface IPostSchemaUpdateFinalizer
	{
		void FinalizeSchemaUpdate(SqlCeDatabase sqlCeDatabase);
	}
}
