/*
 * Constants for synchronization commands: chunk sizes of ten and a '|' chunk delimiter.
 */
namespace ValmeVel.Barcode.Synchronization.Command
{
	public static class CommandConstants
	{
		public const int DownloadResourceTypesChunkSize = 10;
		public const int DownloadResourcesChunkSize = 10;
		public const char ChunkDelimiter = '|';
	}
}
