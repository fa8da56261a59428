/*
 * Passes file existence checks and copies straight to System.IO.File through an instance that
 * callers can hold.
 */
using System.IO;

namespace SELVEREN.Common.IO
{
	/// <summary>
	/// Provider around files
	/// </summary>
	public class FileEx
	{
		public bool Exists(string path)
		{
			return File.Exists(path);
		}

		public void Copy(string source, string destination, bool overwrite)
		{
			File.Copy(source, destination, overwrite);
		}
	}
}
