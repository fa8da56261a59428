/*
 * Names the two kinds of database schema: project and catalog.
 */
namespace SELVEREN.Common.SqlCe.Schema
{
	public enum Schema
	{
		Project,
		Catalog
	}
}
