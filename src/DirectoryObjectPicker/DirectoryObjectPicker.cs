/*
 * Declares ObjectPicker, whose only constructor takes no arguments and does nothing.
 */
namespace DirectoryObjectPicker
{
	public class ObjectPicker
	{
		public ObjectPicker()
		{
		}
	}
}
