namespace KernFileIO
{
	public class KernFileIO
	{
		/// <summary>
		/// The native file handle that a page object writes its export to (on Mono, a file descriptor).
		/// </summary>
		public int hfile;
	}
}
