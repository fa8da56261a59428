namespace SELVEREN.Common.IO
{
	/// <summary>
	/// The directory operations that callers of <see cref="DirectoryEx"/> use.
	/// </summary>
	public interface IDirectory
	{
		bool Exists(string path);

		void Delete(string path, bool recursive);

		void CreateDirectory(string path, bool recursive);
	}
}
