/*
 * Declares small contracts for items in data collections: comparison by a settable string key,
 * selection and check flags, a display name, and column sorting that raises an event when the
 * order changes.
 */
namespace SELVEREN.Common.DataCollections
{
	public interface IKeyComparable : global::System.IComparable
	{
		string CompareKey { get; set; }
	}

	public interface ISelectable
	{
		bool IsSelected { get; set; }
	}

	public interface ICheckable
	{
		bool IsChecked { get; set; }
	}

	public interface IDisplayable
	{
		string DisplayName { get; }
	}

	internal interface ISortable
	{
		void Sort(SortableColumn sortableColumn);
		event global::System.EventHandler SortOrderChanged;
		SortableColumn SortColumn { get; }
	}

	public enum SortType
	{
		Ascending,
		Descending
	}
}
